/*
 * On each appearance, shows a loading indicator until the master-detail page's view model finishes
 * loading its data.
 */
using System;
using Acr.UserDialogs;
using MyCar.Languages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyCar.ViewModels;

namespace MyCar.Views
{
    public partial class MasterPage : MasterDetailPage
    {
        public MasterPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            UserDialogs.Instance.ShowLoading(AppResources.Loading, MaskType.None);
            await ((MasterPageViewModel)BindingContext).LoadDataAsync();
            // If the load throws, this line is skipped and the loading indicator stays on screen.
            UserDialogs.Instance.HideLoading();
        }
    }
}
