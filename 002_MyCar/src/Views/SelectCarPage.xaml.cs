/*
 * Popup page built on the Rg.Plugins.Popup PopupPage, whose content is loaded from its XAML.
 */
using MyCar.Models;
using MyCar.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCarPage : PopupPage
    {
        public SelectCarPage()
        {
            InitializeComponent();
        }
    }
}
