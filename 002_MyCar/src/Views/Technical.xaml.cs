/*
 * Page whose content is defined in its XAML and loaded by InitializeComponent.
 */
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Technical 
    {
        public Technical()
        {
            InitializeComponent();
        }
    }
}
