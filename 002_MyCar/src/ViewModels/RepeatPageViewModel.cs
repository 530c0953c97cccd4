/*
 * Manages repeat entries for the selected car. RepeatList is read from
 * ApplicationData.Instance.RepeatList, and a RepeatDataForm page adds, edits or deletes the
 * SelectedItem. Changes go to RepeatService first and touch the list and shared cache only when
 * the server accepts them. A delete also removes the matching row from the local App.Database.
 * Commands take the raising view and look up controls named dataForm, editButton and repeatLabel,
 * and reloads after navigation wait for ApplicationData.Instance.isLoaded.
 */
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
using System;

namespace MyCar.ViewModels
{
    public class RepeatPageViewModel : ViewModelBase
    {

        /// <summary>
        /// Set by OnAdd and OnRefreshLayout and read through RefreshLayout, which raises no change
        /// notification.
        /// </summary>
        bool refreshLayout = false;
        bool isVisible = false, isVisibleDelete = false, isNewContact = false;
        private ObservableCollection<RepeatModel> _RepeatList;
        private RepeatModel _selectedItem;

        public ObservableCollection<RepeatModel> RepeatList
        {
            get { return _RepeatList; }
            set { SetProperty(ref _RepeatList, value); }
        }
        public RepeatModel SelectedItem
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
        /// Single service instance for every server call on repeat entries and repeat types.
        /// </summary>
        RepeatService _apiServ = new RepeatService();

        public RepeatPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = AppResources.Repeat;
            // Waits synchronously for the load. With ch 0 nothing is fetched and only the cached
            // RepeatList is copied, so the cache must already be filled for entries to appear.
            Task.Run(async () => await LoadDataAsync(0)).Wait();

            RefreshCommand = new DelegateCommand<object>(OnRefreshLayout);
            AddCommand = new DelegateCommand<object>(OnAdd);
            BackCommand = new DelegateCommand<object>(OnBack);
            EditAndDoneCommand = new DelegateCommand<object>(OnEditAndDoneAsync);
            DeleteCommand = new DelegateCommand<object>(OnDelete);
        }

