/*
 * Represents one list filter for a single e-TOLL state. The constructor picks the icon and short
 * label shown for that state. MatchFilter keeps a vehicle only when its EtollState equals the
 * stored state, so a list can hold one filter per state.
 */
using Alfa.DataTypes;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AppsLibrary.Cache;
using DataObjects;
using MyCar.Droid.CustomViews;

namespace MyCar.Droid
{
    public class EtollStateFilter : IFilter<VehicleLisObject>
    {
        public int ActiveImageResourceId { get; }

        public string Text { get; }

        public int Count { get; set; }

        public bool IsActive { get; set; } = true;

        private ETollStatus _EtollState;

        /// <summary>
        /// Only Active, Inactive and Stopped get an icon and label. Any other value leaves
        /// ActiveImageResourceId at 0 and Text null, while MatchFilter still compares against it.
        /// </summary>
        public EtollStateFilter(ETollStatus etollState)
        {
            _EtollState = etollState;

            switch (_EtollState)
            {
                case ETollStatus.Active:
                    ActiveImageResourceId = Resource.Drawable.icn_check;
                    Text = "Wysyła";
                    break;
                case ETollStatus.Inactive:
                    ActiveImageResourceId = Resource.Drawable.icn_alert;
                    Text = "Błąd";
                    break;
                case ETollStatus.Stopped:
                    ActiveImageResourceId = Resource.Drawable.icn_wykrzyknik;
                    Text = "Wyłączone";
                    break;
            }
        }

        public bool MatchFilter(VehicleLisObject item)
        {
            return item.EtollState == _EtollState;
        }
    }
}
