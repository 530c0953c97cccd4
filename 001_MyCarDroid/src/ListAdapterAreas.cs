/*
 * List adapter for areas that keeps the full source list and a filtered copy, which is what the
 * ListView shows. PerformSearch rebuilds the filtered copy from the name search and the
 * OnlyMonitored flag, then notifies the view; Update swaps the source before refiltering. Rows are
 * recycled through a ViewHolder stored in each view's Tag.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using AppsLibrary.Cache;
using AppsLibrary.Helper.TimeHelper;
using DataObjects;
using MyCar.Shared;

namespace MyCar.Droid
{
    public class ListAdapterAreas : BaseAdapter<Area>
    {
        /// <summary>
        /// Count, the indexer and GetView all use the filtered list, so positions refer to filtered
        /// rows.
        /// </summary>
        public override int Count => FilteredAreasList.Count;

        protected List<Area> FilteredAreasList = new List<Area>();
        private Context Ctx;
        private List<Area> AreasList;
        private bool IsEventList;
        public bool OnlyMonitored;

        /// <summary>
        /// The source list is held by reference, while the filtered list starts as a copy of it, so
        /// every area shows until the first search.
        /// </summary>
        public ListAdapterAreas(Context ctx, List<Area> data)
        {
            Ctx = ctx;
            AreasList = data;
            foreach (var area in data)
            {
                FilteredAreasList.Add(area);
            }
        }

        public ListAdapterAreas(Context ctx, List<Area> data, bool isEventList)
        {
            Ctx = ctx;
            AreasList = data;
            foreach (var area in data)
            {
                FilteredAreasList.Add(area);
            }
            IsEventList = true;
        }

        public override Area this[int index] => FilteredAreasList[index];

        public override long GetItemId(int position)
        {
            // A position out of range throws from the list; a null entry yields id 0.
            return this[position]?.IdArea ?? 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            // A new row view is inflated only when none is recycled; its child views are looked up
            // once and cached in the holder.
            if (convertView == null)
            {
                LayoutInflater inflater = (LayoutInflater)Ctx.GetSystemService(Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.ListAreasItem, parent, false);
                holder = new ViewHolder();
                holder.Name = (TextView) convertView.FindViewById(Resource.Id.AreaItemAreaName);
                holder.Address = (TextView) convertView.FindViewById(Resource.Id.AreaItemAreaAddress);
                holder.Map = (ImageView) convertView.FindViewById(Resource.Id.Area_IV_Map);
                holder.AreaFrame = (ImageView) convertView.FindViewById(Resource.Id.Area_IV_AreaFrame);
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder) convertView.Tag;
            }

            // Rows alternate drawables by position parity, starting with the even style at
            // position 0.
            if (position%2 == 0)
            {
                convertView.SetBackgroundResource(Resource.Drawable.shape_item_list);
                holder.AreaFrame.SetImageResource(Resource.Drawable.shape_area_even);
            }
            else
            {
                convertView.SetBackgroundResource(Resource.Drawable.shape_item_list_2);
                holder.AreaFrame.SetImageResource(Resource.Drawable.shape_area_odd);
            }

            var area = FilteredAreasList[position];
            holder.Name.Text = area.Name.Trim();
            holder.Address.Text = area.GetAddress();

            holder.Map.SetImageBitmap(CacheMgr.GetSmallMap(area));

            return convertView;
        }


        public void PerformSearch(string constraint)
        {
            FilteredAreasList.Clear();

            foreach (var area in AreasList)
            {
                // Matching is a case-insensitive substring test on Name via ToLower, so an empty
                // constraint keeps every area.
                if (area.Name.ToLower().Contains(constraint.ToString().ToLower()))
                {
                    // With OnlyMonitored set, only areas whose IdTrigger is above 0 pass;
                    // otherwise name matching alone decides.
                    if (!OnlyMonitored || OnlyMonitored && area.IdTrigger > 0)
                    {
                        FilteredAreasList.Add(area);
                    }
                }
            }

            this.NotifyDataSetChanged();
        }

        public void Update(List<Area> areas, string search)
        {
            // Replaces the source reference; the filtered list is rebuilt from it at once.
            AreasList = areas;
            PerformSearch(search);
        }

        public class ViewHolder : Java.Lang.Object
        {
            public TextView Name;
            public TextView Address;
            public ImageView Map;
            public ImageView AreaFrame;
        }
    }
}
