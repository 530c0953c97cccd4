/*
 * Holds the user's car list, loaded from CarService when the view model is built, and runs the
 * add, edit, delete and back actions of the car form page. Each command casts its parameter to a
 * view element (a Grid, list view or data form), finds named controls inside it, and reaches the
 * shared view model through the form's BindingContext. OnAdd puts a new CarModel in SelectedItem
 * and pushes the form page bound to this same view model. The form's commands then save or delete
 * through the service and hand CarList to ApplicationData.Instance.CarList after a successful
 * call. IsEditOrAdd is raised when an action starts and lowered after the form page is popped.
 */
using Acr.UserDialogs;
using MyCar.Languages;
using MyCar.Models;
using MyCar.Services;
using Prism.Commands;
using Prism.Navigation;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.XForms.DataForm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MyCar.ViewModels
{
    public class CarViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Single service instance used for the initial load and for every add, update and delete
        /// call in this class.
        /// </summary>
        CarService _apiServ = new CarService();

        bool refreshLayout;
        bool isVisible;
        bool isNewContact = false;
        ObservableCollection<CarModel> _carList;
        CarModel _selectedItem;
        #endregion
        #region Properties
        public ObservableCollection<CarModel> CarList
        {
            get { return _carList; }

            set
            {
                SetProperty(ref _carList, value);
            }
        }
        public CarModel SelectedItem
        {
            get { return _selectedItem; }

            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }
        public DelegateCommand<object> RefreshCommand { get; set; }
        public DelegateCommand<object> AddCommand { get; set; }
        public DelegateCommand<object> BackCommand { get; set; }
        public DelegateCommand<object> EditAndDoneCommand { get; set; }

        public DelegateCommand<object> DeleteCarCommand { get; set; }

        public bool IsVisible { get => isVisible; set { SetProperty(ref isVisible, value); } }
        internal bool IsNewContact { get => isNewContact; set { SetProperty(ref isNewContact, value); } }
        /// <summary>
        /// Unlike the other properties, this one raises no change notification. OnAdd and
        /// OnRefreshLayout set its backing field directly.
        /// </summary>
        internal bool RefreshLayout { get { return refreshLayout; } set { refreshLayout = value; } }
        #endregion
        #region Constructor
        /// <summary>
        /// The car list loads in the background; CarList raises a change notification when it
        /// arrives, so the page updates once the list is ready.
        /// </summary>
        public CarViewModel(INavigationService navigationService) : base(navigationService)
        {
            Title = AppResources.Cars;

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            // The load is awaited on the main thread without blocking it, so the loading dialog
            // can render and is hidden once the load ends.
            Device.BeginInvokeOnMainThread(async () => {
                try
                {
                    await LoadDataAsync();
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }
            });

            // Each handler takes the object command parameter and casts it with "as" to the
            // element it needs. The bound parameter must be of that type, because any other object
            // makes the cast yield null.
            RefreshCommand = new DelegateCommand<object>(OnRefreshLayout);
            AddCommand = new DelegateCommand<object>(OnAdd);
            BackCommand = new DelegateCommand<object>(OnBack);
            EditAndDoneCommand = new DelegateCommand<object>(OnEditAndDoneAsync);
            DeleteCarCommand = new DelegateCommand<object>(OnDeleteCar);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Deletes SelectedItem after a confirmation, but refuses when the shared list holds only
        /// one car. The service receives a model carrying only the car's ID.
        /// </summary>
        private async void OnDeleteCar(object grid)
        {
            IsEditOrAdd = true;
            var cur_grid = grid as Grid;
            var dataForm = cur_grid.FindByName<SfDataForm>("dataForm");
            var curNavigation = dataForm.Navigation;
            var viewModel = dataForm.BindingContext as CarViewModel;

            if (ApplicationData.Instance.CarList.Count == 1)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.DeleteDefaultCar, AppResources.Alert);
            }
            else
            {
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.MsgDelCar, AppResources.DelCar, AppResources.Yes, AppResources.No))
                {
                    CarModel carModel = new CarModel { ID = viewModel.SelectedItem.ID };

                    if (await _apiServ.DeleteCarAsync(carModel))
                    {
                        // If the deleted car was the app-wide selected car, the first remaining
                        // car in CarList becomes the selection so a current car stays set.
                        if (ApplicationData.Instance.SelectedCar.ID == viewModel.SelectedItem.ID)
                        {
                            CarList.Remove(viewModel.SelectedItem);
                            ApplicationData.Instance.SelectedCar = CarList[0];
                        }
                        else
                        {
                            CarList.Remove(viewModel.SelectedItem);
                        }

                    }
                    else
                    {
                        // On a failed delete the method returns before the list is handed on or
                        // the page is popped, so the form stays open.
                        await UserDialogs.Instance.AlertAsync(AppResources.DelError, AppResources.Alert);
                        return;
                    }
                    // Hands CarList to the shared application data once the delete has succeeded.
                    ApplicationData.Instance.CarList = CarList;
                    dataForm.Commit();
                    await curNavigation.PopAsync();
                    IsEditOrAdd = false;
                }
            }
        }

        /// <summary>
        /// A two-step toggle driven by the edit button. The first press makes a read-only form
        /// editable, hides the IsVisible-bound content and swaps the button image to done.png. The
        /// next press validates, commits and saves.
        /// </summary>
        private async void OnEditAndDoneAsync(object grid)
        {
            IsEditOrAdd = true;
            var cur_grid = grid as Grid;
            var dataForm = cur_grid.FindByName<SfDataForm>("dataForm");
            var editButton = cur_grid.FindByName<Button>("editButton");
            var contactLabel = cur_grid.FindByName<Button>("carLabel");


            if (dataForm.IsReadOnly == true)
            {
                dataForm.IsReadOnly = false;
                IsVisible = false;
                editButton.Image = "done.png";
            }
            else
            {
                if (!dataForm.Validate())
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.Msg2, AppResources.Alert, AppResources.Ok);
                    return;
                }
                dataForm.Commit();

                // Add versus edit is decided by the label's text, compared against the AddCar and
                // EditCar resource strings. The label must show exactly one of them for a save to
                // reach the service.
                if (contactLabel.Text == AppResources.AddCar )
                {
                    var viewModel = dataForm.BindingContext as CarViewModel;
                    var id = await _apiServ.AddCarAsync(viewModel.SelectedItem);
                    // AddCarAsync returns the new numeric ID, and 0 is treated as failure. For
                    // example, a returned 42 becomes ID "42" and the car is appended to CarList.
                    if(id != 0)
                    {
                        viewModel.SelectedItem.ID = id.ToString();
                        viewModel.CarList.Add(viewModel.SelectedItem);
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.DelError, AppResources.Alert);
                        return;
                    }

                }

                if (contactLabel.Text ==AppResources.EditCar)
                {

                    var viewModel = dataForm.BindingContext as CarViewModel;
                    if (await _apiServ.UpdateCarAsync(viewModel.SelectedItem))
                    {
                        var car = viewModel.CarList.FirstOrDefault(x => x.ID == viewModel.SelectedItem.ID);
                        if (car != null)
                        {
                            car = viewModel.SelectedItem;
                        }
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert);
                        return;
                    }
                }

                // Reached after a successful add or edit, or when the label matched neither
                // string. The list is handed on, the form returns to read-only and the page is
                // popped.
                ApplicationData.Instance.CarList = CarList;
                editButton.Text = AppResources.Edit;
                dataForm.IsReadOnly = true;
                await dataForm.Navigation.PopAsync();
                IsEditOrAdd = false;
            }

        }

        /// <summary>
        /// Leaves the form without saving. PopAsync is not awaited, so IsEditOrAdd is cleared
        /// before the page has finished closing.
        /// </summary>
        private void OnBack(object grid)
        {
            var cur_grid = grid as Grid;
            var dataForm = cur_grid.FindByName<SfDataForm>("dataForm");        
            dataForm.Navigation.PopAsync();
            IsEditOrAdd = false;
        }

        /// <summary>
        /// Starts adding a car. The new empty CarModel becomes SelectedItem, and the pushed
        /// CarDataForm shares this list view's BindingContext, so its commands act on this same
        /// view model.
        /// </summary>
        private  void OnAdd(object listView)
        {
            SfListView cur_listView = listView as SfListView;
            CarModel newCar = new CarModel();
            var viewModel = cur_listView.BindingContext as CarViewModel;
            viewModel.SelectedItem = newCar;
            refreshLayout = true;
            IsNewContact = true;
            IsEditOrAdd = true;
            cur_listView.Navigation.PushAsync(new Views.CarDataForm { BindingContext = cur_listView.BindingContext, Title = AppResources.Cars });
        }

        /// <summary>
        /// Takes the SfDataForm itself as parameter, refreshes its layout and collapses the third
        /// row of its parent Grid to zero height. The parent must therefore be a Grid with at least
        /// three rows.
        /// </summary>
        private void OnRefreshLayout(object dataForm)
        {
            refreshLayout = true;
            IsVisible = false;
            (dataForm as SfDataForm).RefreshLayout(false);
            (((dataForm as SfDataForm).Parent as Grid).RowDefinitions)[2].Height = 0;
        }



        /// <summary>
        /// Replaces the whole collection, and the CarList setter raises the change notification
        /// that rebinds the list.
        /// </summary>
        public async Task LoadDataAsync()
        {
            CarList = await _apiServ.GetCarsAsync();
        }



        #endregion
    }
}
