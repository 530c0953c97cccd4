/*
 * Each time the page appears, it casts its BindingContext to RepeatPageViewModel and awaits
 * LoadDataAsync(0), so the data reloads on every appearance.
 */
using MyCar.ViewModels;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RepeatPage 
    {
        public RepeatPage()
        {
            InitializeComponent();
        }
        
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            var viewModel = (RepeatPageViewModel)BindingContext;
            await viewModel.LoadDataAsync(0);
        }
    }
}
