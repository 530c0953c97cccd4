/*
 * Represents one list filter for a single SENT-GEO state. The constructor fixes the icon and short
 * label for that state. MatchFilter keeps a vehicle only when its SentGeoState equals the stored
 * value.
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
    public class SentGeoStateFilter : IFilter<VehicleLisObject>
    {
        public int ActiveImageResourceId { get; }

        public string Text { get; }

        public int Count { get; set; }

        public bool IsActive { get; set; } = true;

        private SentgeoState _SentGeoState;

        /// <summary>
        /// Only Active, Inactive and Stopped get an icon and label. Other values, such as None,
        /// leave ActiveImageResourceId at 0 and Text null.
        /// </summary>
        public SentGeoStateFilter(SentgeoState sentGeoState)
        {
            _SentGeoState = sentGeoState;

            switch (_SentGeoState)            
            {
                case SentgeoState.Active:
                    ActiveImageResourceId = Resource.Drawable.icn_check;
                    Text = "Wysyła";
                    break;
                case SentgeoState.Inactive:
                    ActiveImageResourceId = Resource.Drawable.icn_alert;
                    Text = "Błąd";
                    break;
                case SentgeoState.Stopped:
                    ActiveImageResourceId = Resource.Drawable.icn_wykrzyknik;
                    Text = "Wyłączone";
                    break;
            }
        }

        public bool MatchFilter(VehicleLisObject item)
        {
            return item.SentGeoState == _SentGeoState;
        }
    }
}
