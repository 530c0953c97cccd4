/*
 * Android list adapter that shows tachograph vehicle rows from a filtered copy of a view-model
 * list. The constructor keeps the full list and copies every item into the filtered list.
 * PerformSearch rebuilds the filtered list from a name search and the filters, resetting and
 * recounting each filter's Count, then notifies the list view. The indexer, Count, GetItemId and
 * GetView all read the filtered list, so positions refer to filtered rows. Tapping an address
 * opens the vehicle's current-position fragment when Google Play services are available.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DataObjects;
using MyCar.ViewModels;
using MyCar.Droid.CustomViews;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace MyCar.Droid
{
    public class ListAdapterTacho : BaseAdapter<TachoViewModel>
    {
        Context mContext;

        /// <summary>
        /// A null filters argument leaves the empty default list, which means no filtering.
        /// statusList is stored as the same object, not copied, and every item starts out visible.
        /// </summary>
        public ListAdapterTacho(Context ctx, IList<TachoViewModel> statusList, List<IFilter<TachoViewModel>> filters = null)
        {
            mContext = ctx;
            if (filters != null)           
                Filters = filters;            
           
            this.VehiclesList = statusList;
            foreach (var item in this.VehiclesList)
                this.FilteredVehiclesList.Add(item);
        }
        public override TachoViewModel this[int index]
        {
            get { return this.FilteredVehiclesList[index]; }
        }
        public override int Count
        {
            get
            {
                if (this.FilteredVehiclesList != null)
                    return this.FilteredVehiclesList.Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Full source list; PerformSearch reads it and Update clears it, which also empties the
        /// list object the caller passed in.
        /// </summary>
        IList<TachoViewModel> VehiclesList = new List<TachoViewModel>();
        /// <summary>
        /// Rows actually displayed; only the constructor and PerformSearch fill it.
        /// </summary>
        List<TachoViewModel> FilteredVehiclesList = new List<TachoViewModel>();
        protected IList<IFilter<TachoViewModel>> Filters = new List<IFilter<TachoViewModel>>();

        public override long GetItemId(int position)
        {
            var item = this[position];
            // The row id is the vehicle id, or 0 for a null entry.
            return (item != null) ? item.IdVehicle : 0;
        }

        /// <summary>
        /// Caches a row's child views in the row's Tag, so a recycled row skips FindViewById.
        /// IdVehicle is rewritten on every bind, so the click handler, which is attached only once,
        /// uses the vehicle the row currently shows.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public int IdVehicle;
            public TextView VehicleNameTextView;
            public TextView DriverTextView;
            public TextView StateTimeTextView;
            public TextView AddressTextView;
            public ImageView StateImageView;
            public ProgressBar StateLoader;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            // Only new rows are inflated and wired up; a recycled row takes its holder back from
            // Tag, so a second click handler is never added.
            if (convertView == null)
            {
                LayoutInflater mInfalter = (LayoutInflater)mContext.GetSystemService(global::Android.Content.Context.LayoutInflaterService);
                convertView = mInfalter.Inflate(Resource.Layout.list_item, parent, false);

                holder = new ViewHolder();
                holder.VehicleNameTextView = convertView.FindViewById<TextView>(Resource.Id.list_item_text_vehicle);
                holder.DriverTextView = convertView.FindViewById<TextView>(Resource.Id.list_item_text_driver);
                holder.StateTimeTextView = convertView.FindViewById<TextView>(Resource.Id.list_item_text_state_time);
                holder.AddressTextView = convertView.FindViewById<TextView>(Resource.Id.list_item_text_address);
                holder.StateImageView = convertView.FindViewById<ImageView>(Resource.Id.list_item_image_state);
                holder.StateLoader = convertView.FindViewById<ProgressBar>(Resource.Id.state_loader);
                holder.StateLoader.IndeterminateDrawable.SetColorFilter(new Color(AndroidX.Core.Content.ContextCompat.GetColor(mContext, Resource.Color.myc_color_red)), PorterDuff.Mode.SrcIn);

                // The handler reads holder.IdVehicle when it is clicked, not when it is attached,
                // so it follows the row through recycling.
                holder.AddressTextView.Click += (sender, e) =>
                {
                    MobileMeasurement.VehiclePosiotionClick();
                    var x = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(mContext);
                    // 0 is ConnectionResult.Success. Any other code is passed to Google's error
                    // dialog, which explains the missing or outdated Play services.
                    if (x == 0)
                    {
                        (mContext as MainActivity).ReplaceFragment(new FragmentCurrentPosition(holder.IdVehicle), true);
                    }
                    else
                       Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorDialog((Android.App.Activity)mContext, x, 0).Show();
                };

                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }
            // Backgrounds alternate by position: 0, 2, 4 get list_item_odd and 1, 3, 5 get
            // list_item_even.
            convertView.SetBackgroundResource(position % 2 == 0 ? Resource.Color.list_item_odd : Resource.Color.list_item_even);

            var stt = FilteredVehiclesList[position];

            // Until the item is initialized, the loader is shown in place of the state icon.
            bool init = stt.Initialized;
            holder.StateLoader.Visibility = init ? ViewStates.Gone : ViewStates.Visible;
            holder.StateImageView.Visibility = init ? ViewStates.Visible : ViewStates.Gone;

            holder.IdVehicle = stt.IdVehicle;
            holder.VehicleNameTextView.Text = stt.VehicleName;
            holder.DriverTextView.Text = stt.DriverName;
            holder.StateTimeTextView.Text = stt.CurrentStateTime;
            holder.AddressTextView.Text = stt.Address;
            // A state outside these four, such as Offline, clears the icon so a recycled row does
            // not keep the previous vehicle's image.
            switch (stt.State)
            {
                case TachoViewModel.ETachoStatus.Driving: holder.StateImageView.SetImageResource(Resource.Drawable.tacho_drive); break;
                case TachoViewModel.ETachoStatus.Ready: holder.StateImageView.SetImageResource(Resource.Drawable.tacho_ready); break;
                case TachoViewModel.ETachoStatus.Rest: holder.StateImageView.SetImageResource(Resource.Drawable.tacho_rest); break;
                case TachoViewModel.ETachoStatus.Work: holder.StateImageView.SetImageResource(Resource.Drawable.tacho_work); break;
                default: holder.StateImageView.SetImageBitmap(null); break;
            }
            return convertView;
        }

        /// <summary>
        /// Rebuilds the visible rows. A vehicle must pass the name search and, if any filters
        /// exist, either be uninitialized or Offline, or match at least one active filter.
        /// </summary>
        public void PerformSearch(string constraint)
        {
            FilteredVehiclesList.Clear();

            // Counts are reset so they reflect only this pass.
            Filters.ForEach(f => f.Count = 0);

            foreach (var item in VehiclesList)
                if (String.IsNullOrEmpty(constraint) || item.VehicleName.ToLower().Contains(constraint.ToString().ToLower()))
                {
                    // With no filters, every vehicle that passes the search is shown.
                    if (Filters.Any())
                    {
                        var add = false;
                        foreach (var f in Filters)
                        {
                            // Uninitialized or Offline vehicles are shown whenever filters exist
                            // and are never counted, because this check runs before MatchFilter.
                            if (!item.Initialized ||
                                item.State == TachoViewModel.ETachoStatus.Offline)
                            {
                                add = true;
                            }
                            else if (f.MatchFilter(item))
                            {
                                // Counting happens whether or not the filter is active, so Count
                                // tallies all searched matches. For example, a vehicle matching
                                // active A and inactive B raises both counts and is added once.
                                f.Count++;
                                if (f.IsActive)
                                    add = true;
                            }
                        }
                        if (add)
                            FilteredVehiclesList.Add(item);
                    }
                    else
                        FilteredVehiclesList.Add(item);
                }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Empties the source list and reruns the search, so afterwards the filtered list is empty
        /// and every filter Count is 0.
        /// </summary>
        public void Update(List<Vehicle> vehicleList, List<VehicleStatusInfo> statusList, string search)
        {
            VehiclesList.Clear();

            PerformSearch(search);
        }
        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }
    }
}
