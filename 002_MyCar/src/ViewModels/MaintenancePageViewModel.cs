/*
 * Manages the maintenance records of the current car as a list page plus a data-form page. The
 * records live in the shared ApplicationData.Instance.MaintenanceList. LoadDataAsync reads them
 * into MaintenanceList, and add, edit and delete write the list back to that cache. The commands
 * receive UI elements as their parameter: a Grid holding an SfDataForm named "dataForm", or the
 * SfListView. They find controls by name from there. OnAdd pushes a MaintenanceDataForm bound to
 * this view model with a fresh SelectedItem. OnEditAndDoneAsync and OnDelete then commit the form,
 * call MaintenanceService, update the list and pop the page. OnNavigatingTo reloads after changes
 * or for a date range.
 */
using Acr.UserDialogs;
using MyCar.Helpers;
using MyCar.Languages;
using MyCar.Models;
using MyCar.Services;
using MyCar.Views;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.DataForm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MyCar.ViewModels
{
    public class MaintenancePageViewModel : ViewModelBase
    {
        #region Fileds

        //Filed
        bool refreshLayout;
        private bool isVisible;
        bool isNewContact;
        private bool isVisibleDelete;
        private ObservableCollection<MaintenanceModel> _MaintenanceList;
        private MaintenanceModel _selectedItem;
        /// <summary>
        /// One service instance per view model, used for every load, add, update and delete.
        /// </summary>
        MaintenanceService _apiServ = new MaintenanceService();

        #endregion

        #region Properties

        /// <summary>
        /// Bound by the list page; assigned from the shared cache in LoadDataAsync and written back
        /// to it after each edit or delete.
        /// </summary>
        public ObservableCollection<MaintenanceModel> MaintenanceList
        {
            get { return _MaintenanceList; }
            set { SetProperty(ref _MaintenanceList, value); }
        }
        /// <summary>
        /// The record shown in the data form; OnAdd replaces it with a new record, and the edit and
        /// delete handlers read it.
        /// </summary>
        public MaintenanceModel SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Typed on object because the view passes the control itself (Grid, SfListView or
        /// SfDataForm), which each handler casts.
        /// </summary>
        public DelegateCommand<object> RefreshCommand { get; set; }
        public DelegateCommand<object> AddCommand { get; set; }
        public DelegateCommand<object> BackCommand { get; set; }
        public DelegateCommand<object> EditAndDoneCommand { get; set; }
        public DelegateCommand<object> DeleteCommand { get; set; }

        #endregion

        #region Fileds

        //Properties
        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }
        public bool IsVisibleDelete
        {
            get { return isVisibleDelete; }
            set { SetProperty(ref isVisibleDelete, value); }
        }
        internal bool IsNewContact
        {
            get { return isNewContact; }
            set { SetProperty(ref isNewContact, value); }
        }
        /// <summary>
        /// Unlike the other properties, the setter raises no change notification.
        /// </summary>
        internal bool RefreshLayout
        {
            get { return refreshLayout; }
            set { refreshLayout = value; }
        }

        #endregion

        #region Constructor

        public MaintenancePageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = AppResources.Maintenance;

            // Blocks the constructor until the load completes; with argument 0 the load only reads
            // the shared cache and makes no service call.
            Task.Run(async () => { await LoadDataAsync(0); }).Wait();
            //Load Command
            RefreshCommand = new DelegateCommand<object>(OnRefreshLayout);
            AddCommand = new DelegateCommand<object>(OnAdd);
            BackCommand = new DelegateCommand<object>(OnBack);
            EditAndDoneCommand = new DelegateCommand<object>(OnEditAndDoneAsync);
            DeleteCommand = new DelegateCommand<object>(OnDelete);
        }

        #endregion

        /// <summary>
        /// Asks for confirmation, then deletes by ID through the service, sending a model that
        /// carries only the ID. On success the record is removed from the list and the cache is
        /// updated. On failure an alert is shown and the method returns before Commit and PopAsync,
        /// so the form stays open.
        /// </summary>
        private async void OnDelete(object grid)
        {
            IsEditOrAdd = true;
            Grid dataFormLayout = grid as Grid;
            SfDataForm dataForm = dataFormLayout.FindByName<SfDataForm>("dataForm");
            var navigation = dataForm.Navigation;
            MaintenancePageViewModel viewModel = dataForm.BindingContext as MaintenancePageViewModel;
            var confirm = await UserDialogs.Instance.ConfirmAsync(AppResources.MsgDelete, AppResources.Delete, AppResources.Yes, AppResources.No);
            if (confirm)
            {
                MaintenanceModel maintenanceModel = new MaintenanceModel
                {
                    ID = SelectedItem.ID
                };
                bool result = await _apiServ.DeleteMaintenanceAsync(maintenanceModel);
                if (result)
                {
                    MaintenanceList.Remove(viewModel.SelectedItem);
                    ApplicationData.Instance.MaintenanceList = MaintenanceList;
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.DelError, AppResources.Alert, null, null);
                    return;
                }
                // Commit pushes the editor values into the bound object before the page is popped.
                dataForm.Commit();
                await navigation.PopAsync();
                IsEditOrAdd = false;
            }
        }

        /// <summary>
        /// Works in two steps. Pressed while the form is read-only, it makes the form editable,
        /// hides delete and swaps the button image to "done.png". Pressed again, it validates;
        /// invalid input returns and leaves the form editable. Valid input is committed and then
        /// added or updated, depending on whether the label text equals the localized
        /// AddMaintenance or EditMaintenance string.
        /// </summary>
        private async void OnEditAndDoneAsync(object grid)
        {
            IsEditOrAdd = true;
            Grid dataFormLayout = grid as Grid;
            SfDataForm dataForm = dataFormLayout.FindByName<SfDataForm>("dataForm");
            Button editButtonLabel = dataFormLayout.FindByName<Button>("editButton");
            var contactLabel = dataFormLayout.FindByName<Button>("maintenanceLabel");
            if (dataForm.IsReadOnly)
            {
                dataForm.IsReadOnly = false;
                IsVisibleDelete = false;
                editButtonLabel.Image = "done.png";
            }
            else
            {
                var valid = dataForm.Validate();
                if (!valid)
                    return;
                dataForm.Commit();
                if (contactLabel.Text == AppResources.AddMaintenance)
                {
                    MaintenancePageViewModel viewModel = dataForm.BindingContext as MaintenancePageViewModel;

                    // The service returns the new record's ID; 0 is treated as failure.
                    int res = await _apiServ.AddMaintenanceAsync(viewModel.SelectedItem);
                    if (res != 0)
                    {
                        viewModel.SelectedItem.ID = res.ToString();

                        viewModel.MaintenanceList.Add(viewModel.SelectedItem);
                        // The odometer goes through double and then int. A value of 1234.7 becomes
                        // 1235, which is above 0, so CheckOdometerPage opens with it as "val". A
                        // value of 0.4 becomes 0, so no navigation happens.
                        if (Convert.ToInt32(Convert.ToDouble(viewModel.SelectedItem.Odometer)) > 0)
                        {
                            var pars = new NavigationParameters();
                            pars.Add("val", viewModel.SelectedItem.Odometer);
                            await NavigationService.NavigateAsync("CheckOdometerPage", pars);
                        }
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg,
                        AppResources.Alert);
                        return;

                    }
                }
                if (contactLabel.Text == AppResources.EditMaintenance)
                {
                    MaintenancePageViewModel viewModel = dataForm.BindingContext as MaintenancePageViewModel;
                    bool res = await _apiServ.UpdateMaintenanceAsync(viewModel.SelectedItem);

                    if (res)
                    {
                        // Looks up the list entry whose ID matches the edited record.
                        MaintenanceModel oldItem = (from x in viewModel.MaintenanceList
                                                    where x.ID == viewModel.SelectedItem.ID
                                                    select x).FirstOrDefault();
                        if (oldItem != null)
                        {
                            oldItem = viewModel.SelectedItem;
                        }

                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg,
                        AppResources.Alert);
                        return;
                    }
                }
                // Reached after a successful add or update; the edited list is stored back in the
                // shared cache for other pages.
                ApplicationData.Instance.MaintenanceList = MaintenanceList;
                editButtonLabel.Text = AppResources.Edit;
                // Resets the form to read-only so the next opening starts in view mode.
                dataForm.IsReadOnly = true;
                await dataForm.Navigation.PopAsync();
                IsEditOrAdd = false;
            }
        }
        /// <summary>
        /// Pops the form without calling Commit or any service.
        /// </summary>
        private void OnBack(object grid)
        {
            Grid dataFormLayout = grid as Grid;
            SfDataForm dataForm = dataFormLayout.FindByName<SfDataForm>("dataForm");
            dataForm.Navigation.PopAsync();
            IsEditOrAdd = false;

        }
        /// <summary>
        /// The parameter is the SfListView. The new record is dated now and tied to CarID. The
        /// pushed form shares the list's BindingContext and is titled with the selected car's name.
        /// </summary>
        private void OnAdd(object listView)
        {
            SfListView dataFormLayout = listView as SfListView;
            MaintenancePageViewModel viewModel = dataFormLayout.BindingContext as MaintenancePageViewModel;
            MaintenanceModel newItem = new MaintenanceModel()
            {
                Date = DateTime.Now,
                CarID = CarID
            };
            viewModel.SelectedItem = newItem;
            this.refreshLayout = true;
            this.IsNewContact = true;
            IsEditOrAdd = true;
            // PushAsync is not awaited, so the method returns before the page appears.
            dataFormLayout.Navigation.PushAsync(new MaintenanceDataForm { BindingContext = dataFormLayout.BindingContext, Title = AppResources.Maintenance + " - " + ApplicationData.Instance.SelectedCar.Name });
        }
        /// <summary>
        /// Hides the visible and delete flags, refreshes the form layout, and collapses the third
        /// row (index 2) of the form's parent Grid to zero height.
        /// </summary>
        private void OnRefreshLayout(object dataForm)
        {
            refreshLayout = true;
            IsVisible = false;
            IsVisibleDelete = false;
            (dataForm as SfDataForm).RefreshLayout(false);
            var dataFormLayout = (dataForm as SfDataForm).Parent as Grid;

            dataFormLayout.RowDefinitions[2].Height = 0;
        }
        public Prism.Commands.DelegateCommand SelectCarCommand => new Prism.Commands.DelegateCommand(SelectCar);
        public async void SelectCar()
        {
            await NavigationService.NavigateAsync("SelectCarPage");
        }

        /// <summary>
        /// With ch equal to 1 it refetches from the service with filter "0" and empty dates before
        /// reading; any other value only copies the cached list.
        /// </summary>
        public async Task LoadDataAsync(int ch = 0)
        {
            if (ch == 1)
            {
                ApplicationData.Instance.MaintenanceList = await _apiServ.GetMaintenanceAsync(CarID, "0", "", "");
            }
            MaintenanceList = ApplicationData.Instance.MaintenanceList;

        }
        /// <summary>
        /// Always fetches from the service for the given range, then refreshes both the cache and
        /// MaintenanceList.
        /// </summary>
        public async Task LoadDataAsync(string FromDate, string ToDate)
        {
            ApplicationData.Instance.MaintenanceList = await _apiServ.GetMaintenanceAsync(CarID, "0", FromDate, ToDate);
            MaintenanceList = ApplicationData.Instance.MaintenanceList;

        }
        /// <summary>
        /// When "isChanged" is "1", a one-second timer polls ApplicationData.Instance.isLoaded,
        /// which MasterPageViewModel.LoadDataAsync sets. The timer returns true to keep polling and
        /// false to stop after reloading from the cache. The date-range branch is checked only when
        /// "isChanged" is absent. A FromDate/ToDate pair triggers a fetch on the main thread.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("isChanged"))
            {
                if ((string)parameters["isChanged"] == "1")
                {
                    Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                    {
                        if (ApplicationData.Instance.isLoaded)
                        {
                            Task.Run(async () => { await LoadDataAsync(0); }).Wait();
                            return false;
                        }
                        return true;
                    });
                }
            }
            else
                if (parameters.ContainsKey("FromDate") && parameters.ContainsKey("ToDate"))
            {
                string FromDate = (string)parameters["FromDate"];
                string ToDate = (string)parameters["ToDate"];
                Device.BeginInvokeOnMainThread(async () => { await LoadDataAsync(FromDate, ToDate); });
            }
        }
    }
}
