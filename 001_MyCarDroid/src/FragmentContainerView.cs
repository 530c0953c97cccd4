/*
 * Two custom Android views. FragmentContainerView is a LinearLayout that exposes its horizontal
 * position as a fraction of its own width, through a getter and setter that Java code can call
 * under the names getXFraction and setXFraction. LockableScrollView is a ScrollView that can be
 * locked through IsScrollable: when locked, it refuses the first Down event of a gesture, so it
 * does not scroll. It also records its last non-zero height.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Java.Interop;

namespace MyCar.Droid
{
    public class FragmentContainerView : LinearLayout
	{ 
		public FragmentContainerView(Context ctx) : base(ctx)
		{
			Init();
		}
		public FragmentContainerView(Context ctx, IAttributeSet attrs) : base(ctx, attrs)
		{
			Init();
		}
		public FragmentContainerView(Context ctx, IAttributeSet attrs, int defStyle) : base(ctx, attrs, defStyle)
		{
			Init();
		}

		private void Init()
		{
		}

		[Export("getXFraction")]
		public float getXfraction()
		{
			// X is divided by the current width, so X 150 on a 300-wide view gives 0.5. A zero
			// width returns 0 instead of dividing by zero, which in float would give NaN or
			// infinity.
			return Width == 0 ? 0 : GetX() / Width;
		}
		[Export("setXFraction")]
		public void setXfraction(float xFraction)
		{
			// Inverse of getXfraction: 0.5 on a 300-wide view moves X to 150. Before layout the
			// width is 0, so any fraction parks the view at 0.
			SetX(Width > 0 ? (xFraction * Width) : 0);
		}
	}

    class LockableScrollView : ScrollView
    {
        public bool IsScrollable { get => this.isScrollable; set => this.isScrollable = value; }

        /// <summary>
        /// Last positive height reported by OnSizeChanged; it is never reset to 0.
        /// </summary>
        public int ViewHeight;
        private bool isScrollable = true;

        public LockableScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            this.Init();
        }

        public LockableScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Init();
        }

        public LockableScrollView(Context context) : base(context)
        {
            this.Init();
        }

        private void Init()
        {
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            // A zero height is ignored, so a view collapsed to nothing keeps its previous height
            // here.
            if (h > 0)
                this.ViewHeight = h;
        }

        public override bool OnInterceptTouchEvent(Android.Views.MotionEvent ev)
        {
            switch (ev.Action)
            {
                case Android.Views.MotionEventActions.Down:
                    // When locked, returning false on Down means the gesture is not intercepted,
                    // so child views still receive it.
                    if (this.IsScrollable)
                        return base.OnInterceptTouchEvent(ev);
                    else
                        return this.IsScrollable;

                default:
                    return base.OnInterceptTouchEvent(ev);
            }
        }
        public override bool OnTouchEvent(Android.Views.MotionEvent e)
        {
            switch (e.Action)
            {
                // Returning false on Down tells Android this view does not take the gesture, so
                // the rest of it is not delivered here and nothing scrolls.
                case Android.Views.MotionEventActions.Down:
                    // the first touch event that forwarded to the LockableScrollView
                    if (this.IsScrollable)
                        // if scrolling is enabled, scroll your LockableScrollView as normal
                        return base.OnTouchEvent(e);
                    else
                        // if scrolling is locked, don't scroll the LockableScrollView
                        return this.IsScrollable;
                default:
                    // continue dealing all other events as normal
                    return base.OnTouchEvent(e);
            }
        }
    }
}
