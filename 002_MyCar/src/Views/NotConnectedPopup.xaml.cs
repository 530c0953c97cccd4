/*
 * A popup page that only loads its XAML layout and adds no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    public partial class NotConnectedPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public NotConnectedPopup()
        {
            InitializeComponent();
        }
    }
}
