/*
 * Code-behind for a page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarDataForm : ContentPage
    {
	    public CarDataForm ()
	    {
		    // Builds the XAML-declared controls, which are unavailable before this call.
		    InitializeComponent ();
	    }
    }
}
