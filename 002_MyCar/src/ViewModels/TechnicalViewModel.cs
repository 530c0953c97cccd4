/*
 * Empty bindable view model with no members beyond its constructor.
 */
using Prism.Mvvm;

namespace MyCar.ViewModels
{
    public class TechnicalViewModel : BindableBase
    {
        public TechnicalViewModel()
        {

        }
    }
}
