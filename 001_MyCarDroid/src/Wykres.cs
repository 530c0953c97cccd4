/*
 * Custom view that draws a fixed grid with numeric row labels on its canvas; it plots no data,
 * only lines and labels.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using TTools.Log;

namespace MyCar.Droid
{
    public class Wykres : View
    {
        private static float VerLabelsMargin = 100;
        private static float Margin = 5;

        public Wykres(Context ctx) : base(ctx)
        {
        }

        public Wykres(Context ctx, IAttributeSet attrs) : base(ctx, attrs)
        {
        }

        public Wykres(Context ctx, IAttributeSet attrs, int defStyle) : base(ctx, attrs, defStyle)
        {
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);

            Paint paint = new Paint();
            paint.StrokeWidth = 1;
            paint.Color = Color.LightGray;
            paint.SetStyle(Paint.Style.Stroke);

            Paint textPaint = new Paint();
            textPaint.Color = Color.Blue;
            textPaint.TextAlign = Paint.Align.Right;
            textPaint.TextSize = 40;
            textPaint.SetStyle(Paint.Style.FillAndStroke);

            Rect txtRect = new Rect();
            // Only the first character is measured; half of its height shifts each label down so
            // it centres on its grid line.
            textPaint.GetTextBounds("9999", 0, 1, txtRect);

            int horLines = 6;
            // canvas.Height / 5 is integer division, so a height of 1003 gives 200; the loop then
            // draws seven rows labelled 0 to 6 at multiples of that value.
            float scaleVert = canvas.Height / (horLines - 1);
            float scaleHor = (canvas.Width - VerLabelsMargin) / (horLines - 1);


            for (int i = 0; i < horLines + 1; i++)
            {
                // Labels are right-aligned and end Margin pixels left of the grid, which starts at
                // VerLabelsMargin.
                canvas.DrawText(i.ToString(), VerLabelsMargin - Margin, scaleVert * i + txtRect.Height() / 2, textPaint);
                canvas.DrawLine(VerLabelsMargin, scaleVert * i, canvas.Width, scaleVert * i, paint);
                // The vertical lines use the same counter and are spaced across the width to the
                // right of the label margin.
                canvas.DrawLine(VerLabelsMargin + (scaleHor * i), 0, VerLabelsMargin + (scaleHor * i), canvas.Height, paint);
            }
        }
    }
}
