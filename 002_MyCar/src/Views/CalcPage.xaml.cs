/*
 * Code-behind mapping three radio buttons to CalcPageViewModel.Type values 1, 2 and 3.
 */
using MyCar.ViewModels;
using Syncfusion.XForms.Buttons;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalcPage : ContentPage
    {
        public CalcPage()
        {

            // The casts rely on XAML having set a CalcPageViewModel as binding context; otherwise
            // the as-cast yields null and assigning Type throws.
            InitializeComponent();
            (BindingContext as CalcPageViewModel).Type = 1;
        }
       
        private void SfRadioButton_StateChanged(object sender, StateChangedEventArgs e)
        {
            // Only the newly checked button sets Type; the unchecked event from the previous
            // selection is ignored.
            if (e.IsChecked == true)
                (BindingContext as CalcPageViewModel).Type = 1;
        }
        private void SfRadioButton_StateChanged_1(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked == true)
                (BindingContext as CalcPageViewModel).Type = 2;
        }

        private void SfRadioButton_StateChanged_2(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked == true)
                (BindingContext as CalcPageViewModel).Type = 3;
        }
    }
}
