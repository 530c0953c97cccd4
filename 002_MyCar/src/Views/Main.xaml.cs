/*
 * Page code-behind that shows notifications each time the page appears.
 */
using System;
using MyCar.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    public partial class Main : ContentPage
    {
        public Main()
            => this.InitializeComponent();

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // This fails unless the binding context is a MainViewModel.
            await ((MainViewModel)BindingContext).ShowNotifications();
        }
    }
}
