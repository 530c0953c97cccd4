/*
 * Code-behind for a XAML-compiled Xamarin.Forms page; its constructor only builds the page from
 * markup.
 */
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OilDataForm : ContentPage {
        public OilDataForm()
        {
            InitializeComponent();
        }
    }
}
