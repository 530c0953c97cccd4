/*
 * Backs the no-connection popup and adds nothing to the base view model.
 */
using Prism.Navigation;
using Xamarin.Forms;

namespace MyCar.ViewModels
{
    public class NotConnectedPopupViewModel : ViewModelBase
    {

        public NotConnectedPopupViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

    }
}
