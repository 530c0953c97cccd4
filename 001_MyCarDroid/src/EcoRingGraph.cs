/*
 * Builds a vertical card holding a title, a ring of fixed size and a three-line legend. SetValues
 * is the only entry point for data: it stores the three percentages in the ring, asks the ring to
 * redraw and rewrites the legend. The ring's OnDraw turns each percentage into an arc, colored by
 * the Colors entry at the same index.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
    /// <summary>
    /// Ring chart of the route lengths: the shares in percent of routes up to 10 km, from 10 to
    /// 100 km and over 100 km, drawn clockwise from the top, with a legend below.
    /// </summary>
    public class EcoRingGraph : LinearLayout
    {
        /// <summary>
        /// Indexes 0, 1 and 2 color the arcs for up to 10 km, 10-100 km and over 100 km, in the
        /// order SetValues stores them.
        /// </summary>
        static readonly Color[] Colors = { Color.Rgb(79, 199, 0), Color.Rgb(0, 150, 214), Color.Rgb(255, 152, 0) };

        RingView Ring;
        TextView LblLegend;

        public EcoRingGraph(Context context, string title) : base(context)
        {
            Orientation = Orientation.Vertical;
            int pad = AppExtensions.DpToPx(Context, 10);
            SetPadding(pad, pad, pad, pad);

            var lblTitle = new TextView(Context);
            lblTitle.Text = title;
            lblTitle.TextSize = 16;
            AddView(lblTitle);

            Ring = new RingView(Context);
            int size = AppExtensions.DpToPx(Context, 120);
            Ring.LayoutParameters = new LinearLayout.LayoutParams(size, size) { Gravity = GravityFlags.CenterHorizontal };
            AddView(Ring);

            LblLegend = new TextView(Context);
            AddView(LblLegend);
        }

        public void SetValues(int to10, int to100, int over100)
        {
            Ring.Values = new[] { to10, to100, over100 };
            Ring.Invalidate();
            LblLegend.Text = $"do 10 km: {to10}%\n10 - 100 km: {to100}%\npowyżej 100 km: {over100}%";
        }

        class RingView : View
        {
            public int[] Values = { 0, 0, 0 };

            public RingView(Context context) : base(context)
            {
            }

            protected override void OnDraw(Canvas canvas)
            {
                base.OnDraw(canvas);

                // The stroke is a sixth of the width, and the rect is inset by half a stroke so
                // the thick line stays inside the view. For example, a view 360 px wide gives a 60
                // px stroke and a rect from 30 to 330.
                float stroke = Width / 6f;
                Paint paint = new Paint(PaintFlags.AntiAlias);
                paint.SetStyle(Paint.Style.Stroke);
                paint.StrokeWidth = stroke;
                RectF rect = new RectF(stroke / 2, stroke / 2, Width - stroke / 2, Height - stroke / 2);

                float start = -90;
                for (int i = 0; i < Values.Length; i++)
                {
                    // 3.6 degrees per percent, so 100% closes the circle. Values 25, 50, 25 draw
                    // -90 to 0, 0 to 180 and 180 to 270. Shares that sum to less than 100 leave a
                    // gap.
                    float sweep = Values[i] * 3.6f;
                    paint.Color = Colors[i];
                    canvas.DrawArc(rect, start, sweep, false, paint);
                    start += sweep;
                }
            }
        }
    }
}
