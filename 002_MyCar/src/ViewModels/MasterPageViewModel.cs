/*
 * Backs the side menu and the startup data load. The constructor builds the menu entries. It
 * resets every shared collection in ApplicationData.Instance to empty and sets a placeholder
 * SelectedCar with ID "-1", so pages can bind before data arrives. Navigate opens the selected
 * entry's page under "NavigationPage/Main/", and Logout clears stored credentials and the local
 * database. LoadDataAsync logs in with the stored credentials and loads the cars, creating a
 * default car when there are none. It then loads gas types and one month of records, copies repeat
 * reminders into the local database for MainViewModel.ShowNotifications, and sets isLoaded, which
 * other view models poll.
 */
using Acr.UserDialogs;
using MyCar.Helpers;
using MyCar.Languages;
using MyCar.Models;
using MyCar.Services;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MyCar.ViewModels
{
    public class MasterPageViewModel : ViewModelBase
    {

        #region Fields 
        private MasterPageItem selectedMenuItem;
        #endregion
        #region Properties
        public ObservableCollection<MasterPageItem> MenuItems { get; set; }
        public MasterPageItem SelectedMenuItem
        {
            get { return selectedMenuItem; }
            set { SetProperty(ref selectedMenuItem, value); }
        }
        #endregion

        #region Commands
        public DelegateCommand NavigateCommand { get; private set; }
        public DelegateCommand LogoutCommand { get; private set; }
        #endregion

        #region Constructor
        public MasterPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            MenuItems = new ObservableCollection<MasterPageItem>();
            IsActive = true;

            // Home has an empty PageName, so Navigate goes to "NavigationPage/Main/" alone.
            MenuItems.Add(new MasterPageItem() { Icon = "ic_home", PageName = "" ,Title=AppResources.Home });
            MenuItems.Add(new MasterPageItem() { Icon = "ic_car", PageName = "CarPage" , Title = AppResources.Cars});
            MenuItems.Add(new MasterPageItem() { Icon = "ic_gas", PageName = "GasPage", Title = AppResources.Gas });
            MenuItems.Add(new MasterPageItem() { Icon = "ic_oil", PageName = "OilPage", Title = AppResources.Oil });
            MenuItems.Add(new MasterPageItem() { Icon = "ic_maintenance", PageName = "MaintenancePage", Title = AppResources.Maintenance });
            MenuItems.Add(new MasterPageItem() { Icon = "ic_repeat", PageName = "RepeatPage", Title = AppResources.Repeat });
            MenuItems.Add(new MasterPageItem() { Icon = "ic_profile", PageName = "UserInfoPage", Title = AppResources.UserInfo });
            MenuItems.Add(new MasterPageItem() { Icon = "ic_reports", PageName = "ReportPage", Title = AppResources.Reports });
            MenuItems.Add(new MasterPageItem() { Icon = "ic_calcex", PageName = "CalcPage", Title = AppResources.CalcPage });
            MenuItems.Add(new MasterPageItem() { Icon = "ic_odometer", PageName = "CheckOdometer", Title = AppResources.Chkodometer });
            MenuItems.Add(new MasterPageItem() { Icon = "ic_license", PageName = "CheckLicense", Title = AppResources.ChkTec });

            ApplicationData.Instance.CarBrands = new List<string>();
            ApplicationData.Instance.CarList = new ObservableCollection<CarModel>();
            ApplicationData.Instance.GasList = new ObservableCollection<GasModel>();
            ApplicationData.Instance.GasTypes = new List<TypeModel>();
            ApplicationData.Instance.MaintenanceList = new ObservableCollection<MaintenanceModel>();
            ApplicationData.Instance.OilList = new ObservableCollection<OilModel>();
            ApplicationData.Instance.RepeatList = new ObservableCollection<RepeatModel>();
            ApplicationData.Instance.RepreatType = new List<TypeModel>();
            // ID "-1" marks that no car has been chosen yet; LoadDataAsync fetches and picks a car
            // only in that case.
            ApplicationData.Instance.SelectedCar = new CarModel()
            {
                ID = "-1"
            };


            //Load Commands
            NavigateCommand = new DelegateCommand(Navigate);
            LogoutCommand = new DelegateCommand(Logout);
        }
        /// <summary>
        /// After confirmation, clears email, password and token and deletes all local database
        /// rows. It then navigates by absolute URI to /StartPage, which replaces the navigation
        /// stack.
        /// </summary>
        private async void Logout()
        {
            var confirm = await UserDialogs.Instance.ConfirmAsync(AppResources.MsgLogout, AppResources.Logout, AppResources.Yes, AppResources.No);
            if (confirm)
            {
                Settings.Email = "";
                Settings.Password="";
                Settings.AccessToken = "";
                await App.Database.DeleteAllAsync();
                await NavigationService.NavigateAsync(new Uri("/StartPage",UriKind.Absolute));
            }
        }
       async void Navigate()
        {
            // For example, selecting the gas entry navigates to "NavigationPage/Main/GasPage".
            await NavigationService.NavigateAsync(@"NavigationPage/Main/" + SelectedMenuItem.PageName);
        }
        /// <summary>
        /// isLoaded is set false first so pollers wait; it is set true again at the end of the try
        /// block and in the catch block.
        /// </summary>
        public async Task LoadDataAsync()
        {
            try
            {
                ApplicationData.Instance.isLoaded = false;
                LoginService loginService = new LoginService();
                var AccessToken = await loginService.LoginAsync(Settings.Email, Settings.Password);
                // An "invalid_grant" result clears the stored email and password and returns to
                // StartPage before any data is loaded.
                if (AccessToken== "invalid_grant")
                {
                    Settings.Email = "";
                    Settings.Password = "";
                    await NavigationService.NavigateAsync(new Uri("/StartPage", UriKind.Absolute));
                    return;
                }
                else
                {
                    Settings.AccessToken = AccessToken;
                }
                CarService carServices = new CarService();
                if (ApplicationData.Instance.SelectedCar.ID == "-1")
                {
                    ApplicationData.Instance.CarBrands = await carServices.GetCarsBrandsAsync();
                    ApplicationData.Instance.CarList = await carServices.GetCarsAsync();
                    // With no cars, a default car is created, named in English when Settings.Lang
                    // is "en" and otherwise with the other-language name. The list is refetched,
                    // and its first entry becomes the selected car.
                    if (ApplicationData.Instance.CarList.Count == 0)
                    {
                        await carServices.AddCarAsync(new CarModel()
                        {
                            ID = null,
                            Name = (Settings.Lang == "en" ? "Default Car" : "السيارة الاساسية"),
                            Model = "BMW",
                            Engine = "",
                            Color = "Black",
                            Brand = "BMW",
                            UserID = null
                        });
                        ApplicationData.Instance.CarList = await carServices.GetCarsAsync();
                    }
                    ApplicationData.Instance.SelectedCar = ApplicationData.Instance.CarList[0];
                }
                GasService gasServices = new GasService();
                OilService oilServices = new OilService();
                MaintenanceService maintenanceServices = new MaintenanceService();
                RepeatService repeatService = new RepeatService();
                // The start of the range is one month back in invariant MM/dd/yyyy form. AddMonths
                // clamps the day, so the 31st maps to the last day of a shorter previous month.
                string FromDate = DateTime.Now.AddMonths(-1).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                // The same start point is kept as a DateTime in the shared data for other pages.
                ApplicationData.Instance.FromDate = DateTime.Now.AddMonths(-1);
                string ToDate = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                ApplicationData.Instance.GasTypes = await gasServices.GetGasTypeAsync(CarID);
                // One call returns the gas, maintenance, oil and repeat lists together for the
                // range.
                var allInfo = await carServices.GetAllAsync(CarID, "0", FromDate, ToDate);
                ApplicationData.Instance.GasList = allInfo.Gasls;
                ApplicationData.Instance.MaintenanceList = allInfo.Maintenancelst;
                ApplicationData.Instance.OilList = allInfo.Oillst;
                ApplicationData.Instance.RepeatList = allInfo.Repeatlst;
                ApplicationData.Instance.RepreatType = await repeatService.GetRepeatTypeAsync();

                //Set on Local DB
                foreach (RepeatModel item in ApplicationData.Instance.RepeatList)
                {
                    await App.Database.InsertItemAsync(new RepeatItem
                    {
                        ID = item.ID,
                        CarID = item.CarID,
                        Name = item.Name,
                        Note = item.Note,
                        Type = item.RepeatType,
                        Date = item.Date,
                        Time = item.Time,
                        Active = item.IsRepeat
                    });
                }
                ApplicationData.Instance.isLoaded = true;
            }
            catch(Exception ex)
            {
                // The error is reported to App Center Crashes, and isLoaded is still set true so
                // waiting timers stop polling.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                ApplicationData.Instance.isLoaded = true;
            }
        }
        #endregion
    }
}
