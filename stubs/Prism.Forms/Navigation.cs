// Stands in for Prism.Forms 7.0 navigation: URI navigation over Xamarin.Forms pages with the view-model lifecycle calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

        /// <summary>
        /// A repeated key throws ArgumentException here. Prism's parameters keep a list, so they
        /// accept repeated keys.
        /// </summary>
        public void Add(string key, object value) => _entries.Add(key, value);

        public bool ContainsKey(string key) => _entries.ContainsKey(key);

        public object this[string key] => _entries.TryGetValue(key, out var value) ? value : null;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(NavigationParameters parameters);
        void OnNavigatedTo(NavigationParameters parameters);
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(NavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware, INavigatingAware
    {
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface IConfirmNavigationAsync
    {
        Task<bool> CanNavigateAsync(NavigationParameters parameters);
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name, NavigationParameters parameters = null);
        Task NavigateAsync(Uri uri, NavigationParameters parameters = null);
        Task<bool> GoBackAsync(NavigationParameters parameters = null);
    }

    public static class INavigationServiceExtensions
    {
        public static string GetNavigationUriPath(this INavigationService navigationService) =>
            PageNavigationService.PathOf(((PageNavigationService)navigationService).Page ?? PageNavigationService.CurrentPage());
    }

    public class PageNavigationService : INavigationService
    {
        // The page whose view model holds this service; null for the application's own service.
        public Page Page { get; set; }

        public Task NavigateAsync(string name, NavigationParameters parameters = null) =>
            NavigateAsync(name.StartsWith("/") ? new Uri("http://localhost" + name, UriKind.Absolute) : new Uri(name, UriKind.Relative), parameters);

        public async Task NavigateAsync(Uri uri, NavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            // Query strings are not parsed. An absolute URI drops its query, and a relative one
            // keeps it in the last segment, which then fails the name lookup. Prism moves the
            // query values into the parameters.
            var path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var app = Application.Current;
            var current = Page ?? CurrentPage();
            if (current != null && !await CanNavigateAsync(current, parameters))
                return;

            var created = new List<Page>();
            Page parent = uri.IsAbsoluteUri ? null : current;
            Page root = null;
            foreach (var segment in segments)
            {
                var page = (Page)Activator.CreateInstance(PageNavigationRegistry.GetPageType(segment));
                if (page.BindingContext == null)
                    ViewModelLocator.SetAutowireViewModel(page, true);
                Invoke<INavigatingAware>(page, p => p.OnNavigatingTo(parameters));
                created.Add(page);
                if (parent == null)
                    root = page;
                else
                    await PlaceAsync(parent, page);
                parent = page;
            }

            if (root != null)
            {
                var old = app.MainPage;
                if (old != null)
                {
                    while (old.Navigation.ModalStack.Count > 0)
                        DestroyTree(await old.Navigation.PopModalAsync(false));
                    DestroyTree(old);
                }
                app.MainPage = root;
            }
            else if (current != null)
                Invoke<INavigatedAware>(current, p => p.OnNavigatedFrom(parameters));
            foreach (var page in created)
                Invoke<INavigatedAware>(page, p => p.OnNavigatedTo(parameters));
        }

        // A master-detail takes the page as its detail, a navigation page (or a page inside one) pushes it, any other page shows it modally.
        protected virtual async Task PlaceAsync(Page parent, Page page)
        {
            if (parent is MasterDetailPage masterDetail)
            {
                masterDetail.Detail = page;
                masterDetail.IsPresented = false;
            }
            else if (parent is NavigationPage navigationPage)
                await navigationPage.PushAsync(page);
            else if (parent.Parent is NavigationPage && !(page is NavigationPage))
                await parent.Navigation.PushAsync(page);
            else
                await (Application.Current.MainPage ?? parent).Navigation.PushModalAsync(page);
        }

        public async Task<bool> GoBackAsync(NavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            var page = Page ?? CurrentPage();
            if (page == null || !await CanNavigateAsync(page, parameters))
                return false;
            if (!await PopAsync(page))
                return false;
            var below = CurrentPage();
            Invoke<INavigatedAware>(page, p => p.OnNavigatedFrom(parameters));
            Invoke<INavigatingAware>(below, p => p.OnNavigatingTo(parameters));
            Invoke<INavigatedAware>(below, p => p.OnNavigatedTo(parameters));
            DestroyTree(page);
            return true;
        }

        protected virtual async Task<bool> PopAsync(Page page)
        {
            var navigationPage = page.Parent as NavigationPage;
            var modalStack = Application.Current.MainPage.Navigation.ModalStack;
            if (navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1)
                await navigationPage.PopAsync();
            else if (modalStack.Contains(page) || modalStack.Contains(navigationPage))
                await Application.Current.MainPage.Navigation.PopModalAsync();
            else
                return false;
            return true;
        }

        // The page the user sees, under any popups: top of the modal stack or the main page, through details and navigation stacks.
        public static Page CurrentPage()
        {
            var main = Application.Current?.MainPage;
            if (main == null) return null;
            var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
            while (true)
            {
                if (page is MasterDetailPage masterDetail) page = masterDetail.Detail;
                else if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null) page = navigationPage.CurrentPage;
                else return page;
            }
        }

        internal static string PathOf(Page page)
        {
            var prefix = "";
            if (page.Parent is NavigationPage navigationPage)
            {
                prefix = PathOf(navigationPage);
                foreach (var below in navigationPage.Navigation.NavigationStack.TakeWhile(p => p != page))
                    prefix += "/" + PageNavigationRegistry.GetPageName(below.GetType());
            }
            else if (page.Parent is Page parent)
                prefix = PathOf(parent);
            return prefix + "/" + PageNavigationRegistry.GetPageName(page.GetType());
        }

        static async Task<bool> CanNavigateAsync(Page page, NavigationParameters parameters)
        {
            if (page is IConfirmNavigationAsync pageConfirm && !await pageConfirm.CanNavigateAsync(parameters)) return false;
            if (page.BindingContext is IConfirmNavigationAsync confirm && !await confirm.CanNavigateAsync(parameters)) return false;
            return true;
        }

        protected static void Invoke<T>(Page page, Action<T> action)
        {
            if (page is T aware) action(aware);
            if (page?.BindingContext is T viewModelAware) action(viewModelAware);
        }

        protected static void DestroyTree(Page page)
        {
            if (page is MasterDetailPage masterDetail)
            {
                DestroyTree(masterDetail.Master);
                DestroyTree(masterDetail.Detail);
            }
            else if (page is NavigationPage navigationPage)
                foreach (var child in navigationPage.Navigation.NavigationStack.ToList())
                    DestroyTree(child);
            // Only Destroy is called here. Prism also clears the page's behaviors and sets its
            // BindingContext to null, so a page destroyed here keeps its view model. Prism also
            // destroys the children of tabbed and carousel pages, which are not visited here.
            Invoke<IDestructible>(page, p => p.Destroy());
        }
    }
}
