/*
 * Code-behind for a popup page that forwards taps to its view model's OK action.
 */
using MyCar.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace MyCar.Views
{
    public partial class CheckOdometerPage : PopupPage
    {
        public CheckOdometerPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// BindingContext must already be a CheckOdometerPageViewModel, or the cast throws (null
        /// throws on the call).
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ((CheckOdometerPageViewModel)this.BindingContext).ExecuteOkCommand();
        }
    }
}
