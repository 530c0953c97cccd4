/*
 * Manages the list of gas entries for the current car, plus an add/edit/delete data form pushed on
 * top of the list. GasList always points at the collection held in
 * ApplicationData.Instance.GasList. That shared cache is filled either from the cache alone or
 * from GasService, and successful changes are written back to it. OnAdd puts a new GasModel into
 * SelectedItem and pushes a GasDataForm bound to this same view model. The form's commands then
 * receive its Grid, find controls by name, and act on SelectedItem. Navigation parameters decide
 * whether the list is re-read from the cache or fetched again by date range.
 */
using Prism.Navigation;
using Prism.Commands;
using System;
using Acr.UserDialogs;
using Xamarin.Forms;
using MyCar.Views;
using MyCar.Models;
using System.Collections.ObjectModel;
using MyCar.Services;
using Syncfusion.ListView.XForms;
using System.Linq;
using MyCar.Languages;
using Syncfusion.XForms.DataForm;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace MyCar.ViewModels
{
    public class GasViewModel : ViewModelBase
    {
        /// <summary>
        /// One service instance handles every load, add, update and delete call made by this view
        /// model.
        /// </summary>
        GasService _apiServ = new GasService();
        /// <summary>
        /// Set to true by OnAdd and OnRefreshLayout; its only reader here is the internal
        /// RefreshLayout property.
        /// </summary>
        bool refreshLayout = false;
        /// <summary>
        /// Backs IsVisible, which OnRefreshLayout turns on only when the selected GasType is "9".
        /// </summary>
        bool isVisible = false;
        /// <summary>
        /// Here this is only ever set to false: when edit mode starts and in OnRefreshLayout.
        /// </summary>
        bool isVisibleDelete = false;

        bool isNewContact = false;

        /// <summary>
        /// Because ObservableCollection is a reference type, assigning from ApplicationData shares
        /// one collection, so adds and removes show up in the cache as well.
        /// </summary>
        private ObservableCollection<GasModel> _GasList;
        public ObservableCollection<GasModel> GasList
        {
            get { return _GasList; }
            set { SetProperty(ref _GasList, value, "GasList"); }
        }

        private GasModel _selectedItem;

        public DelegateCommand<object> RefreshCommand { get; set; }
        public DelegateCommand<object> AddCommand { get; set; }
        public DelegateCommand<object> BackCommand { get; set; }
        public DelegateCommand<object> EditAndDoneCommand { get; set; }
        public DelegateCommand<object> DeleteCommand { get; set; }

        
        /// <summary>
        /// The record the data form edits. OnAdd replaces it with a new GasModel, and save and
        /// delete read it back through the form's BindingContext.
        /// </summary>
        public GasModel SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value, "SelectedItem"); }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value, "IsVisible"); }
        }

        public bool IsVisibleDelete
        {
            get { return isVisibleDelete; }
            set { SetProperty(ref isVisibleDelete, value, "IsVisibleDelete"); }
        }

        /// <summary>
        /// Raises change notification, unlike RefreshLayout below, which writes its field silently.
        /// </summary>
        internal bool IsNewContact
        {
            get
            {
                return isNewContact;
            }

            set
            {
                SetProperty(ref isNewContact, value, "IsNewContact");
            }
        }

        /// <summary>
        /// The setter skips SetProperty, so bound views are not told when the value changes.
        /// </summary>
        internal bool RefreshLayout
        {
            get
            {
                return refreshLayout;
            }

            set
            {
                refreshLayout = value;
            }
        }

        public GasViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = AppResources.Gas;

            // The constructor blocks on a thread-pool task until loading finishes. With the
            // default ch of 0 that load only copies the cached list and makes no service call.
            Task.Run(async () =>
            {
                await LoadDataAsync();
            }).Wait();

            RefreshCommand = new DelegateCommand<object>(OnRefreshLayout);
            AddCommand = new DelegateCommand<object>(OnAdd);
            BackCommand = new DelegateCommand<object>(OnBack);
            EditAndDoneCommand = new DelegateCommand<object>(OnEditAndDoneAsync);
            DeleteCommand = new DelegateCommand<object>(OnDelete);

        }

        /// <summary>
        /// Receives the form's Grid. After confirmation it deletes by ID on the server, removes the
        /// entry from the list, and republishes the cache. If the server call fails, it shows an
        /// alert and returns before the form is popped.
        /// </summary>
        private async void OnDelete(object grid)
        {
            // Set before the first await, so it is already true while the confirmation dialog is
            // open.
            IsEditOrAdd = true;
            Grid gray = grid as Grid;
            SfDataForm dataForm = gray.FindByName<SfDataForm>("dataForm");
            var navigation = dataForm.Navigation;
            var viewModel = dataForm.BindingContext as GasViewModel;


            if (await UserDialogs.Instance.ConfirmAsync(AppResources.MsgDelete, AppResources.Delete, AppResources.Yes, AppResources.No))
            {
                // Only the ID is sent, wrapped in a new GasModel, rather than the edited record.
                GasModel todelete = new GasModel { ID = SelectedItem.ID };
                if (await _apiServ.DeleteGasAsync(todelete))
                {
                    GasList.Remove(viewModel.SelectedItem);
                    ApplicationData.Instance.GasList = GasList;
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.DelError, AppResources.Alert);
                    return;
                }

                // Commit and pop happen only after a successful server delete.
                dataForm.Commit();
                await navigation.PopAsync();
                IsEditOrAdd = false;
            }
        }

        /// <summary>
        /// Works as a two-step toggle. The first press on a read-only form makes it editable, swaps
        /// the icon to done.png and hides delete. The next press validates, commits, and saves as
        /// an add or an edit.
        /// </summary>
        private async void OnEditAndDoneAsync(object grid)
        {
            IsEditOrAdd = true;

            Grid gray = grid as Grid;
            SfDataForm dataForm = gray.FindByName<SfDataForm>("dataForm");
            Button editButton = gray.FindByName<Button>("editButton");
            Button contactLabel = gray.FindByName<Button>("gasLabel");

            if (dataForm.IsReadOnly)
            {
                dataForm.IsReadOnly = false;
                IsVisibleDelete = false;
                editButton.Image = "done.png";
            }
            else
            {
                // A failed validation returns with the form still editable, and nothing is saved.
                if (!dataForm.Validate())
                    return;
                dataForm.Commit();

                // Add and edit are told apart by comparing the button text with localized resource
                // strings. If the text matches neither, the commit happens but nothing is sent to
                // the server.
                if (contactLabel.Text == AppResources.AddGas)
                {
                    var viewModel = dataForm.BindingContext as GasViewModel;
                    int id = await _apiServ.AddGasAsync(viewModel.SelectedItem);
                    // The service returns the new record's ID, and 0 is treated as failure.
                    if (id != 0)
                    {
                        viewModel.SelectedItem.ID = id.ToString();
                        viewModel.GasList.Add(viewModel.SelectedItem);
                        // The check runs only when Globals.IsNumeric accepts the text. The value
                        // is then parsed as a double and rounded to an int, so "1234.6" becomes
                        // 1235 and triggers CheckOdometerPage, while "0.4" rounds to 0 and does
                        // not.
                        if (Globals.IsNumeric(viewModel.SelectedItem.Odometer))
                        {
                            if (Convert.ToInt32(Convert.ToDouble(viewModel.SelectedItem.Odometer)) > 0)
                            {
                                NavigationParameters navParams = new NavigationParameters();
                                navParams.Add("val", viewModel.SelectedItem.Odometer);
                                // This is awaited, so the odometer page opens before the form is
                                // popped further down.
                                await NavigationService.NavigateAsync("CheckOdometerPage",navParams);
                            }
                        }
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert);
                        return;
                    }
                }

                if (contactLabel.Text == AppResources.EditGas)
                {
                    var viewModel = dataForm.BindingContext as GasViewModel;
                    // A failed update shows an alert and returns, leaving the form open and
                    // editable.
                    if (await _apiServ.UpdateGasAsync(viewModel.SelectedItem))
                    {
                        var item = viewModel.GasList.FirstOrDefault(x => x.ID == viewModel.SelectedItem.ID);
                        if (item != null)
                        {
                            var tmpItem = viewModel.SelectedItem;
                        }
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert);
                        return;
                    }
                }

                // This point is reached only when any add or edit succeeded. The cache is
                // republished, the form returns to read-only, and the page is popped.
                ApplicationData.Instance.GasList = GasList;
                editButton.Text = AppResources.Edit;
                dataForm.IsReadOnly = true;
                await dataForm.Navigation.PopAsync();
                IsEditOrAdd = false;
            }
        }

        /// <summary>
        /// Pops the form without calling Commit or any service. The pop is not awaited.
        /// </summary>
        private void OnBack(object grid)
        {
            Grid gray = grid as Grid;
            SfDataForm dataForm = gray.FindByName<SfDataForm>("dataForm");
            dataForm.Navigation.PopAsync();
            IsEditOrAdd = false;
        }

        /// <summary>
        /// Builds a new entry stamped with the current time and car, with an empty GasTypeOther.
        /// The form is pushed with the list's own BindingContext, so its commands and SelectedItem
        /// belong to this instance.
        /// </summary>
        private void OnAdd(object listView)
        {
            SfListView sfListView = listView as SfListView;
            var newItem = new GasModel()
            {
                Date = DateTime.Now,
                CarID = CarID,
                GasTypeOther =""
            };

            (sfListView.BindingContext as GasViewModel).SelectedItem = newItem;

            refreshLayout = true;
            IsNewContact = true;

            IsEditOrAdd = true;

            sfListView.Navigation.PushAsync(new GasDataForm
            {
                BindingContext = sfListView.BindingContext,
                Title = AppResources.Gas + " - " + ApplicationData.Instance.SelectedCar.Name,
            });

        }

        /// <summary>
        /// Shows the extra field only when GasType is "9" and refreshes the form's layout. It then
        /// sets the height of the third row (index 2) of the form's parent Grid to 0, collapsing
        /// that row.
        /// </summary>
        private void OnRefreshLayout(object dataForm)
        {
            refreshLayout = true;
            IsVisibleDelete = false;

            if (SelectedItem.GasType == "9")
            {
                IsVisible = true;
            }
            else
            {
                IsVisible = false;
            }

            (dataForm as SfDataForm).RefreshLayout(false);
            ((((dataForm as SfDataForm).Parent as Grid).RowDefinitions[2]).Height) = 0d;
        }

        /// <summary>
        /// The getter builds a new command object on every read.
        /// </summary>
        public DelegateCommand SelectCarCommand
        {
            get { return new DelegateCommand(SelectCar); }
        }

        public async void SelectCar()
        {
            await NavigationService.NavigateAsync("SelectCarPage");
        }

        public async Task LoadDataAsync(int ch = 0)
        {
            // Only ch == 1 refetches from the service, with empty date bounds. Any other value
            // just rebinds to the cached list.
            if (ch == 1)
                ApplicationData.Instance.GasList = await _apiServ.GetGasAsync(CarID, "0", "", "");

            GasList = ApplicationData.Instance.GasList;
        }

        /// <summary>
        /// Takes the month/day/year strings produced by the filter page. It refreshes GasTypes
        /// before fetching the list for that range.
        /// </summary>
        public async Task LoadDataAsync(string FromDate , string ToDate)
        {
            ApplicationData.Instance.GasTypes = await _apiServ.GetGasTypeAsync(CarID);
            ApplicationData.Instance.GasList = await _apiServ.GetGasAsync(CarID, "0", FromDate, ToDate);
            GasList = ApplicationData.Instance.GasList;
        }

        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            // When isChanged is present, the date keys are ignored. An isChanged value other than
            // "1" does nothing at all.
            if (parameters.ContainsKey("isChanged"))
            {
                if ((string)parameters["isChanged"] == "1")
                {
                    // Polls once a second. Returning true keeps the timer running until
                    // ApplicationData reports isLoaded; then the list is rebound from the cache
                    // and returning false stops the timer.
                    Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                    {
                        if (ApplicationData.Instance.isLoaded)
                        {
                            Task.Run(async () =>
                            {
                                await LoadDataAsync(0);
                            }).Wait();

                            return false;
                        }
                        return true;
                    });

                }
            }
            else
            {
                if (parameters.ContainsKey("FromDate") && parameters.ContainsKey("ToDate"))
                {
                    string FromDate = (string)parameters["FromDate"];
                    string ToDate = (string)parameters["ToDate"];

                    // The range reload is queued on the main thread and not awaited, so navigation
                    // goes on before the data arrives.
                    Device.BeginInvokeOnMainThread(async () => await LoadDataAsync(FromDate,ToDate));


                }
            }
        }
    }
}
