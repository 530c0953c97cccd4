// Stands in for Prism.Forms/Prism.Unity.Forms 7.0 start-up: PrismApplication, IPlatformInitializer and the container, kept by Unity.
using System;
using System.Collections.Generic;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }

    public abstract class PrismApplicationBase : Application
    {
        readonly IPlatformInitializer _platformInitializer;
        IContainerExtension _container;

        public IContainerProvider Container => _container;

        protected INavigationService NavigationService { get; set; }

        // As Prism 7.0: view-model locator, container, registrations, navigation service, then OnInitialized, all in the constructor.
        protected PrismApplicationBase(IPlatformInitializer initializer = null)
        {
            _platformInitializer = initializer;
            ViewModelLocationProvider.SetDefaultViewModelFactory((view, type) =>
                _container.Resolve(type, typeof(INavigationService), CreateNavigationService(view as Page)));
            _container = CreateContainerExtension();
            _container.RegisterInstance<IContainerProvider>(_container);
            // Only the navigation service and the container itself are registered. Prism also
            // registers services such as IEventAggregator and IPageDialogService, so resolving
            // those from this container fails.
            _container.Register<INavigationService, PageNavigationService>();
            _platformInitializer?.RegisterTypes(_container);
            RegisterTypes(_container);
            NavigationService = CreateNavigationService(null);
            OnInitialized();
        }

        INavigationService CreateNavigationService(Page page)
        {
            var navigationService = (PageNavigationService)_container.Resolve(typeof(INavigationService));
            navigationService.Page = page;
            return navigationService;
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer) { }

        protected override IContainerExtension CreateContainerExtension() => new UnityContainerExtension();
    }

    public class UnityContainerExtension : IContainerExtension
    {
        public IUnityContainer Instance { get; } = new UnityContainer();

        public void Register<TFrom, TTo>() where TTo : TFrom => Instance.RegisterType<TFrom, TTo>();

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom => Instance.RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager());

        public void RegisterInstance<T>(T instance) => Instance.RegisterInstance(instance);

        public object Resolve(Type type) => Instance.Resolve(type);

        public object Resolve(Type type, Type overrideType, object overrideInstance) =>
            Instance.Resolve(type, new DependencyOverride(overrideType, overrideInstance));
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void Register<TFrom, TTo>() where TTo : TFrom;
        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        void RegisterInstance<T>(T instance);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, Type overrideType, object overrideInstance);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }

    public static class IContainerRegistryExtensions
    {
        /// <summary>
        /// The container argument is ignored, so the page goes only into the name table. Prism also
        /// registers the page type in the container, which then builds the page.
        /// </summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null) where TView : Page =>
            PageNavigationRegistry.Register(name ?? typeof(TView).Name, typeof(TView));

        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null) where TView : Page
        {
            ViewModelLocationProvider.Register<TView, TViewModel>();
            containerRegistry.RegisterForNavigation<TView>(name);
        }
    }

    public static class PageNavigationRegistry
    {
        static readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();

        public static void Register(string name, Type pageType) => _pages[name] = pageType;

        public static Type GetPageType(string name) =>
            _pages.TryGetValue(name, out var type) ? type : throw new InvalidOperationException("No page registered for navigation under the name " + name);

        public static string GetPageName(Type pageType)
        {
            foreach (var page in _pages)
                if (page.Value == pageType) return page.Key;
            return pageType.Name;
        }
    }
}

namespace Prism.Services
{
    // Prism.Services is only imported by the callers; none of its services is called.
    static class PageDialogServices
    {
    }
}
