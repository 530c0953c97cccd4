/*
 * A horizontally scrolling graph whose single inner plot holds 100 random points, sizes its width
 * to their span, draws them as a filled path, and stretches horizontally under a pinch. Every
 * constructor builds the plot and adds it to the scroll view; touches on the plot go to a scale
 * detector whose callback applies a zero-length scale animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Graphics;
using Android.Content;
using Android.Util;

namespace MyCar.Droid
{
	public class NewGraphView : Android.Widget.HorizontalScrollView
	{
		Plot PlotView;

		public NewGraphView(Android.Content.Context context) : base(context)
		{

			InitializeComp();
		}

		public NewGraphView(Android.Content.Context context, IAttributeSet attrs) : base(context,attrs)
		{
			InitializeComp();
		}

		public NewGraphView(Android.Content.Context context, IAttributeSet attrs, int defStyle) : base(context, attrs,defStyle)
		{
			InitializeComp();
		}

		private void InitializeComp()
		{
			
			PlotView = new Plot(this.Context);
			Android.Widget.FrameLayout.LayoutParams lParams = new Android.Widget.FrameLayout.LayoutParams(Android.Widget.FrameLayout.LayoutParams.MatchParent, Android.Widget.FrameLayout.LayoutParams.MatchParent);
			PlotView.LayoutParameters = lParams;
			this.AddView(PlotView);
		}

		class Plot : View,Android.Views.ScaleGestureDetector.IOnScaleGestureListener
		{
			public class ViewPort
			{
				public int Start = 0;
				public int Stop = 20;

				public float Multpiler;
			}
			
			ScaleGestureDetector ScaleDetector;
			public ViewPort VPort = new ViewPort();
			private List<GraphPoint> Points= new List<GraphPoint> ();
			float mScale = 1f; 
			public Plot(Context context) : base(context)
			{
				Random r = new Random();
				for (int j = 0; j < 100; j++) {
					this.Points.Add (new GraphPoint() { Y=r.Next(100),X=j} );
					}
				ScaleDetector = new ScaleGestureDetector(Context, this);
			}
			protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
			{
				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
				var min = 540;
				// Integer division: 540 / (20 - 0) = 27 pixels per X unit, so 100 points spanning
				// X 0..99 measure 99 * 27 = 2673 wide.
				VPort.Multpiler = min / (VPort.Stop-VPort.Start);
				int w = 0;
				if (Points.Count > 1) {
					w = (int)((Points.Last().X-Points.First().X) * VPort.Multpiler);
				}
				// A width of at least 540 pixels is kept even with fewer than two points.
				w = w > min ? w : min;
				this.SetMeasuredDimension(w,this.MeasuredHeight);
			}
			protected override void OnDraw(Canvas canvas)
			{

				base.OnDraw(canvas);

				canvas.DrawColor (Color.Blue, PorterDuff.Mode.Clear);
				// This recomputes the multiplier so the span fills the canvas width, again by
				// integer division, for example 2673 / 99 = 27.
				VPort.Multpiler = (canvas.Width) / (Points.Last().X- Points.First().X);
				Path path = new Path();
				// The path starts at the top-left corner and ends back at y = 0, so the default
				// fill closes the shape along the top edge.
				path.MoveTo(0, 0);
				foreach (var p in Points) {
					path.LineTo (p.X * VPort.Multpiler, p.Y);
				}
				path.LineTo (Points.Last().X * VPort.Multpiler, 0);
				canvas.DrawPath (path, new Paint () { StrokeWidth = 10f, Color = Color.Green });


			}

			public bool OnScale(ScaleGestureDetector detector)
			{
				// Spreading the fingers gives a factor above 1, lowering mScale; a factor of 1.1
				// takes mScale from 1 to 0.9, and the animation widens to about 1.11.
				var di = 1f-detector.ScaleFactor;

				var previous = this.mScale;
				this.mScale += di;
				// The clamp keeps the horizontal scale between 0.1 and 2.
				if (this.mScale<0.5f)
				{
					this.mScale = 0.5f;
				}
				if (this.mScale > 10f)
				{
					this.mScale = 10f;
				}
				var animation = new Android.Views.Animations.ScaleAnimation(1f/previous,1f/this.mScale,1f,1f,0,0);
				// A zero duration with fill-after keeps the new scale applied straight away,
				// pivoting on the left edge.
				animation.Duration = 0;
				animation.FillAfter = true;
				animation.FillEnabled = true;
				animation.AnimationEnd += (s, e) =>
				{
				};
				this.StartAnimation(animation);

				return true;
			}

			public bool OnScaleBegin(ScaleGestureDetector detector)
			{
				return true;
			}

			public void OnScaleEnd(ScaleGestureDetector detector)
			{

			}

			public override bool OnTouchEvent(MotionEvent e)
			{
				base.OnTouchEvent (e);
				// The detector's result decides whether the touch is consumed.
				return ScaleDetector.OnTouchEvent (e);
			}

			class GraphPoint
			{
				public int X;
				public int Y;
			}
		}
	}
}
