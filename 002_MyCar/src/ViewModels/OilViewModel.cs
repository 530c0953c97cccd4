/*
 * Backs the oil-change screens for the selected car: a list of OilModel entries and a data form
 * page for adding, editing and deleting one entry. The list is held in
 * ApplicationData.Instance.OilList. It is copied into OilList on construction and on reloads, and
 * written back there after each successful server change. Commands receive the view that raised
 * them (a Grid, SfListView or SfDataForm) and find controls by name, so the pages must use the
 * names dataForm, editButton and oilLabel. Each add, update or delete goes through OilService
 * first and reaches the local list only when the server reports success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MyCar.Models;
using MyCar.Helpers;
using MyCar.Languages;
using MyCar.Services;
using MyCar.Views;
using Prism.Commands;
using Prism.Navigation;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;

namespace MyCar.ViewModels
{
    public class OilViewModel : ViewModelBase
    {

        /// <summary>
        /// Set by OnAdd and OnRefreshLayout and read through the RefreshLayout property, whose
        /// setter raises no change notification.
        /// </summary>
        bool refreshLayout = false;
        /// <summary>
        /// Backing fields for the bindable flags below. IsVisible and IsVisibleDelete are cleared
        /// on a layout refresh, and IsNewContact is set when a new entry is started.
        /// </summary>
        bool isVisible = false, isVisibleDelete = false, isNewContact = false;
        private ObservableCollection<OilModel> _oilList;
        private OilModel _selectedItem;

        public ObservableCollection<OilModel> OilList
        {
            get { return _oilList; }
            set { SetProperty(ref _oilList, value); }
        }

        public OilModel SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }
        public DelegateCommand<object> RefreshCommand { get; set; }
        public DelegateCommand<object> AddCommand { get; set; }
        public DelegateCommand<object> BackCommand { get; set; }
        public DelegateCommand<object> EditAndDoneCommand { get; set; }
        public DelegateCommand<object> DeleteCommand { get; set; }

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
        internal bool RefreshLayout
        {
            get { return refreshLayout; }
            set { refreshLayout = value; }
        }


        /// <summary>
        /// One service instance per view model makes every server call for oil entries.
        /// </summary>
        OilService _apiServ = new OilService();

        public OilViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = AppResources.Oil;
            // Blocks until the load finishes, so OilList is set before bindings read it. With ch 0
            // no server call is made and only the cached list from ApplicationData is copied.
            Task.Run(async () => await LoadDataAsync(0)).Wait();

            RefreshCommand = new DelegateCommand<object>(OnRefreshLayout);
            AddCommand = new DelegateCommand<object>(OnAdd);
            BackCommand = new DelegateCommand<object>(OnBack);
            EditAndDoneCommand = new DelegateCommand<object>(OnEditAndDoneAsync);
            DeleteCommand = new DelegateCommand<object>(OnDelete);
        }

        /// <summary>
        /// Deletes the selected entry after the user confirms. The server receives a new OilModel
        /// carrying only the ID. On success the entry leaves OilList and the shared cache, the form
        /// is committed and the page is popped. On failure an alert is shown and the form page
        /// stays open.
        /// </summary>
        private async void OnDelete(object grid)
        {
            IsEditOrAdd = true;
            Grid grd = grid as Grid;
            SfDataForm dataForm = grd.FindByName<SfDataForm>("dataForm");
            INavigation navigation = dataForm.Navigation;

            // The form's binding context is the list's view model, which OnAdd assigns when it
            // pushes the form.
            OilViewModel viewModel = dataForm.BindingContext as OilViewModel;
            if (await UserDialogs.Instance.ConfirmAsync(AppResources.MsgDelete, AppResources.Delete, AppResources.Yes, AppResources.No))
            {
                //for delete from server
                OilModel oil = new OilModel() { ID = SelectedItem.ID };
                if (await _apiServ.DeleteOilAsync(oil))
                {
                    OilList.Remove(viewModel.SelectedItem);
                    ApplicationData.Instance.OilList = OilList;
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.DelError, AppResources.Alert);
                    return;
                }
                dataForm.Commit();
                await navigation.PopAsync();
                IsEditOrAdd = false;
            }
        }
        /// <summary>
        /// Drives the two-state edit button. In read-only mode the first press unlocks the form and
        /// switches the icon to done.png. The next press validates, commits, saves through the
        /// server and pops the page. Whether the entry is new or existing is decided by comparing
        /// the oilLabel button text with the AddOil and EditOil resource strings, so those texts
        /// must match exactly.
        /// </summary>
        private async void OnEditAndDoneAsync(object grid)
        {
            try
            {
                IsEditOrAdd = true;
                Grid grd = grid as Grid;
                SfDataForm dataForm = grd.FindByName<SfDataForm>("dataForm");
                Button editButton = grd.FindByName<Button>("editButton");
                Button contactLabel = grd.FindByName<Button>("oilLabel");
                if (dataForm.IsReadOnly)
                {
                    dataForm.IsReadOnly = false;
                    IsVisibleDelete = false;
                    editButton.Image = "done.png";
                }
                else
                {

                    // A failed validation returns without a message and leaves the form editable
                    // so the user can correct the fields.
                    if (!dataForm.Validate())
                        return;
                    dataForm.Commit();

                    if (contactLabel.Text == AppResources.AddOil)
                    {
                        OilViewModel viewModel = dataForm.BindingContext as OilViewModel;
                        //For adding oil with server

                        int res = await _apiServ.AddOilAsync(viewModel.SelectedItem);
                        // AddOilAsync returns the new server ID, with 0 meaning the insert failed.
                        // The ID is stored as a string on the model before the entry joins the
                        // list.
                        if (res!=0)
                        {
                            viewModel.SelectedItem.ID = res.ToString();
                            viewModel.OilList.Add(viewModel.SelectedItem);
                            // The odometer is converted to double and then rounded to int. A
                            // reading of 0.4 gives 0 and skips the check page. A reading of 0.6
                            // gives 1 and opens CheckOdometerPage with the reading under the key
                            // val.
                            if (Convert.ToInt32(Convert.ToDouble(viewModel.SelectedItem.Odometer)) > 0)
                            {
                                NavigationParameters paramet = new NavigationParameters();
                                paramet.Add("val", viewModel.SelectedItem.Odometer);
                                await NavigationService.NavigateAsync("CheckOdometerPage", paramet);
                            }
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert);
                            return;
                        }
                    }
                    if (contactLabel.Text == AppResources.EditOil)
                    {
                        OilViewModel viewModel = dataForm.BindingContext as OilViewModel;
                        //for update server
                        if (await _apiServ.UpdateOilAsync(viewModel.SelectedItem))
                        {
                            var edited = viewModel.OilList.FirstOrDefault(x => x.ID == viewModel.SelectedItem.ID);

                            if (edited != null)
                            {
                                edited = viewModel.SelectedItem;
                            }

                        }else
                        {
                            await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert);
                            return;
                        }
                    }
                    // Reached after either branch succeeds, or when the label matches neither
                    // text. The list is published to the shared cache before the form closes.
                    ApplicationData.Instance.OilList = OilList;
                    editButton.Text = AppResources.Edit;
                    dataForm.IsReadOnly = true;
                    // The navigation object is taken before the form reference is dropped, because
                    // PopAsync is called on it afterwards.
                    INavigation navigation = dataForm.Navigation;
                    dataForm = null;
                    await navigation.PopAsync();
                    IsEditOrAdd = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the control lookups, the odometer conversion or the service
                // calls are shown here as an alert with their message.
                await UserDialogs.Instance.AlertAsync(ex.Message);
            }
        }
        /// <summary>
        /// Closes the form page without validation or a server call. PopAsync is not awaited, so
        /// IsEditOrAdd is cleared at once.
        /// </summary>
        private void OnBack(object grid)
        {
            SfDataForm dataForm = (grid as Grid).FindByName<SfDataForm>("dataForm");
            dataForm.Navigation.PopAsync();
            IsEditOrAdd = false;
        }
        /// <summary>
        /// Starts a new entry dated now for the current CarID and makes it the SelectedItem of the
        /// list's view model. It then pushes an OilDataForm bound to that view model and titled
        /// with the selected car's name.
        /// </summary>
        private void OnAdd(object listView)
        {
            SfListView list = listView as SfListView;

            OilModel oi = new OilModel() { Date = DateTime.Now, CarID = CarID };
            OilViewModel viewModel = list.BindingContext as OilViewModel;
            viewModel.SelectedItem = oi;
            refreshLayout = true;
            IsNewContact = true;
            IsEditOrAdd = true;
            list.Navigation.PushAsync(new OilDataForm { BindingContext = viewModel, Title = AppResources.Oil + " - " + ApplicationData.Instance.SelectedCar.Name });
        }
        /// <summary>
        /// Clears the visibility flags, redraws the data form and collapses row index 2 of its
        /// parent Grid to height 0. The parent must be a Grid with at least three rows.
        /// </summary>
        private void OnRefreshLayout(object dataForm)
        {
            refreshLayout = true;
            IsVisible = false;
            IsVisibleDelete = false;
            (dataForm as SfDataForm).RefreshLayout(false);
            ((((dataForm as SfDataForm).Parent as Grid).RowDefinitions[2]).Height) = (0);

        }
        public DelegateCommand SelectCarCommand
        {
            // A new command object is created on every read of the property.
            get { return new DelegateCommand(SelectCar); }
        }
        public async void SelectCar()
        {
            await NavigationService.NavigateAsync("SelectCarPage");
        }

        /// <summary>
        /// Passing 1 first reloads this car's full list from the server, with an empty date range,
        /// into the shared cache. Any other value only copies the cached list into OilList.
        /// </summary>
        public async Task LoadDataAsync(int ch = 0)
        {
            if (ch == 1)
            {
                ObservableCollection<OilModel> OList = await _apiServ.GetOilAsync(CarID, "0", "", "");
                ApplicationData.Instance.OilList = OList;

                OilList = ApplicationData.Instance.OilList;
            }
            else
            {
                OilList = ApplicationData.Instance.OilList;
            }

        }

        /// <summary>
        /// Fetches the entries within the given date range and replaces both the shared cache and
        /// OilList with them.
        /// </summary>
        public async Task LoadDataAsync(string FromDate, string ToDate)
        {
            ObservableCollection<OilModel> OList = await _apiServ.GetOilAsync(CarID, "0", FromDate, ToDate);

            ApplicationData.Instance.OilList = OList;

            OilList = ApplicationData.Instance.OilList;
        }

        /// <summary>
        /// Without isChanged, a reload happens only when both FromDate and ToDate are present, and
        /// it runs on the main thread. With isChanged set to 1, the method waits for the shared
        /// data to finish loading before copying it.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            if (!parameters.ContainsKey("isChanged"))
            {
                if (!parameters.ContainsKey("FromDate") || !parameters.ContainsKey("ToDate"))
                    return;
                string FromDate = (string)parameters["FromDate"];
                string ToDate = (string)parameters["ToDate"];


                Device.BeginInvokeOnMainThread(async () => await LoadDataAsync(FromDate, ToDate));
            }
            else
            {
                if ((string)parameters["isChanged"] == "1")
                {
                    // Polls once a second. The callback keeps the timer running while isLoaded is
                    // false. On the first tick where isLoaded is true, it copies the cached list
                    // and stops the timer.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if (ApplicationData.Instance.isLoaded == true)
                        {
                            Task.Run(async () => await LoadDataAsync(0)).Wait();
                        }
                        return !ApplicationData.Instance.isLoaded;
                    });
                }
            }
        }

    }
}
