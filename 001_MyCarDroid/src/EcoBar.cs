using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
    /// <summary>
    /// Rating bar: a title, a horizontal bar and the value. The bar spans BarMinValue to 100, so
    /// with a minimum of 70 a rating of 85 fills half of it. A value below 0 means no data; the bar
    /// stays empty and "-" is shown.
    /// </summary>
    public class EcoBar : LinearLayout
    {
        TextView LblTitle;
        TextView LblValue;
        LinearLayout Track;
        View Fill;
        View Rest;
        int _BarValue = -1;
        int _BarMinValue;

        public string Title
        {
            get { return LblTitle.Text; }
            set { LblTitle.Text = value; }
        }

        public int BarValue
        {
            get { return _BarValue; }
            set { _BarValue = value; UpdateBar(); }
        }

        public int BarMinValue
        {
            get { return _BarMinValue; }
            set { _BarMinValue = value; UpdateBar(); }
        }

        /// <summary>
        /// A color or drawable resource for the filled part.
        /// </summary>
        public int BarColor
        {
            set { Fill.SetBackgroundResource(value); }
        }

        /// <summary>
        /// A drawable or color resource for the whole track.
        /// </summary>
        public int BarBackground
        {
            set { Track.SetBackgroundResource(value); }
        }

        public EcoBar(Context context) : base(context)
        {
            init();
        }

        public EcoBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        private void init()
        {
            Orientation = Orientation.Horizontal;
            Gravity = GravityFlags.CenterVertical;

            LblTitle = new TextView(Context);
            LblTitle.Text = "Eco";
            LblTitle.SetPadding(0, 0, AppExtensions.DpToPx(Context, 6), 0);
            AddView(LblTitle);

            Track = new LinearLayout(Context);
            Track.Orientation = Orientation.Horizontal;
            Track.SetBackgroundColor(Color.LightGray);
            Track.LayoutParameters = new LinearLayout.LayoutParams(0, AppExtensions.DpToPx(Context, 12)) { Weight = 1 };
            Fill = new View(Context);
            Fill.SetBackgroundColor(Color.Rgb(79, 199, 0));
            Track.AddView(Fill);
            Rest = new View(Context);
            Track.AddView(Rest);
            AddView(Track);

            LblValue = new TextView(Context);
            LblValue.SetPadding(AppExtensions.DpToPx(Context, 6), 0, 0, 0);
            AddView(LblValue);

            UpdateBar();
        }

        private void UpdateBar()
        {
            float part = 0;
            if (_BarValue >= 0 && _BarMinValue < 100)
                part = System.Math.Max(0, System.Math.Min(1, (_BarValue - _BarMinValue) / (float)(100 - _BarMinValue)));
            Fill.LayoutParameters = new LinearLayout.LayoutParams(0, LayoutParams.MatchParent) { Weight = part };
            Rest.LayoutParameters = new LinearLayout.LayoutParams(0, LayoutParams.MatchParent) { Weight = 1 - part };
            LblValue.Text = _BarValue >= 0 ? _BarValue.ToString() : "-";
        }
    }
}