        /// <summary>
        /// After confirmation, the server delete runs first with a model holding only the ID. Only
        /// on success is the local database row fetched by the same ID and deleted, and the entry
        /// then removed from RepeatList and the shared cache. A server failure shows an alert and
        /// keeps the form open.
        /// </summary>
        private async void OnDelete(object grid)
        {
            IsEditOrAdd = true;
            Grid grd = grid as Grid;
            SfDataForm dataForm = grd.FindByName<SfDataForm>("dataForm");
            INavigation navigation = dataForm.Navigation;

            RepeatPageViewModel viewModel = dataForm.BindingContext as RepeatPageViewModel;
            if (await UserDialogs.Instance.ConfirmAsync(AppResources.MsgDelete, AppResources.Delete, AppResources.Yes, AppResources.No))
            {
                //for delete from server
                RepeatModel Repeat = new RepeatModel() { ID = SelectedItem.ID };
                if (await _apiServ.DeleteRepeatAsync(Repeat))
                {
                     RepeatItem item = await App.Database.GetItemAsync(SelectedItem.ID);
                        await App.Database.DeleteItemAsync(item);
                        RepeatList.Remove(viewModel.SelectedItem);
                        ApplicationData.Instance.RepeatList = RepeatList;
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
        /// Toggles the form between read-only and editing. The second press validates and commits,
        /// then adds or updates depending on whether the repeatLabel text equals AddRepeat or
        /// EditRepeat, and finally closes the page. A failed validation shows an alert and leaves
        /// the form in edit mode.
        /// </summary>
        private async void OnEditAndDoneAsync(object grid)
        {
            IsEditOrAdd = true;
            Grid grd = grid as Grid;
            SfDataForm dataForm = grd.FindByName<SfDataForm>("dataForm");
            Button editButton = grd.FindByName<Button>("editButton");
            Button contactLabel = grd.FindByName<Button>("repeatLabel");
            if (dataForm.IsReadOnly)
            {
                dataForm.IsReadOnly = false;
                IsVisibleDelete = false;
                editButton.Image = "done.png";
            }
            else
            {
                if (!dataForm.Validate())
                {
                await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg,AppResources.Alert, AppResources.Ok);
                return;
                }
                dataForm.Commit();

                    if (contactLabel.Text == AppResources.AddRepeat)
                {
                    RepeatPageViewModel viewModel = dataForm.BindingContext as RepeatPageViewModel;
                    //For adding repeat with server


                    int res = await _apiServ.AddRepeatAsync(viewModel.SelectedItem);
                    // AddRepeatAsync returns the server-assigned ID, or 0 on failure. A non-zero
                    // value is stored as the entry's string ID before the entry joins the list.
                    if (res != 0)
                    {
                        viewModel.SelectedItem.ID = res.ToString();
                        viewModel.RepeatList.Add(viewModel.SelectedItem);
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert);
                        return;
                    }
                }
                if (contactLabel.Text == AppResources.EditRepeat)
                {
                    RepeatPageViewModel viewModel = dataForm.BindingContext as RepeatPageViewModel;
                    //for update server
                    if (await _apiServ.UpdateRepeatAsync(viewModel.SelectedItem))
                    {

                        var edited = viewModel.RepeatList.FirstOrDefault(x => x.ID == viewModel.SelectedItem.ID);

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
                // Runs after a successful add or update, or when the label matches neither text.
                // The list is published before the form is made read-only again and popped.
                ApplicationData.Instance.RepeatList = RepeatList;
                editButton.Text = AppResources.Edit;
                dataForm.IsReadOnly = true;
                await dataForm.Navigation.PopAsync();
                IsEditOrAdd = false;
            }
        }
        /// <summary>
        /// Leaves the form without saving. The pop is not awaited, so IsEditOrAdd is reset
        /// immediately.
        /// </summary>
        private void OnBack(object grid)
        {
            SfDataForm dataForm = (grid as Grid).FindByName<SfDataForm>("dataForm");
            dataForm.Navigation.PopAsync();
            IsEditOrAdd = false;
        }
        /// <summary>
        /// Creates a repeat entry dated now for the current CarID and makes it the list view
        /// model's SelectedItem. It then opens a RepeatDataForm bound to that view model and titled
        /// with the selected car's name.
        /// </summary>
        private void OnAdd(object listView)
        {
            SfListView list = listView as SfListView;

            RepeatModel oi = new RepeatModel() { Date = DateTime.Now, CarID = CarID };
            RepeatPageViewModel viewModel = list.BindingContext as RepeatPageViewModel;
            viewModel.SelectedItem = oi;
            refreshLayout = true;
            IsNewContact = true;
            IsEditOrAdd = true;
            list.Navigation.PushAsync(new RepeatDataForm { BindingContext = viewModel, Title = AppResources.Repeat + " - " + ApplicationData.Instance.SelectedCar.Name });
        }
        /// <summary>
        /// Clears the visibility flags, redraws the form and sets row index 2 of its parent Grid to
        /// height 0. This requires a parent Grid with three or more rows.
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
            // Builds a fresh command each time the property is read.
            get { return new DelegateCommand(SelectCar); }
        }
        public async void SelectCar()
        {
            await NavigationService.NavigateAsync("SelectCarPage");
        }

        /// <summary>
        /// With ch 1, the repeat types and this car's entries are fetched from the server into the
        /// shared cache. In every case RepeatList is then taken from that cache.
        /// </summary>
        public async Task LoadDataAsync(int ch = 0)
        {
            if (ch == 1)
            {
                ApplicationData.Instance.RepreatType = await _apiServ.GetRepeatTypeAsync();
                ApplicationData.Instance.RepeatList = await _apiServ.GetRepeatAsync(CarID, "0");
            }
            RepeatList = ApplicationData.Instance.RepeatList;
        }
        /// <summary>
        /// Only an isChanged value of 1 triggers a reload. Any other parameters are ignored.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("isChanged"))
            {
                if ((string)parameters["isChanged"] == "1")
                {
                    // Ticks every second. Returning !isLoaded keeps the timer alive until the
                    // shared data has loaded. At that point the cache is copied into RepeatList
                    // and the timer ends.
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
