// Stands in for Android.Views: the view tree, its events, layout params and the layout inflater.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Phone;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	/// <summary>
	/// Builds the view tree. Views keep their parent, size and listeners, and groups keep an
	/// ordered child list and convert layout params to their own kind. LayoutInflater reads layout
	/// XML through the resource lookups and creates each element's type through its (Context,
	/// IAttributeSet) constructor. It then attaches children depth first.
	/// </summary>
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	[Flags] public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterHorizontal = 1, CenterVertical = 16, Center = 17 }
	public enum Keycode { Back = 4, Menu = 82 }
	public enum KeyEventActions { Down = 0, Up = 1 }
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }
	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }
	public enum LayerType { None = 0, Software = 1, Hardware = 2 }
	public enum ScrollbarStyles { InsideOverlay = 0 }
	public enum SoftInput { AdjustPan = 32 }
	public enum SoundEffects { Click = 0 }

	public interface IViewParent { }

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}
	public class MotionEvent : Java.Lang.Object
	{
		internal float x, y;
		public MotionEventActions Action { get; internal set; }
		/// <summary>
		/// Always 1, so multi-touch is never reported.
		/// </summary>
		public int PointerCount => 1;
		public float GetX() => x;
		public float GetY() => y;
	}
	public class ViewConfiguration : Java.Lang.Object
	{
		public static int LongPressTimeout => 400;
	}

	public class View : Java.Lang.Object
	{
		public interface IOnClickListener { void OnClick(View v); }
		public interface IOnLongClickListener { bool OnLongClick(View v); }
		public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }
		public interface IOnKeyListener { bool OnKey(View v, Keycode keyCode, KeyEvent e); }
		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}
		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}
		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
			public bool Handled { get; set; }
			public Keycode KeyCode { get; }
			public KeyEvent Event { get; }
		}
		public static class MeasureSpec
		{
			public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
		}

		// the event forms of the listeners: adding a handler makes the event the view's listener, as Xamarin does
		sealed class Handlers : Java.Lang.Object, IOnClickListener, IOnLongClickListener, IOnTouchListener
		{
			internal EventHandler click; internal EventHandler<LongClickEventArgs> longClick; internal EventHandler<TouchEventArgs> touch;
			public void OnClick(View v) => click?.Invoke(v, EventArgs.Empty);
			public bool OnLongClick(View v) { var a = new LongClickEventArgs(true); longClick?.Invoke(v, a); return a.Handled; }
			public bool OnTouch(View v, MotionEvent e) { var a = new TouchEventArgs(true, e); touch?.Invoke(v, a); return a.Handled; }
		}
		Handlers clickH, longH, touchH;
		internal IOnClickListener clickListener;
		internal IOnLongClickListener longClickListener;
		internal IOnTouchListener touchListener;
		internal IOnKeyListener keyListener;
		internal ViewGroup parent;
		internal int width, height;
		internal bool sized, placed, relayout;
		ViewStates visibility;

		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr)
		{
			Context = context;
			if (attrs is Attrs a)
			{
				Id = Droid.Res.RefId(a.Get("id"));
				if (Id == 0) Id = -1;
				visibility = a.Get("visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
				Enabled = a.Get("enabled") != "false";
				var bg = a.Get("background");
				if (bg != null) Background = bg.StartsWith("#") ? new ColorDrawable(new Color(Droid.Res.ColorValue(bg))) : Droid.Drawable(Droid.Res.RefId(bg));
			}
		}
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; private set; }
		public Android.Content.Res.Resources Resources => Droid.Res;
		public int Id { get; set; } = -1;
		public Java.Lang.Object Tag { get; set; }
		public virtual ViewStates Visibility { get => visibility; set => visibility = value; }
		public virtual bool Enabled { get; set; } = true;
		public bool Focusable { get; set; }
		public float Alpha { get; set; } = 1;
		public bool Selected { get; set; }
		public IViewParent Parent => parent;
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public Drawable Background { get; set; }
		public bool IsInEditMode => false;
		public ScrollbarStyles ScrollBarStyle { get; set; }
		public int ScrollX { get; set; }
		public bool DrawingCacheEnabled { get; set; }
		public Bitmap DrawingCache => GetDrawingCache(false);
		/// <summary>
		/// Always null, even when the view is attached, where Android gives the window's token.
		/// </summary>
		public Android.OS.IBinder WindowToken => null;
		public int Width => width;
		public int Height => height;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }

		public event EventHandler Click
		{
			add { if (clickListener != clickH || clickH == null) clickListener = clickH = new Handlers(); clickH.click += value; }
			remove { if (clickH != null) clickH.click -= value; }
		}
		public event EventHandler<LongClickEventArgs> LongClick
		{
			add { if (longClickListener != longH || longH == null) longClickListener = longH = new Handlers(); longH.longClick += value; }
			remove { if (longH != null) longH.longClick -= value; }
		}
		public event EventHandler<TouchEventArgs> Touch
		{
			add { if (touchListener != touchH || touchH == null) touchListener = touchH = new Handlers(); touchH.touch += value; }
			remove { if (touchH != null) touchH.touch -= value; }
		}
		public void SetOnClickListener(IOnClickListener l) => clickListener = l;
		public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;
		public void SetOnLongClickListener(IOnLongClickListener l) => longClickListener = l;
		public void SetOnKeyListener(IOnKeyListener l) => keyListener = l;

		internal virtual bool Clickable => clickListener != null;
		public virtual bool PerformClick()
		{
			if (clickListener == null) return false;
			clickListener.OnClick(this);
			return true;
		}
		public virtual bool PerformLongClick() => longClickListener != null && longClickListener.OnLongClick(this);

		public View FindViewById(int id) => Find(id);
		public T FindViewById<T>(int id) where T : View => (T)Find(id);
		internal virtual View Find(int id) => Id == id ? this : null;
		public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

		/// <summary>
		/// Schedules no redraw in this stub.
		/// </summary>
		public virtual void Invalidate() { }
		public void RequestLayout() => relayout = true;
		/// <summary>
		/// Returns true even for a view that is not focusable. Android returns false there and
		/// leaves focus where it was.
		/// </summary>
		public bool RequestFocus() => true;
		public void ClearFocus() { }
		public virtual void Draw(Canvas canvas) => OnDraw(canvas);
		protected virtual void OnDraw(Canvas canvas) { }
		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }
		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		/// <summary>
		/// Always passes changed as true, where Android passes true only when the bounds differ
		/// from the last layout.
		/// </summary>
		public void Layout(int l, int t, int r, int b) { placed = true; Size(r - l, b - t); OnLayout(true, l, t, r, b); }
		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
		internal void Size(int w, int h)
		{
			if (sized && w == width && h == height) return;
			int ow = width, oh = height;
			width = w; height = h; sized = true;
			OnSizeChanged(w, h, ow, oh);
		}
		public virtual bool OnTouchEvent(MotionEvent e) => false;
		public float GetX() => X;
		public void SetX(float x) => X = x;
		internal float X, TranslationY;
		/// <summary>
		/// Padding is ignored in this stub.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom) { }
		public void SetWillNotDraw(bool willNotDraw) { }
		public void SetLayerType(LayerType layerType, Paint paint) { }
		public void PlaySoundEffect(SoundEffects soundConstant) { }
		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		public void SetBackgroundDrawable(Drawable d) => Background = d;
		public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Droid.Drawable(resid);
		public void BuildDrawingCache() { }
		public void BuildDrawingCache(bool autoScale) { }
		public void DestroyDrawingCache() { }
		/// <summary>
		/// Draws nothing of the view: each call makes a new bitmap of the view's size, at least 1
		/// by 1. Android instead returns the cached rendering.
		/// </summary>
		public Bitmap GetDrawingCache(bool autoScale) => Bitmap.CreateBitmap(System.Math.Max(width, 1), System.Math.Max(height, 1), Bitmap.Config.Argb8888);
		public void StartAnimation(Animations.Animation animation) => animation.Run(this);
		public void ClearAnimation() { }

		internal bool Shown()
		{
			for (View v = this; v != null; v = v.parent)
				if (v.Visibility != ViewStates.Visible) return false;
			return true;
		}
	}

	public class ViewGroup : View, IViewParent
	{
		internal readonly List<View> children = new List<View>();
		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}
		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
		}

		public int ChildCount => children.Count;
		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
		public int IndexOfChild(View child) => children.IndexOf(child);
		public virtual void AddView(View child) => AddView(child, -1);
		public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent));
		public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
		public virtual void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));
		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			if (child.parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.LayoutParameters = Convert(@params);
			child.parent = this;
			if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
			relayout = true;
		}
		public virtual void RemoveView(View view) { if (children.Remove(view)) { view.parent = null; relayout = true; } }
		public virtual void RemoveViewAt(int index) => RemoveView(children[index]);
		public virtual void RemoveAllViews() { foreach (var c in children) c.parent = null; children.Clear(); relayout = true; }
		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
		/// <summary>
		/// The request is ignored in this stub.
		/// </summary>
		public void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }

		// the layout params of this kind of group, from the layout_* attributes or from another kind
		internal virtual LayoutParams Convert(LayoutParams p) => p is MarginLayoutParams ? p : Margins(new MarginLayoutParams(p.Width, p.Height), p);
		internal static LayoutParams Margins(MarginLayoutParams to, LayoutParams from)
		{
			if (from is MarginLayoutParams m) { to.LeftMargin = m.LeftMargin; to.TopMargin = m.TopMargin; to.RightMargin = m.RightMargin; to.BottomMargin = m.BottomMargin; }
			return to;
		}
		internal virtual LayoutParams Generate(Attrs a) => FromAttrs(new MarginLayoutParams(0, 0), a);
		internal static LayoutParams FromAttrs(MarginLayoutParams p, Attrs a)
		{
			int Size(string v) => v == null || v == "wrap_content" ? LayoutParams.WrapContent : v == "match_parent" || v == "fill_parent" ? LayoutParams.MatchParent : (int)Droid.Res.DimenValue(v);
			int M(string n) => a.Get(n) is string v ? (int)Droid.Res.DimenValue(v) : a.Get("layout_margin") is string all ? (int)Droid.Res.DimenValue(all) : 0;
			p.Width = Size(a.Get("layout_width"));
			p.Height = Size(a.Get("layout_height"));
			p.LeftMargin = M("layout_marginLeft"); p.TopMargin = M("layout_marginTop"); p.RightMargin = M("layout_marginRight"); p.BottomMargin = M("layout_marginBottom");
			return p;
		}
		internal override View Find(int id)
		{
			if (Id == id) return this;
			foreach (var c in children.ToArray())
				if (c.Find(id) is View v) return v;
			return null;
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;
		LayoutInflater(Context context) { this.context = context; }
		public static LayoutInflater From(Context context) => new LayoutInflater(context);
		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var x = Droid.Res.Xml(resource);
			// A merge root is added into root even when attachToRoot is false, and a null root
			// fails when its first child is added. Android throws InflateException in both cases.
			if (x.Name.LocalName == "merge")
			{
				Children(x, root);
				return root;
			}
			var v = Create(x, root);
			if (root != null && attachToRoot) { root.AddView(v); return root; }
			return v;
		}
		View Create(XElement x, ViewGroup parent)
		{
			var a = new Attrs(x);
			View v;
			if (x.Name.LocalName == "include")
			{
				var inc = Droid.Res.Xml(Droid.Res.RefId(a.Get("layout")));
				v = Create(inc, parent);
				if (a.Get("id") != null) v.Id = Droid.Res.RefId(a.Get("id"));
				if (a.Get("layout_width") != null && parent != null) v.LayoutParameters = parent.Generate(a);
				return v;
			}
			var name = x.Name.LocalName == "view" ? a.Get("class") : x.Name.LocalName;
			var type = Droid.ViewType(name) ?? throw new Android.Views.InflateException("Binary XML file: Error inflating class " + name);
			try { v = (View)Activator.CreateInstance(type, context, a); }
			catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
			if (parent != null) v.LayoutParameters = parent.Generate(a);
			if (v is ViewGroup g) Children(x, g);
			return v;
		}
		void Children(XElement x, ViewGroup g)
		{
			foreach (var c in x.Elements())
			{
				var v = Create(c, g);
				g.AddView(v, -1, v.LayoutParameters);
			}
		}
	}
	public class InflateException : Android.Util.AndroidRuntimeException
	{
		public InflateException(string message) : base(message) { }
	}

	public class Display : Java.Lang.Object
	{
		public void GetMetrics(DisplayMetrics outMetrics)
		{
			var m = Droid.Res.DisplayMetrics;
			outMetrics.Density = m.Density; outMetrics.WidthPixels = m.WidthPixels; outMetrics.HeightPixels = m.HeightPixels; outMetrics.ScaledDensity = m.ScaledDensity;
		}
	}
	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}
	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(-1, -1) { }
	}

	public class GestureDetector : Java.Lang.Object
	{
		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}
		readonly IOnGestureListener listener;
		public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener; }
		/// <summary>
		/// Only OnDown and OnSingleTapUp are ever called, and Up counts as a tap however far or
		/// long the finger moved. Scroll, fling, show-press and long-press never fire.
		/// </summary>
		public bool OnTouchEvent(MotionEvent ev) => ev.Action == MotionEventActions.Down ? listener.OnDown(ev) : ev.Action == MotionEventActions.Up && listener.OnSingleTapUp(ev);
	}
	public class ScaleGestureDetector : Java.Lang.Object
	{
		public interface IOnScaleGestureListener
		{
			bool OnScale(ScaleGestureDetector detector);
			bool OnScaleBegin(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}
		/// <summary>
		/// The listener is dropped, so no scale callbacks ever fire. The spans stay 0, the factor
		/// stays 1, and every touch returns false.
		/// </summary>
		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { }
		public float CurrentSpan => 0;
		public float PreviousSpan => 0;
		public float ScaleFactor => 1;
		public bool OnTouchEvent(MotionEvent ev) => false;
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction { Done = 6 }
	public enum HideSoftInputFlags { None = 0 }
	public class InputMethodManager : Java.Lang.Object
	{
		/// <summary>
		/// Hides nothing and always returns true.
		/// </summary>
		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
	}
}

namespace Java.Lang
{
	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException(string message) : base(message) { }
	}
}
