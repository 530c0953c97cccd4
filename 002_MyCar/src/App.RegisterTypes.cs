/*
 * Fills the Prism container before the first navigation: first the popup-aware navigation service,
 * then each page type paired with its view model. Prism resolves a navigation segment by its
 * registered name, which defaults to the page's class name, and creates the paired view model for
 * the page it builds.
 */
using MyCar.ViewModels;
using MyCar.Views;
using Prism.Ioc;
using Prism.Plugin.Popups;
using Xamarin.Forms;

namespace MyCar
{
    public partial class App
    {
        /// <summary>
        /// Every page a navigation URI names, with its view model, and the popup navigation
        /// service. IFacebookManager is registered by the platform initializer.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Provided by Prism.Plugin.Popups, so navigation can also push popup pages.
            containerRegistry.RegisterPopupNavigationService();

            // Registered without a view model, as the container page other pages are wrapped in.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            // The registered key is the class name, so renaming any page class here changes the
            // name that navigation URIs must use.
            containerRegistry.RegisterForNavigation<MasterPage, MasterPageViewModel>();
            containerRegistry.RegisterForNavigation<Main, MainViewModel>();
            containerRegistry.RegisterForNavigation<StartPage, StartPageViewModel>();
            containerRegistry.RegisterForNavigation<LoginPage, LoginPageViewModel>();
            containerRegistry.RegisterForNavigation<RegisterPage, RegisterPageViewModel>();
            containerRegistry.RegisterForNavigation<CarPage, CarViewModel>();
            containerRegistry.RegisterForNavigation<GasPage, GasViewModel>();
            containerRegistry.RegisterForNavigation<OilPage, OilViewModel>();
            containerRegistry.RegisterForNavigation<MaintenancePage, MaintenancePageViewModel>();
            containerRegistry.RegisterForNavigation<RepeatPage, RepeatPageViewModel>();
            containerRegistry.RegisterForNavigation<UserInfoPage, UserInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<ReportPage, ReportPageViewModel>();
            containerRegistry.RegisterForNavigation<CalcPage, CalcPageViewModel>();
            containerRegistry.RegisterForNavigation<CheckOdometer, CheckOdometerViewModel>();
            containerRegistry.RegisterForNavigation<CheckLicense, CheckLicenseViewModel>();

            containerRegistry.RegisterForNavigation<SelectCarPage, SelectCarPageViewModel>();
            containerRegistry.RegisterForNavigation<NotConnectedPopup, NotConnectedPopupViewModel>();
            containerRegistry.RegisterForNavigation<CheckOdometerPage, CheckOdometerPageViewModel>();
            containerRegistry.RegisterForNavigation<FilterPage, FilterPageViewModel>();
            containerRegistry.RegisterForNavigation<MessagesPage, MessagesPageViewModel>();
        }
    }
}
