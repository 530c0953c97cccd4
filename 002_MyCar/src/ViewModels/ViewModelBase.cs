/*
 * Base for the app's Prism view models. It holds the navigation service and the members every page
 * shares: the title, the ad unit id for the platform, the selected car's id, the layout direction,
 * and commands for the filter page and the language switch. It provides Prism's navigation
 * callbacks as empty virtual methods for subclasses to override. It raises IsActiveChanged when
 * IsActive changes. Through CanNavigateAsync, it asks for confirmation before a back navigation at
 * the root closes the app.
 */
using System;
using System.Threading.Tasks;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.XForms.Chart;
using Xamarin.Forms;
using System.Globalization;
using Prism.Commands;
using MyCar.Helpers;
using MyCar.Languages;
using Acr.UserDialogs;

namespace MyCar.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware, IDestructible, IActiveAware, IConfirmNavigationAsync
    {
        protected INavigationService NavigationService { get; private set; }

        string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string AdUnitId
        {
            get
            {
                // Any platform other than iOS gets the Android id.
                if (Device.RuntimePlatform == "iOS")
                    return "<ADMOB_AD_UNIT_ID_IOS>";
                else if (Device.RuntimePlatform == "Android")
                    return "<ADMOB_AD_UNIT_ID_ANDROID>";
                return "<ADMOB_AD_UNIT_ID_ANDROID>";
            }
        }
        public string CarID
        {
            get
            {
                // This reads the shared selection each time, so a car must be selected in
                // ApplicationData before CarID is used.
                return ApplicationData.Instance.SelectedCar.ID;
            }
        }

        public FlowDirection flowDirection
        {
            get
            {
                return Settings.FlowDirection;
            }
        }
        public DelegateCommand FilterCommand
        {
            get
            {
                // A new command is created on every read and opens FilterPage relative to the
                // current page.
                return new DelegateCommand(Filter);
            }
        }
        public async void Filter()
        {
            await NavigationService.NavigateAsync("FilterPage");
        }
        #region event

        public DelegateCommand ChangeLanguageCommand
        {
            get
            {
                return new DelegateCommand(ChangeLanguage);
            }
        }
        private async void ChangeLanguage()
        {
            bool answer1 = await UserDialogs.Instance.ConfirmAsync(AppResources.MsgLang, AppResources.ChangeLang,
       AppResources.Yes, AppResources.No);
            if (answer1)
            {
                // Any language other than "ar" switches to Arabic with right-to-left layout; only
                // Arabic switches back to English.
                if (Settings.Lang == "ar")
                {
                    Settings.Lang = "en";
                    Settings.FlowDirection = FlowDirection.LeftToRight;
                }
                else
                {
                    Settings.Lang = "ar";
                    Settings.FlowDirection = FlowDirection.RightToLeft;
                }
                // Setting the resource culture and then navigating absolutely to the main page
                // rebuilds the pages, so their strings and flow direction are read again.
                AppResources.Culture = new CultureInfo(Settings.Lang);
                await NavigationService.NavigateAsync("/MasterPage/NavigationPage/Main");
            }
        }
        #endregion
        #region IsActive
        public event EventHandler IsActiveChanged;

        bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            // The callback runs only when the value actually changes, so IsActiveChanged fires
            // once per change.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        bool _isEditOrAdd;
        public bool IsEditOrAdd
        {
            get { return _isEditOrAdd; }
            set { SetProperty(ref _isEditOrAdd, value); }
        }

        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion IsActive

        #region constructor
        public ViewModelBase(INavigationService navigationService)
        {
            IsEditOrAdd = false;
            NavigationService = navigationService;
        }
        #endregion
        #region NavigationAware inherited members
        public virtual void OnNavigatedFrom(NavigationParameters parameters)
        {

        }

        public virtual void OnNavigatedTo(NavigationParameters parameters)
        {

        }

        public virtual void OnNavigatingTo(NavigationParameters parameters)
        {

        }
        public virtual void Destroy()
        {

        }
        #endregion navigation

        #region can navigate away
        public async Task<bool> CanNavigateAsync(NavigationParameters parameters)
        {

            // showing a confirmation dialog that requires to be awaited
            if (parameters.ContainsKey("Back") && (bool)parameters["Back"] && NavigationService.GetNavigationUriPath().Split('/').Length <= 4)
            {

                bool answer = await UserDialogs.Instance.ConfirmAsync(AppResources.CloseAppMsg, AppResources.CloseApp,
                    AppResources.Yes, AppResources.No);
                // Returning false cancels the navigation and keeps the app open.
                if (answer)
                    return true;
                else
                    return false;
            }

            return true;
        }
        #endregion
    }
}
