/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GasDataForm : ContentPage
    {
        public GasDataForm()
        {
            // Creates the XAML-declared controls, which stay null until this runs.
            InitializeComponent();
        }
    }
}
