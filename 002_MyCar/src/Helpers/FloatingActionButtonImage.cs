using Xamarin.Forms;

namespace MyCar.Helpers
{
    /// <summary>
    /// The round add button over the lists; Command and CommandParameter come from ImageButton.
    /// </summary>
    public class FloatingActionButtonImage : ImageButton
    {
        public FloatingActionButtonImage()
        {
            Source = "ic_add.png";
        }
    }
}
