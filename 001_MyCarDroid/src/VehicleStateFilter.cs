/*
 * Matches vehicle list items whose State equals the state given to the constructor, and picks an
 * active icon for that state. IsActive starts true and Count is left for callers to set.
 */
using DataObjects;
using MyCar.Droid.CustomViews;

namespace MyCar.Droid
{
    public class VehicleStateFilter : IFilter<VehicleLisObject>
    {
        VehicleState _VehicleState;

        public int ActiveImageResourceId { get; }
        public int InactiveImageResourceId => Resource.Drawable.state_unknown;

        public string Text { get; }
        public bool IsActive { get; set; } = true;
        public int Count { get; set; }

        /// <summary>
        /// States other than the four listed leave ActiveImageResourceId at 0 and Text null.
        /// </summary>
        public VehicleStateFilter(VehicleState vehicleState)
        {
            _VehicleState = vehicleState;

            switch (_VehicleState)
            {
                case VehicleState.InDrive:
                    ActiveImageResourceId = Resource.Drawable.symbolcar;
                    Text = ""; break;
                case VehicleState.ParkingWithoutUser:
                    ActiveImageResourceId = Resource.Drawable.stop;
                    Text = ""; break;
                case VehicleState.NoData:
                    ActiveImageResourceId = Resource.Drawable.stato_no_data34;
                    Text = ""; break;
                case VehicleState.Service:
                    ActiveImageResourceId = Resource.Drawable.service;
                    Text = ""; break;
            }
        }

        /// <summary>
        /// Compares state only; IsActive is not consulted here.
        /// </summary>
        public bool MatchFilter(VehicleLisObject item)
        {
            return item.State == _VehicleState;
        }
    }
}
