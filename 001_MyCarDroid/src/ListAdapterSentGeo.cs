/*
 * Shows SENT-GEO rows in the list, reusing all of the e-TOLL adapter's row inflation, recycling
 * and click handling. Only the state icon binding and the vehicle selection in Update differ.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AppsLibrary.Cache;
using DataObjects;
using Java.Util;
using MyCar.Droid.Utilities;
using TTools;
using Alfa.DataTypes;
using MyCar.Droid.CustomViews;

namespace MyCar.Droid
{
    public class ListAdapterSentGeo : ListAdapterEtoll
    {
        public ListAdapterSentGeo(Context ctx, List<VehicleLisObject> vehicles, IList<IFilter<VehicleLisObject>> filters = null) : base(ctx, vehicles, filters)
        {
        }

        public ListAdapterSentGeo(Context ctx, IList<IFilter<VehicleLisObject>> filters = null) : base(ctx, filters)
        {
        }

        protected override void SetContent(ViewHolder viewHolder, VehicleLisObject vehicle)
        {
            viewHolder.IdVehicle = vehicle.IdVehicle;
            viewHolder.VehicleNameTextView.Text = vehicle.ModelName;
            viewHolder.DriverTextView.Text = vehicle.DriverName;
            viewHolder.AddressTextView.Text = vehicle.Address;

            switch (vehicle.SentGeoState)
            {
                case SentgeoState.Active:
                    viewHolder.StateImageView.SetImageResource(Resource.Drawable.icn_check);
                    break;
                case SentgeoState.Inactive:
                    viewHolder.StateImageView.SetImageResource(Resource.Drawable.icn_alert);
                    break;
                case SentgeoState.Stopped:
                    viewHolder.StateImageView.SetImageResource(Resource.Drawable.icn_wykrzyknik);
                    break;
                // Unlike the e-TOLL list, None rows are kept here. Clearing the drawable stops a
                // recycled row from showing the previous vehicle's icon.
                case SentgeoState.None:
                    viewHolder.StateImageView.SetImageDrawable(null);
                    break;
            }
        }

        public override void Update(List<VehicleLisObject> vehicles, string search)
        {
            // Only vehicles with a null SentGeoState are excluded, so None is kept and reaches the
            // None case above.
            VehiclesList = vehicles.Where(v => v.SentGeoState != null).ToList();
            PerformSearch(search);
        }
    }
}
