/*
 * Code-behind for a XAML-compiled login page whose constructor only loads its markup.
 */
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
		public LoginPage()
		{
			this.InitializeComponent();
		}
    }
}
