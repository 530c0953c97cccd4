/*
 * Reloads the page's view model data, passing 0, every time the page appears.
 */
using System;
using MyCar.ViewModels;
using Xamarin.Forms;

namespace MyCar.Views
{
    public partial class MaintenancePage : ContentPage
    {
        public MaintenancePage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The binding context must hold a MaintenancePageViewModel; otherwise the cast or the
            // following call fails.
            var viewModel = (MaintenancePageViewModel)BindingContext;
      await viewModel.LoadDataAsync(0);
        }
    }
}
