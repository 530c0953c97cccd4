/*
 * Supplies list rows and spinner drop-down rows for a string array, inflating one text row layout
 * per recycled view. Every row's text is colored by a single adapter-wide focus flag.
 * GetDropDownView reuses GetView and only re-applies the label gravity. SetFocused flips the flag
 * and makes all visible rows redraw.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
    public class ListAdapterYears : ArrayAdapter<string>
    {
        Android.Graphics.Color Blue;
        Android.Graphics.Color Gray;
        /// <summary>
        /// Shared by all rows: true paints text with Blue and false with Gray. Only SetFocused
        /// changes it after construction.
        /// </summary>
        bool Focused= false;
        private GravityFlags LabelGravity = GravityFlags.Center;
        Context mContext;

        public ListAdapterYears(Context context, int resource, string[] objects) : base(context, resource, objects) 
        {
            mContext = context;
            Blue = context.Resources.GetColor(Resource.Color.pongreen);
            Gray = context.Resources.GetColor(Resource.Color.cardview_shadow_start_color);
        }

        /// <summary>
        /// Runs the three-argument constructor, then replaces the default centered gravity used for
        /// inflated and drop-down rows.
        /// </summary>
        public ListAdapterYears(Context context, int resource, string[] objects, GravityFlags gravity) : this(context, resource, objects) 
        {
            LabelGravity = gravity;
        }
        
        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            TextView view = (TextView)GetView(position, convertView, parent);
            view.Gravity = LabelGravity;
            return view;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;

            // A null convertView means there is no recycled row, so one is inflated and its
            // TextView is cached in a holder on the Tag. Otherwise the Tag already holds that
            // holder, so FindViewById runs once per row view.
            if (convertView == null)
            {
                LayoutInflater inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.list_item_carYears, parent, false);
                ((TextView)convertView).Gravity = LabelGravity;
                holder = new ViewHolder();
                holder.Name = convertView.FindViewById<TextView>(Resource.Id.carYear);                
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            holder.Name.Text = GetItem(position);
            holder.Name.SetTextColor(Focused? Blue : Gray);
            
            return convertView;
        }

        public void SetFocused(bool focused)
        {
            Focused = focused;
            this.NotifyDataSetChanged();
        }

        class ViewHolder : Java.Lang.Object
        {
            public TextView Name;
        }
    }
}
