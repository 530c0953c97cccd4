// Stands in for Prism.Plugin.Popups 2.0: popup pages go on Rg.Plugins.Popup's stack, and clearing it hands its parameters to the page underneath.
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Plugin.Popups
{
    public static class PopupRegistrationExtensions
    {
        public static void RegisterPopupNavigationService(this IContainerRegistry containerRegistry) =>
            containerRegistry.Register<INavigationService, PopupPageNavigationService>();
    }

    public class PopupPageNavigationService : PageNavigationService
    {
        protected override Task PlaceAsync(Page parent, Page page) =>
            page is PopupPage popup ? PopupNavigation.Instance.PushAsync(popup) : base.PlaceAsync(parent, page);

        protected override Task<bool> PopAsync(Page page)
        {
            if (!(page is PopupPage popup) || !PopupNavigation.Instance.PopupStack.Contains(popup))
                return base.PopAsync(page);
            return PopupNavigation.Instance.RemovePageAsync(popup).ContinueWith(t => true);
        }

        internal async Task ClearPopupStackAsync(NavigationParameters parameters)
        {
            parameters = parameters ?? new NavigationParameters();
            var popups = PopupNavigation.Instance.PopupStack.Reverse().ToList();
            if (popups.Count == 0)
                return;
            await PopupNavigation.Instance.PopAllAsync();
            var below = CurrentPage();
            foreach (var popup in popups)
                Invoke<INavigatedAware>(popup, p => p.OnNavigatedFrom(parameters));
            Invoke<INavigatingAware>(below, p => p.OnNavigatingTo(parameters));
            Invoke<INavigatedAware>(below, p => p.OnNavigatedTo(parameters));
            foreach (var popup in popups)
                DestroyTree(popup);
        }
    }
}

namespace Prism.Navigation
{
    public static class PopupExtensions
    {
        /// <summary>
        /// animated is ignored. In Prism.Plugin.Popups it controls whether removing the popups is
        /// animated.
        /// </summary>
        public static Task ClearPopupStackAsync(this INavigationService navigationService, NavigationParameters parameters = null, bool animated = true) =>
            ((Prism.Plugin.Popups.PopupPageNavigationService)navigationService).ClearPopupStackAsync(parameters);

        public static Task ClearPopupStackAsync(this INavigationService navigationService, string key, object param, bool animated = true) =>
            navigationService.ClearPopupStackAsync(new NavigationParameters { { key, param } }, animated);
    }
}
