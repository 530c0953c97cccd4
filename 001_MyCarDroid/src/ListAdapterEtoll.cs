/*
 * Adapts the base vehicle list adapter to show e-TOLL rows. Update keeps only vehicles with an
 * e-TOLL state and passes the search text to PerformSearch. GetView recycles row views through a
 * ViewHolder kept in the view's Tag. It binds each row from FilteredVehiclesList through the
 * virtual SetContent, which a subclass can override to show another state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AppsLibrary.Cache;
using DataObjects;
using Java.Util;
using MyCar.Droid.Utilities;
using TTools;
using Alfa.DataTypes;
using MyCar.Droid.CustomViews;
using Xamarin.Essentials;

namespace MyCar.Droid
{
    public class ListAdapterEtoll : ListAdapterVehicles
    {
        public ListAdapterEtoll(Context ctx, List<VehicleLisObject> vehicles, IList<IFilter<VehicleLisObject>> filters = null) : base(ctx, vehicles, filters)
        {
        }

        public ListAdapterEtoll(Context ctx, IList<IFilter<VehicleLisObject>> filters = null) : base(ctx, filters)
        {
        }

        /// <summary>
        /// Rows are inflated only when Android supplies no recycled view. Otherwise the holder is
        /// read back from Tag, so click handlers are attached once per row view.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            if (convertView == null)
            {
                LayoutInflater mInflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                convertView = mInflater.Inflate(Resource.Layout.list_view_items_etool, parent, false);

                holder = new ViewHolder
                {
                    VehicleNameTextView = (TextView)convertView.FindViewById(Resource.Id.text_view_car_name),
                    DriverTextView = (TextView)convertView.FindViewById(Resource.Id.LblDriver),
                    AddressTextView = (TextView)convertView.FindViewById(Resource.Id.AddressTextView),
                    StateImageView = (ImageView)convertView.FindViewById(Resource.Id.StateImage),
                    MapImageView = convertView.FindViewById(Resource.Id.map_image)
                };

                // The handler captures the holder rather than the vehicle, so it reads
                // holder.IdVehicle at click time. A recycled row therefore navigates to the
                // vehicle it currently shows.
                holder.AddressTextView.Click += (sender, e) =>
                {
                    MobileMeasurement.VehiclePosiotionClick();
                    int status = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(mContext);
                    if (status == Android.Gms.Common.ConnectionResult.Success)
                    {
                        (mContext as MainActivity)?.ReplaceFragment(new FragmentCurrentPosition(holder.IdVehicle));
                    }
                    else // Google Play Services are not available
                    {
                        // mContext is cast to Activity for the error dialog, so this adapter needs
                        // an Activity context.
                        Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorDialog((Android.App.Activity)mContext, status, 0).Show();
                    }
                };

                holder.MapImageView.Click += (sender, e) =>
                {
                    MobileMeasurement.VehiclePosiotionClick();

                    int status = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(mContext);
                    if (status == Android.Gms.Common.ConnectionResult.Success)
                    {
                        (mContext as MainActivity)?.ReplaceFragment(new FragmentCurrentPosition(holder.IdVehicle));
                    }
                    else // Google Play Services are not available
                    {
                        Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorDialog((Android.App.Activity)mContext, status, 0).Show();
                    }
                };

                // Storing the holder in Tag is what lets the else branch reuse it. A recycled row
                // without this Tag would fail the cast.
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }


            // Even positions get the cell_help colour and odd positions cell_normal. For example,
            // rows 0 and 2 share one colour.
            convertView.SetBackgroundResource(position % 2 == 0 ? Resource.Color.cell_help : Resource.Color.cell_normal);

            // Position indexes the filtered list, so the adapter's item count must come from that
            // same list.
            var vehicle = FilteredVehiclesList[position];

            SetContent(holder, vehicle);

            return convertView;
        }

        /// <summary>
        /// Rebinds every field on each call because holders are reused. A state outside the three
        /// listed leaves the previous row's icon in place.
        /// </summary>
        protected virtual void SetContent(ViewHolder viewHolder, VehicleLisObject vehicle)
        {
            viewHolder.IdVehicle = vehicle.IdVehicle;
            viewHolder.VehicleNameTextView.Text = vehicle.ModelName;
            viewHolder.DriverTextView.Text = vehicle.DriverName;
            viewHolder.AddressTextView.Text = vehicle.Address;

            switch (vehicle.EtollState)
            {
                case ETollStatus.Active:
                    viewHolder.StateImageView.SetImageResource(Resource.Drawable.icn_check);
                    break;
                case ETollStatus.Inactive:
                    viewHolder.StateImageView.SetImageResource(Resource.Drawable.icn_alert);
                    break;
                case ETollStatus.Stopped:
                    viewHolder.StateImageView.SetImageResource(Resource.Drawable.icn_wykrzyknik);
                    break;
            }
        }

        public override void Update(List<VehicleLisObject> vehicles, string search)
        {
            // Vehicles whose EtollState is None are dropped before searching, so rows here are
            // never None.
            VehiclesList = vehicles.Where(v => v.EtollState != ETollStatus.None).ToList();
            PerformSearch(search);
        }

        protected class ViewHolder : Java.Lang.Object
        {
            /// <summary>
            /// Set during each bind so the click handlers attached at inflation know the current
            /// vehicle.
            /// </summary>
            public int IdVehicle;

            public TextView VehicleNameTextView;
            public TextView DriverTextView;
            public TextView AddressTextView;
            public View MapImageView;
            public ImageView StateImageView;
        }
    }
}
