/*
 * Binds EcoListObject records to rows that show the vehicle name, the registration and two rating
 * bars, reusing inflated rows through a ViewHolder kept in each row's Tag. Records is the caller's
 * own list, so changes made to it show after NotifyDataSetChanged.
 */
using Android.Content;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Collections.Generic;

namespace MyCar.Droid
{
    internal class ListAdapterVehicleEcoDriving : BaseAdapter<EcoListObject>
    {
        private Context mContext;
        public List<EcoListObject> Records;

        public override int Count {
            get {
                if (Records != null)
                    return Records.Count;
                else
                    return 100;
            }
        }

        public ListAdapterVehicleEcoDriving( Context ctx, List<EcoListObject> ecoRecords) : base() {
            mContext = ctx;
            Records = ecoRecords;
            Sort();
        }

        /// <summary>
        /// Has no bounds check; index must lie within Records.
        /// </summary>
        public override EcoListObject this[int index] {
            get { return Records[index]; }
        }


        private void Sort() {
           
        }

        /// <summary>
        /// The row id is the vehicle id from the record's source.
        /// </summary>
        public override long GetItemId(int position) {
            var obj = this[position];
            if (obj != null)
                return obj.Source.IdVehicle;
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent) {
            ViewHolder holder;
            // Inflation and the Safe bar's fixed title and drawables happen only for new rows;
            // recycled rows keep them.
            if (convertView == null) {
                LayoutInflater inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.list_item_eco_driving_stat, parent, false);
                holder = new ViewHolder();

                holder.EcoBar = convertView.FindViewById<EcoBar>(Resource.Id.eco);
                holder.SafeBar = convertView.FindViewById<EcoBar>(Resource.Id.safe);
                holder.SafeBar.Title = "Safe";
                holder.SafeBar.BarColor = Resource.Drawable.bar_eco;
                holder.SafeBar.BarBackground = Resource.Drawable.bar_bg_grey;
                holder.Name = convertView.FindViewById<TextView>(Resource.Id.textView11);
                holder.Reg = convertView.FindViewById<TextView>(Resource.Id.textView1);

                convertView.Tag = holder;
            } else {
                holder = (ViewHolder)convertView.Tag;
            }

            // Rows alternate green for even positions and grey for odd ones. The colour is set on
            // every bind because a recycled row may carry the other colour.
            if (position % 2 == 0)
                convertView.SetBackgroundResource(Resource.Color.green_bg);
            else
                convertView.SetBackgroundResource(Resource.Color.grey_bg);

            var data = Records[position];

            holder.Name.Text = data.VehName;
            holder.Reg.Text = data.RegNum;
            // Ratings are rounded half up to ints, and both bars get a minimum of 70 on each bind.
            holder.SafeBar.BarValue = (int)(data.SafeRating + 0.5);
            holder.EcoBar.BarValue = (int)(data.EcoRating1 + 0.5);
            holder.SafeBar.BarMinValue = 70;
            holder.EcoBar.BarMinValue = 70;
            return convertView;
        }

        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag holds Java objects.
        /// </summary>
        class ViewHolder : Java.Lang.Object {
            public EcoBar EcoBar;
            public TextView Name;
            public TextView Reg;
            public EcoBar SafeBar;
        }
    }
}
