/*
 * Loads the page's gas data once after the page appears: a one-second repeating timer polls until
 * the application data is loaded and a binding context is set, then has the view model load its
 * data and stops.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GasPage : ContentPage
    {
        System.Threading.SemaphoreSlim signal = new System.Threading.SemaphoreSlim(0, 1);
        public GasPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Returning true keeps the timer firing every second, and returning false stops
                // it.
                Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                {
                    if (ApplicationData.Instance.isLoaded)
                    {
                        if (BindingContext == null)
                            return true;
                        var t = System.Threading.Tasks.Task.Run(async () =>
                        {
                            await (BindingContext as ViewModels.GasViewModel).LoadDataAsync(0);
                        });
                        // Waiting here means the timer stops only after LoadDataAsync(0) has
                        // finished.
                        t.Wait();

                        return false;
                    }
                    return true;
                });
            }
            catch (Exception er)
            {
                Crashes.TrackError(er);
            }
        }
    }

}
