/*
 * A horizontal layout painted as a translucent black speech bubble with an arrow notch, holding a
 * white text label and a green rounded button. init builds both children and sizes everything from
 * the screen width, and OnDraw then paints the bubble behind them. The notch sits on the top or
 * the bottom edge depending on ArrowTop, which only the code-level constructor sets. Margins on
 * that side keep the children clear of the notch, and button clicks are exposed through
 * BtnOkClick.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Util;
using Android.Widget;

namespace MyCar.Droid
{
	public class EcoToolTip:LinearLayout
	{
		Button BtnOk;
		/// <summary>
		/// Subscriptions go straight to the button's Click, so they work only after init has
		/// created BtnOk.
		/// </summary>
		public event System.EventHandler BtnOkClick{add{BtnOk.Click += value; }remove{BtnOk.Click -= value;}}
		TextView LblText;

		float ArrowHeigh = 10;
		bool ArrowTop = true;
		float CornerRadius = 50;

		string Text = "";


		public EcoToolTip(Android.Content.Context context,IAttributeSet attrs,int defStyleAttr):base(context, attrs,defStyleAttr)
		{
			init();
		}

		public EcoToolTip(Android.Content.Context context,IAttributeSet attrs) : base(context, attrs)
		{
			init();
		}
		public EcoToolTip(Android.Content.Context context,bool top = true,string text="") : base(context)
		{
			ArrowTop = top;
			Text = text;
			init();
		}


		private void init()
		{
			// Both values scale with screen width: on a 1050-pixel-wide screen the arrow is 30 px
			// and the corner radius 15 px.
			ArrowHeigh = DisplayDimens.ScreenWidth / 35f;
			CornerRadius = DisplayDimens.ScreenWidth / 70f;
			SetBackgroundColor(Color.Transparent);
			Orientation = Orientation.Horizontal;
			// Padding equal to the arrow height on every side keeps the children inside the
			// rounded body.
			int pad =(int)ArrowHeigh;
			SetPadding(pad, pad, pad, pad);

			LblText = new TextView(Context);
			LblText.Text = Text;
			LblText.SetTextColor(Color.White);
			LblText.Gravity = GravityFlags.CenterHorizontal|GravityFlags.CenterVertical;
			LblText.TextSize= 15;
			// Width 0 with weights 4 and 1 gives the label four fifths of the row and the button
			// one fifth.
			var parms0 = new LinearLayout.LayoutParams(0,-1){Weight=4};
			if(ArrowTop)parms0.TopMargin += (int)ArrowHeigh;
			else parms0.BottomMargin += (int)ArrowHeigh;
			LblText.LayoutParameters = parms0;



			BtnOk = new Button(Context);
			var shape = new GradientDrawable();
			shape.SetShape(ShapeType.Rectangle);
			// Eight values give the x and y radius for each of the four corners.
			shape.SetCornerRadii(new float[] {  
				CornerRadius, CornerRadius, CornerRadius, 
				CornerRadius, CornerRadius, CornerRadius, 
				CornerRadius, CornerRadius});
			shape.SetColor(Color.Rgb(79, 199, 0));


			BtnOk.SetBackgroundDrawable(shape);
			BtnOk.Text = "więcej";
			BtnOk.TextSize = 15;
			BtnOk.SetTypeface(null, TypefaceStyle.Bold);
			BtnOk.SetTextColor(Color.White);
			var parms1 = new LinearLayout.LayoutParams(0,-1){Weight=1};
			if(ArrowTop)parms1.TopMargin += (int)ArrowHeigh;
			else parms1.BottomMargin += (int)ArrowHeigh;
			BtnOk.LayoutParameters =parms1;

			AddView(LblText);
			AddView(BtnOk);
		}


		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);

			Paint paint = new Paint();
			paint.AntiAlias = true;
			paint.StrokeWidth = 1;
			paint.Color = Color.Black;
			paint.Alpha = 180;
			paint.SetStyle(Paint.Style.Fill);

			Path path = new Path();
			if (ArrowTop)
			{
				
				// Top variant: the body starts one arrow height down and the notch peaks at 4 ×
				// ArrowHeigh, for example at 120 px between 90 and 150 with a 30 px arrow.
				path.MoveTo(0, ArrowHeigh*2);
				path.QuadTo(0, ArrowHeigh, ArrowHeigh, ArrowHeigh);
				path.LineTo(ArrowHeigh * 3, ArrowHeigh);
				path.LineTo(ArrowHeigh*4, 0);
				path.LineTo(ArrowHeigh * 5, ArrowHeigh);
				path.LineTo(Width - ArrowHeigh, ArrowHeigh);
				path.QuadTo(Width, ArrowHeigh, Width, ArrowHeigh*2);
				path.LineTo(Width, Height-ArrowHeigh);
				path.QuadTo(Width, Height, Width-ArrowHeigh, Height);
				path.LineTo(ArrowHeigh, Height);
				path.QuadTo(0, Height, 0, Height-ArrowHeigh);
			}
			else {
				// Bottom variant mirrors the top one, with the body ending one arrow height above
				// Height and the notch pointing down to Height.
				path.MoveTo(0, ArrowHeigh);
				path.QuadTo(0, 0, ArrowHeigh, 0);
				path.LineTo(Width - ArrowHeigh, 0);
				path.QuadTo(Width, 0, Width, ArrowHeigh);
				path.LineTo(Width, Height - ArrowHeigh * 2);
				path.QuadTo(Width, Height- ArrowHeigh, Width - ArrowHeigh, Height-ArrowHeigh);
				path.LineTo(ArrowHeigh * 5, Height- ArrowHeigh);
				path.LineTo(ArrowHeigh * 4, Height);
				path.LineTo(ArrowHeigh * 3, Height-ArrowHeigh);
				path.LineTo(ArrowHeigh, Height-ArrowHeigh);
				path.QuadTo(0, Height - ArrowHeigh, 0, Height - ArrowHeigh*2);
			}

			path.Close();
			canvas.DrawPath(path, paint);
		}
	}
}
