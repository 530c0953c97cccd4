/*
 * Feeds vehicle marks to an Android dropdown list, after first inserting a placeholder entry at
 * index 0 of the list it is given. GetView either inflates a new row or reuses a recycled one,
 * keeps the row's label in a ViewHolder stored in the view's Tag, writes the mark's name, and
 * picks blue or gray from one shared Focused flag. GetDropDownView calls GetView and then applies
 * the configured gravity. SetFocused changes that flag and asks the list to redraw.
 */
using System;
using System.Collections.Generic;



using Android.Views;
using Android.Widget;


namespace MyCar.Droid
{
    public class ListAdapterMarks : BaseAdapter<DataObjects.VehicleMark>
    {
        Android.Content.Context mContext;

        Android.Graphics.Color Blue, Gray;
        List<DataObjects.VehicleMark> Brands;

        /// <summary>
        /// One flag for the whole adapter, so every row shows the same color; only SetFocused
        /// changes it.
        /// </summary>
        bool Focused = false;

        public override int Count => Brands.Count;

        GravityFlags LabelGravity = GravityFlags.Center;

        public ListAdapterMarks(Android.Content.Context ctx, List<DataObjects.VehicleMark> data)
        {
            mContext = ctx;
            Blue = mContext.Resources.GetColor(Resource.Color.colorPrimaryDark);
            Gray = mContext.Resources.GetColor(Resource.Color.colorGray);
            Brands = data;

            //pusta pozycja
            DataObjects.VehicleMark v = new DataObjects.VehicleMark { Name = "Wybierz markę" };
            // Insert changes the caller's list in place, so the placeholder sits at index 0 for
            // both the list and the adapter, and two adapters built over the same list insert two
            // placeholders.
            Brands.Insert(0, v);
        }
        public ListAdapterMarks(Android.Content.Context ctx, List<DataObjects.VehicleMark> data, GravityFlags gravity) : this(ctx, data)
        {
            LabelGravity = gravity;
        }

        public override DataObjects.VehicleMark this[int index]
        {
            get { return Brands[index]; }
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)GetView(position, convertView, parent);
            view.Gravity = LabelGravity;

            return view;
        }

        public override long GetItemId(int position)
        {
            // Every position reports id 0, so ids cannot tell items apart; callers should use the
            // indexer instead.
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder viewHolder = null;

            if (convertView == null)
            {
                LayoutInflater inflater = (LayoutInflater)mContext.GetSystemService(Android.Content.Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.dropdown_simple_item, parent, false);

                // The cast needs the root of the inflated layout to be a TextView, or it throws
                // InvalidCastException.
                TextView t = (TextView)convertView;
                t.Gravity = LabelGravity;

                viewHolder = new ViewHolder();
                viewHolder.Name = (TextView)convertView.FindViewById(Resource.Id.txt_BKontakt_Ksiega);
                convertView.Tag = viewHolder;
            }
            else
            {
                viewHolder = (ViewHolder)convertView.Tag;
            }

            DataObjects.VehicleMark currentItem = Brands[position];

            viewHolder.Name.Text = currentItem.Name;
            viewHolder.Name.SetTextColor((Focused ? Blue : Gray));


            return convertView;
        }
        public void SetFocused(bool focused)
        {
            Focused = focused;
            // This makes the list call GetView again, so the visible rows are repainted in the new
            // color.
            NotifyDataSetChanged();
        }
        //Helper class for smooth scrolling
        private class ViewHolder : Java.Lang.Object
        {
            public TextView Name;
        }
    }
}
