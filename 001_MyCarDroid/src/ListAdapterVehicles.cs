/*
 * Feeds a vehicle list view from a full list and a filtered copy. PerformSearch rebuilds the
 * filtered copy from a text query and a set of filter objects, and refreshes each filter's Count.
 * GetView binds rows from the filtered copy and reuses row views through a ViewHolder. Row taps
 * either open the vehicle details or first commit the vehicle id under "vehicle" in shared
 * preferences and then open a parameters or map fragment.
 */
using AndroidX.Core.Content;
using Android.Content;
using Android.Gms.Common;
using Android.Graphics;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using DataObjects;
using Java.Lang;
using MyCar.Droid.CustomViews;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace MyCar.Droid
{
    public class ListAdapterVehicles : BaseAdapter<VehicleLisObject>
    {
        protected Context mContext;

        /// <summary>
        /// Chains to the other constructor for the context and filters, then runs an empty search,
        /// so the filtered list and filter counts are ready at once.
        /// </summary>
        public ListAdapterVehicles(Context ctx, List<VehicleLisObject> vehicles, IList<IFilter<VehicleLisObject>> filters = null) : this(ctx, filters)
        {
            VehiclesList = vehicles;
            PerformSearch("");
        }

        /// <summary>
        /// The list passed in is stored as it is, not copied; Update replaces it.
        /// </summary>
        protected List<VehicleLisObject> VehiclesList = new List<VehicleLisObject>();
        protected List<VehicleLisObject> FilteredVehiclesList = new List<VehicleLisObject>();

        /// <summary>
        /// With no filters given, this stays empty, and PerformSearch then keeps every vehicle that
        /// matches the text.
        /// </summary>
        protected IList<IFilter<VehicleLisObject>> Filters = new List<IFilter<VehicleLisObject>>();

        public ListAdapterVehicles(Context ctx, IList<IFilter<VehicleLisObject>> filters = null)
        {
            mContext = ctx;
            if(filters != null)
            {
                Filters = filters;
            }
        }

        public override VehicleLisObject this[int index]
        {
            get
            {
                // Indexes the filtered list, so positions are positions in the view, not in
                // VehiclesList; an out-of-range index throws.
                var item = FilteredVehiclesList[index];
                return item;
            }
        }

        public override int Count
        {
            get
            {
                if(FilteredVehiclesList != null)
                    return FilteredVehiclesList.Count;

                return 0;
            }
        }

        /// <summary>
        /// Size of the unfiltered list, which differs from Count whenever text or filters exclude
        /// vehicles.
        /// </summary>
        public int TotalCount
        {
            get
            {
                if (VehiclesList!=null)
                    return VehiclesList.Count;

                return 0;
            }
        }

        /// <summary>
        /// The row id is the vehicle's IdVehicle, or 0 if the entry is null.
        /// </summary>
        public override long GetItemId(int position)
        {
            var vehicle = this[position];
            if (vehicle != null)
                return vehicle.IdVehicle;
            else
                return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;          
            // Handlers are attached only when a row is first inflated. They read holder.Vehicle
            // when clicked, so a recycled row acts on the vehicle it currently shows.
            if (convertView == null)
            {
                LayoutInflater inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.vehicles_list_item, parent, false);
                holder = new ViewHolder();
                holder.ShowInfo = convertView.FindViewById(Resource.Id.lyt_other);
                holder.Name = (TextView)convertView.FindViewById(Resource.Id.tvVehicleName);
                holder.RegNum = (TextView)convertView.FindViewById(Resource.Id.tvVehicleRegNum);
                holder.Speed = (TextView)convertView.FindViewById(Resource.Id.tvActualspeed);
                holder.Location = (TextView)convertView.FindViewById(Resource.Id.tvvehicleLocation);
                holder.Location.PaintFlags = PaintFlags.UnderlineText;
                holder.CarImg = (ImageView)convertView.FindViewById(Resource.Id.imgVehicleStatus);
                holder.CarImg.Click += (sender, e) =>
                {
                    var prefs = PreferenceManager.GetDefaultSharedPreferences(mContext);
                    var editor = prefs.Edit();
                    // The selected id is committed synchronously before the fragment is replaced.
                    editor.PutInt("vehicle", holder.Vehicle.IdVehicle);
                    editor.Commit();
                    (mContext as MainActivity).ReplaceFragment(new FragmentCurrentParameters());
                };

                convertView.FindViewById(Resource.Id.imageCurrentLocation).Click += (sender, e) =>
                {
                    MobileMeasurement.VehiclePosiotionClick();
                    var googleApiAvailability = GoogleApiAvailability.Instance;
                    int resultCode = googleApiAvailability.IsGooglePlayServicesAvailable(mContext);
                    // The map fragment opens only when Google Play services are available;
                    // otherwise the Play services error dialog for that result code is shown.
                    if (resultCode == ConnectionResult.Success)
                    {
                        (mContext as MainActivity).ReplaceFragment(new FragmentCurrentPosition(holder.Vehicle.IdVehicle), true, false);
                    }
                    else
                        googleApiAvailability.GetErrorDialog((Android.App.Activity)mContext, resultCode, 0).Show();
                };

                convertView.FindViewById(Resource.Id.tvVehicleName).Click += (sender, e) =>
                {
                    MobileMeasurement.VehicleNameClick();
                    var prefs = PreferenceManager.GetDefaultSharedPreferences(mContext);
                    var editor = prefs.Edit();
                    editor.PutInt("vehicle", holder.Vehicle.IdVehicle);
                    editor.Commit();
                    (mContext as MainActivity).ReplaceFragment(new FragmentCurrentParameters());
                };

                convertView.FindViewById(Resource.Id.frame_vehicle_address).Click += (sender, e) =>
                {
                    MobileMeasurement.VehicleNameClick();
                    var prefs = PreferenceManager.GetDefaultSharedPreferences(mContext);
                    var editor = prefs.Edit();
                    editor.PutInt("vehicle", holder.Vehicle.IdVehicle);
                    editor.Commit();
                    (mContext as MainActivity).ReplaceFragment(new FragmentCurrentParameters());
                };

                holder.ShowInfo.Click += (sender, e) =>
                {
                    MobileMeasurement.VehicleEditClick();
                    var vehicle = AppsLibrary.Cache.CacheMgr.GetVehicle(holder.Vehicle.IdVehicle);
                    if(vehicle != null)
                        (mContext as MainActivity).ReplaceFragment(new FragmentVehicleDetails(vehicle));
                };
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            // Rows alternate backgrounds: even positions use colorListBackground1 and odd
            // positions use autologAlertYellow.
            convertView.SetBackgroundResource(position % 2 == 0 ? Resource.Color.colorListBackground1 : Resource.Color.autologAlertYellow);

            var vehicle = FilteredVehiclesList[position];
            holder.Name.Text = vehicle.ModelName;
            holder.RegNum.Text = vehicle.RegistrationNumber;
            holder.Location.Text = vehicle.ShortAddress;
            holder.Speed.SetTextColor(new Color(ContextCompat.GetColor(mContext, Resource.Color.autologGreen)));
            // Speed is divided by 10 only while Driving; for example, a Speed of 520 shows
            // "52km/h", and every other state starts from "0km/h". The text is reset to green
            // first, because a recycled row may still be red from an alarm state.
            holder.Speed.Text = (vehicle.State == VehicleState.Driving ? vehicle.Speed / 10 : 0).ToString() + "km/h";
            holder.Vehicle = vehicle;
            // Parked, Alarm, NoSignal, Connected and Moved replace the speed text with a status
            // label, while Driving and NoGPS keep the km/h value.
            switch (vehicle.State)
            {
                case VehicleState.Parked:
                    holder.CarImg.SetImageResource(Resource.Drawable.car_parked);
                    holder.Speed.Text = "Zaparkowany";
                    break;
                case VehicleState.Driving:
                    holder.CarImg.SetImageResource(Resource.Drawable.car_driving);
                    break;
                case VehicleState.Alarm:
                    holder.CarImg.SetImageResource(Resource.Drawable.car_alarm);
                    holder.Speed.SetTextColor(new Color(ContextCompat.GetColor(mContext, Resource.Color.autologAlertRed)));
                    holder.Speed.Text = "Słaby sygnał GSM";
                    break;
                case VehicleState.NoGPS:
                    holder.CarImg.SetImageResource(Resource.Drawable.car_driving);
                    break;
                case VehicleState.NoSignal:
                    holder.CarImg.SetImageResource(Resource.Drawable.car_parked);
                    holder.Speed.Text = "Zaparkowany";
                    break;
                case VehicleState.Connected:
                    holder.CarImg.SetImageResource(Resource.Drawable.car_outofrange);
                    holder.Speed.SetTextColor(new Color(ContextCompat.GetColor(mContext, Resource.Color.autologAlertRed)));
                    holder.Speed.Text = "Odłączone urz. OBD";
                    break;
                case VehicleState.Moved:
                    holder.CarImg.SetImageResource(Resource.Drawable.car_outofrange);
                    holder.Speed.SetTextColor(new Color(ContextCompat.GetColor(mContext, Resource.Color.autologAlertRed)));
                    holder.Speed.Text = "Odłączone urz. OBD";
                    break;
            }
            return convertView;
        }

        /// <summary>
        /// First clears the filtered list and resets every filter's Count. A vehicle passes the
        /// text test if the query is null or empty, or if its model name or registration number
        /// contains the query, ignoring case. A vehicle that passes the text test is added if any
        /// active filter matches it, or if there are no filters.
        /// </summary>
        public void PerformSearch(string constraint)
        {
            FilteredVehiclesList.Clear();
            Filters.ForEach(f => f.Count = 0);
            foreach (var vehicle in VehiclesList)
            {
                if (string.IsNullOrEmpty(constraint) || vehicle.ModelName.ToLower().Contains(constraint.ToString().ToLower()) || vehicle.RegistrationNumber.ToLower().Contains(constraint.ToString().ToLower()))
                {
                    if (Filters.Any())
                    {
                        var isMatch = false;
                        foreach (var filter in Filters)
                        {
                            if (filter.MatchFilter(vehicle))
                            {
                                // Every matching filter is counted, active or not, so counts show
                                // how many text-matched vehicles each filter would select. For
                                // example, a vehicle matching only an inactive filter raises that
                                // filter's Count but is left out of the list.
                                filter.Count++;
                                if (filter.IsActive)
                                {
                                    isMatch = true;
                                }
                            }
                                
                        }

                        if (isMatch)
                        {
                            FilteredVehiclesList.Add(vehicle);
                        }
                    }
                    else
                        FilteredVehiclesList.Add(vehicle);
                }
            }
            // Tells the list view to redraw from the rebuilt FilteredVehiclesList.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Swaps in the new list and reruns the search with the caller's query, which rebuilds both
        /// the rows and the filter counts.
        /// </summary>
        public virtual void Update(List<VehicleLisObject> vehicles, string search)
        {
            VehiclesList = vehicles;
            PerformSearch(search);
        }

        /// <summary>
        /// Derives from Java.Lang.Object so that it can be stored in View.Tag and read back when a
        /// row view is reused.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView Name;
            public TextView RegNum;
            public TextView Speed;
            public TextView Location;
            public ImageView CarImg;
            public View ShowInfo;
            public VehicleLisObject Vehicle;
        }
    }
}
