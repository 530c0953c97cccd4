/*
 * Adapts one tachograph state to the list filter interface. The constructor picks the icon and
 * label for the state, and MatchFilter decides for each TachoViewModel whether it belongs. Count
 * and IsActive are plain settable values kept for the caller.
 */
using MyCar.Droid.CustomViews;
using MyCar.ViewModels;

namespace MyCar.Droid
{
    /// <summary>
    /// List filter for the tacho tab. Active stands for a working tachograph, so it also matches
    /// the driver activities (driving, ready, rest, work); the other states match exactly.
    /// </summary>
    public class TachoStateFilter : IFilter<TachoViewModel>
    {
        public int ActiveImageResourceId { get; }

        public string Text { get; }

        public int Count { get; set; }

        public bool IsActive { get; set; } = true;

        private TachoViewModel.ETachoStatus _TachoState;

        public TachoStateFilter(TachoViewModel.ETachoStatus tachoState)
        {
            _TachoState = tachoState;

            // States not listed here leave ActiveImageResourceId at 0 and Text null.
            switch (_TachoState)
            {
                case TachoViewModel.ETachoStatus.Active:
                    ActiveImageResourceId = Resource.Drawable.icn_check;
                    Text = "Aktywny";
                    break;
                case TachoViewModel.ETachoStatus.Deactivated:
                    ActiveImageResourceId = Resource.Drawable.icn_wykrzyknik;
                    Text = "Wyłączony";
                    break;
                case TachoViewModel.ETachoStatus.Unknown:
                    ActiveImageResourceId = Resource.Drawable.icn_alert;
                    Text = "Nieznany";
                    break;
                case TachoViewModel.ETachoStatus.NoData:
                    ActiveImageResourceId = Resource.Drawable.stato_no_data34;
                    Text = "Brak danych";
                    break;
            }
        }

        public bool MatchFilter(TachoViewModel item)
        {
            if (_TachoState == TachoViewModel.ETachoStatus.Active)
            {
                // Example: an item in Driving passes the Active filter, while a filter built for
                // Driving needs the item's state to be exactly Driving.
                return item.State == TachoViewModel.ETachoStatus.Active || item.State == TachoViewModel.ETachoStatus.Driving
                    || item.State == TachoViewModel.ETachoStatus.Ready || item.State == TachoViewModel.ETachoStatus.Rest
                    || item.State == TachoViewModel.ETachoStatus.Work;
            }
            // The Unknown filter also matches items with no tachograph reply yet, whose state
            // defaults to Unknown.
            return item.State == _TachoState;
        }
    }
}
