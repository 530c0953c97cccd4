/*
 * Tabbed-page code-behind that asks its binding context to show notifications each time the page
 * appears.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyCar.Models;
using MyCar.Services;
using MyCar.ViewModels;

namespace MyCar.Views
{
    public partial class MainTabPage : TabbedPage
    {
        public MainTabPage()
            => this.InitializeComponent();

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The cast fails if BindingContext is null or is not a MainTabPageViewModel.
            await ((MainTabPageViewModel)BindingContext).ShowNotifications();
        }
    }
}
