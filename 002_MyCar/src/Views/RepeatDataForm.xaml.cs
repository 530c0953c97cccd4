/*
 * A Xamarin.Forms page whose content is defined entirely by its compiled XAML.
 */
namespace MyCar.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RepeatDataForm : ContentPage
    {
        public RepeatDataForm()
        {
            // Loads the XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
