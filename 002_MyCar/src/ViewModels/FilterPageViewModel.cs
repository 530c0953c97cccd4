/*
 * Collects a date range for filtering and rejects it when the start is later than the end. On a
 * valid submit, the start date is saved back into ApplicationData and the popup stack is cleared.
 * The clear call carries both dates as strings under the FromDate and ToDate keys, which are the
 * keys GasViewModel.OnNavigatingTo reads.
 */
using System;
using Prism.Commands;
using Prism.Navigation;
using Acr.UserDialogs;
using Prism.Plugin.Popups;
using MyCar.Languages;

namespace MyCar.ViewModels
{
    public class FilterPageViewModel : ViewModelBase
    {

        private DateTime _fromDate;
        public DateTime FromDate
        {
            get { return _fromDate; }
            set { SetProperty(ref _fromDate, value, "FromDate"); }
        }

        private DateTime _toDate;
        public DateTime ToDate
        {
            get { return _toDate; }
            set { SetProperty(ref _toDate, value, "ToDate"); }
        }

        public DelegateCommand SubmitCommand { get; set; }

        public FilterPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            // The start date is carried over from the last accepted filter, but the end date
            // resets to the current moment every time the page's view model is created.
            FromDate = ApplicationData.Instance.FromDate;
            ToDate = DateTime.Now;
            SubmitCommand = new DelegateCommand(Submit);
        }

        private void Submit()
        {
            // Equal dates pass, because only a start strictly later than the end is rejected. On
            // rejection nothing is stored and no navigation happens.
            if (FromDate > ToDate)
            {
                UserDialogs.Instance.Alert(AppResources.InvalidDate, AppResources.InvalidDateTitle);
                return;
            }

            NavigationParameters navParams = new NavigationParameters();
            // The invariant culture keeps a fixed month/day/year order with slash separators,
            // whatever the device locale is.
            navParams.Add("FromDate", FromDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture));
            ApplicationData.Instance.FromDate = FromDate;

            navParams.Add("ToDate", ToDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture));
            // The call is not awaited, so Submit returns before the popups are gone.
            NavigationService.ClearPopupStackAsync(navParams);
        }

    }
}
