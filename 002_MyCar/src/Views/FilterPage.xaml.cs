/*
 * InitializeComponent builds the FilterPage popup from its XAML, which is compiled ahead of time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterPage : PopupPage
    {
        public FilterPage()
        {
            InitializeComponent();
        }
    }
}
