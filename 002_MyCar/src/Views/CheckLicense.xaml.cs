/*
 * Code-behind for a Xamarin.Forms content page whose layout is defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    public partial class CheckLicense : ContentPage
    {
        public CheckLicense()
        {
            InitializeComponent();
        }
    }
}
