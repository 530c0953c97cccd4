/*
 * Two small layout rows for the eco-driving screen. EcoStat stacks a bold title, an EcoBar and a
 * subtitle vertically and forwards BarValue to the bar. EcoSimpleStat lays a title and a bold
 * value side by side. Both keep only the child views they later change and expose them through
 * properties, so callers set text and bar values after construction.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
    /// <summary>
    /// One rated statistic of the eco-driving details: the title, its rating bar and a line with
    /// the measured value.
    /// </summary>
    public class EcoStat : LinearLayout
    {
        EcoBar Bar;
        TextView LblSubTitle;

        public int BarValue
        {
            get { return Bar.BarValue; }
            set { Bar.BarValue = value; }
        }

        public string SubTitle
        {
            get { return LblSubTitle.Text; }
            set { LblSubTitle.Text = value; }
        }

        public EcoStat(Context context, string title, string subTitle) : base(context)
        {
            Orientation = Orientation.Vertical;
            int pad = AppExtensions.DpToPx(Context, 10);
            SetPadding(pad, pad, pad, pad);

            var lblTitle = new TextView(Context);
            lblTitle.Text = title;
            lblTitle.TextSize = 16;
            lblTitle.SetTypeface(null, TypefaceStyle.Bold);
            AddView(lblTitle);

            Bar = new EcoBar(Context);
            // The bar's own title is blanked because the bold label above already shows the title.
            Bar.Title = "";
            AddView(Bar);

            LblSubTitle = new TextView(Context);
            LblSubTitle.Text = subTitle;
            AddView(LblSubTitle);
        }
    }

    /// <summary>
    /// A statistic without a rating: the title and its value in one row.
    /// </summary>
    public class EcoSimpleStat : LinearLayout
    {
        TextView LblValue;

        public string Value
        {
            get { return LblValue.Text; }
            set { LblValue.Text = value; }
        }

        public EcoSimpleStat(Context context, string title) : base(context)
        {
            Orientation = Orientation.Horizontal;
            int pad = AppExtensions.DpToPx(Context, 10);
            SetPadding(pad, pad, pad, pad);

            var lblTitle = new TextView(Context);
            lblTitle.Text = title;
            lblTitle.TextSize = 16;
            // Width 0 with weight 1 lets the title take all the space the value label leaves,
            // which pushes the value to the right edge.
            lblTitle.LayoutParameters = new LinearLayout.LayoutParams(0, LayoutParams.WrapContent) { Weight = 1 };
            AddView(lblTitle);

            LblValue = new TextView(Context);
            LblValue.TextSize = 16;
            LblValue.SetTypeface(null, TypefaceStyle.Bold);
            AddView(LblValue);
        }
    }
}
