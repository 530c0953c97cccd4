/*
 * Starts the Prism application by registering licensing and App Center analytics, crash and push
 * services, loading XAML, then setting the UI culture from the saved language. It navigates a user
 * with a saved email and password straight to the main page inside the master and navigation
 * pages, unless UpdateReq is true. Everyone else lands on the start page, which is also shown
 * after any failure, once the failure has been reported to Crashes. The static Database property
 * shares one lazily created RepeatDB.
 */
using System;
using System.Globalization;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Push;
using MyCar.Helpers;
using MyCar.Languages;
using MyCar.Models;
using MyCar.Services;
using MyCar.ViewModels;
using MyCar.Views;
using Prism;
using Prism.Unity;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        static RepeatDB database;
        public App(IPlatformInitializer initializer = null) : base(initializer) { }

        public static bool UpdateReq { get; set; } = false;

        protected override async void OnInitialized()
        {
			SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            Microsoft.AppCenter.AppCenter.Start("android=YOUR_APPCENTER_APP_SECRET;",
                   typeof(Analytics), typeof(Crashes), typeof(Push));
            InitializeComponent();

            try
            {
                AppResources.Culture = new CultureInfo(Settings.Lang);
                if (!string.IsNullOrEmpty(Settings.Email) && !string.IsNullOrEmpty(Settings.Password)&&!UpdateReq)
                    await NavigationService.NavigateAsync("/MasterPage/NavigationPage/Main");
                else
                    await NavigationService.NavigateAsync(new Uri("/StartPage", UriKind.Absolute));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                AppResources.Culture = new CultureInfo(Settings.Lang);
                await NavigationService.NavigateAsync(new Uri("/StartPage", UriKind.Absolute));
            }
        }

        public static RepeatDB Database
        {
            get
            {
                if (database == null)
                {
                    // The file Mycar.db sits under local application data and is opened on first
                    // access only, then reused for the rest of the process.
                    database = new RepeatDB(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mycar.db"));
                }
                return database;
            }
        }
    }
}
