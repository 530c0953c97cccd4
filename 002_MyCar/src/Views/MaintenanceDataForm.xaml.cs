/*
 * Code-behind for a Xamarin.Forms page whose layout comes entirely from its compiled XAML markup.
 */
using MyCar.Helpers;
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaintenanceDataForm : ContentPage
    {
        public MaintenanceDataForm()
        {
            // Builds the controls declared in the XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
