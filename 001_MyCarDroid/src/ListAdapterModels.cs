/*
 * Feeds vehicle models to an Android dropdown list, inserting a placeholder entry at index 0 of
 * the caller's list, and also builds the production-year choices for one model. Rows are inflated
 * or reused through a ViewHolder kept in the view's Tag. Row 0 shows the placeholder's bare name,
 * and the other rows show the label from GetName. A shared Focused flag, set through SetFocused,
 * chooses the text color of every row. GetRange does not depend on the adapter's list and returns
 * a prompt string followed by year strings.
 */
using System;
using System.Collections.Generic;



using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
    public class ListAdapterModels : BaseAdapter<DataObjects.VehicleModel>
    {
        Android.Graphics.Color Blue, Gray;
        bool Focused = false;
        Android.Content.Context mContext;

        List<DataObjects.VehicleModel> Models;
        public override int Count => Models.Count;
        GravityFlags LabelGravity = GravityFlags.Center;

        public ListAdapterModels(Android.Content.Context ctx, List<DataObjects.VehicleModel> data)
        {
            mContext = ctx;
            Blue = mContext.Resources.GetColor(Resource.Color.colorPrimaryDark);
            Gray = mContext.Resources.GetColor(Resource.Color.colorGray);
            Models = data;

            //pusta pozycja
            DataObjects.VehicleModel v = new DataObjects.VehicleModel { Name = "Wybierz model" };
            // The list is changed in place, so every index from 1 up maps to one of the caller's
            // models.
            Models.Insert(0, v);
        }
        public ListAdapterModels(Android.Content.Context ctx, List<DataObjects.VehicleModel> data, GravityFlags gravity) : this(ctx,data)
        {
            LabelGravity = gravity;
        }

        public override DataObjects.VehicleModel this[int index]
        {
            get { return Models[index]; }
        }

        public static string GetName(DataObjects.VehicleModel model)
        {
            // With StartProd 1997 and StopProd 2003 the bracket reads (1997-2003). A StopProd of 0
            // gives (1997-), a range with no end.
            return $"{model.Name} {model.Generation} ({model.StartProd}{(model.StopProd != 0 ? "-" + model.StopProd.ToString() : "-")})";
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)GetView(position, convertView, parent);
            view.Gravity = LabelGravity;

            return view;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public string[] GetRange(DataObjects.VehicleModel model)
        {
            int currYear, lastYear;
            DateTime dt = DateTime.Now;
            currYear = dt.Year;
            // StopProd 0 means the range ends in the current year, or at StartProd if that is
            // later. For example, with StartProd 2030 and the current year 2024, lastYear becomes
            // 2030.
            lastYear = model.StopProd == 0 ? (currYear < model.StartProd ? model.StartProd : currYear) : model.StopProd;

            if (model.StartProd == 0)
                return new string[] { "Wybierz rok produkcji" };

            // Both years are inclusive: StartProd 2018 and lastYear 2020 give length 3 and the
            // array [prompt, 2018, 2019, 2020]. A StopProd lower than StartProd - 1 makes the size
            // too small or negative, and the method throws.
            int length = lastYear - model.StartProd + 1;
            string[] r = new string[length + 1];
            r[0] = "Wybierz rok produkcji";
            for (int i = 0; i < length; i++)
            {
                r[i + 1] = (model.StartProd + i).ToString();
            }
            return r;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder viewHolder = null;

            if (convertView == null)
            {
                LayoutInflater inflater = (LayoutInflater)mContext.GetSystemService(Android.Content.Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.dropdown_simple_item, parent, false);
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

            DataObjects.VehicleModel currentItem = Models[position];
            // Row 0 holds the placeholder, whose other fields are empty, so GetName would add
            // blank parts to it.
            if (position != 0)
                viewHolder.Name.Text = ListAdapterModels.GetName(currentItem);
            else
                viewHolder.Name.Text = currentItem.Name;
                
            
            viewHolder.Name.SetTextColor((Focused ? Blue : Gray));

            return convertView;
        }
        public void SetFocused(bool focused)
        {
            Focused = focused;
            NotifyDataSetChanged();
        }

        //Helper class for smooth scrolling
        private class ViewHolder : Java.Lang.Object
        {
            public TextView Name;
        }
    }
}
