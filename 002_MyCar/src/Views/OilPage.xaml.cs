/*
 * Page code that asks its bound view model to load data each time the page appears.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyCar.ViewModels;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OilPage : ContentPage
    {
        public OilPage()
        {
            InitializeComponent();
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext must already hold an OilViewModel; otherwise the cast yields null.
            await (this.BindingContext as OilViewModel).LoadDataAsync(0);
        }
    }
}
