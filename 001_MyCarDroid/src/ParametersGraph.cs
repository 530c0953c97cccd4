/*
 * Draws a parameter graph with a display-specific line width, drawing each series over the base
 * graph and logging how long each redraw takes.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using GraphView2 = MyCar.Droid.GraphView2;
using System.Diagnostics;

namespace MyCar.Droid
{
    public class ParametersGraph : GraphView2
    {
        public ParametersGraph(Context ctx) : base(ctx)
        {
            StrokeWidth = DisplayDimens.ParameterGraphLine;
        }

        public ParametersGraph(Context ctx, IAttributeSet attrs) : base(ctx, attrs)
        {
            StrokeWidth = DisplayDimens.ParameterGraphLine;
        }

        public ParametersGraph(Context ctx, IAttributeSet attrs, int defValue) : base(ctx, attrs, defValue)
        {
            StrokeWidth = DisplayDimens.ParameterGraphLine;
        }

        /// <summary>
        /// Draws the base graph first so series lines land on top of it; with no series it returns
        /// before timing is logged.
        /// </summary>
        public override void DrawSeries(Canvas gctx, bool forSnapshot = false)
        {
			Stopwatch sw = new Stopwatch();
			sw.Start();

			Paint bmPaint = new Paint();
			bmPaint.StrokeWidth = 1;
			bmPaint.SetStyle(Paint.Style.Stroke);

			base.DrawSeries(gctx);

			if (Series == null)
				return;

			for (var sIdx = 0; sIdx < Series.Length; sIdx++)
			{
                DrawSeries(gctx, Series[sIdx]);
            }

			sw.Stop();
			Console.WriteLine("Parameters graph DrawSeries " + sw.Elapsed.ToString());
		}

		public override void MeasureViewPort()
		{
			base.MeasureViewPort();
		}
	}
}
