// Stands in for Android.Widget: text, buttons, images, layouts, lists with their adapters, pickers, popups and toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Phone;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }
	public enum ToastLength { Short = 0, Long = 1 }
	public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }
	public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }
	public enum LayoutRules { AlignParentBottom = 12, AlignParentLeft = 9, AlignParentRight = 11, AlignParentTop = 10, RightOf = 1 }

	public class TextView : View
	{
		public enum BufferType { Normal = 0, Spannable = 1 }
		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
			public bool Handled { get; set; }
			public Android.Views.InputMethods.ImeAction ActionId { get; }
			public KeyEvent Event { get; }
		}
		ICharSequence text = new Java.Lang.String("");
		IInputFilter[] filters = new IInputFilter[0];
		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			if (attrs is Attrs a)
			{
				text = new Java.Lang.String(Droid.Res.Text(a.Get("text")) ?? "");
				Hint = Droid.Res.Text(a.Get("hint"));
			}
		}
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;
		/// <summary>
		/// Setting Text or TextFormatted here skips the filters passed to SetFilters, which only
		/// Type applies; Android's setText runs its input filters on the new text too.
		/// </summary>
		public string Text { get => text.ToString(); set => TextFormatted = new Java.Lang.String(value ?? ""); }
		public ICharSequence TextFormatted
		{
			get => text;
			set
			{
				int before = text.ToString().Length;
				text = value ?? new Java.Lang.String("");
				TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before, text.ToString().Length));
			}
		}
		public void SetText(ICharSequence text, BufferType type) => TextFormatted = text;
		public void SetText(int resid) => Text = Resources.GetString(resid);
		public string Hint { get; set; }
		public void SetHint(int resid) => Hint = Resources.GetString(resid);
		public int CurrentTextColor { get; private set; } = Color.Black;
		public void SetTextColor(Color color) => CurrentTextColor = color;
		public float TextSize { get; set; } = 28;
		public GravityFlags Gravity { get; set; }
		public InputTypes InputType { get; set; }
		public TextUtils.TruncateAt Ellipsize { get; set; }
		public int CompoundDrawablePadding { get; set; }
		public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
		public PaintFlags PaintFlags { get; set; }
		/// <summary>
		/// SetTypeface and the SetSingleLine, SetLines and SetMaxLines calls below have empty
		/// bodies, so they change nothing here, while Android applies them to the view.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style) { }
		public void SetSingleLine() { }
		public void SetSingleLine(bool singleLine) { }
		public void SetLines(int lines) { }
		public void SetMaxLines(int maxLines) { }
		public void SetFilters(IInputFilter[] filters) => this.filters = filters;
		readonly Drawable[] compound = new Drawable[4];
		public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
		{
			var r = new[] { left, top, right, bottom };
			for (int i = 0; i < 4; i++) compound[i] = r[i] == 0 ? null : Droid.Drawable(r[i]);
		}
		public Drawable[] GetCompoundDrawables() => (Drawable[])compound.Clone();
		// typing goes through the input filters, as the keyboard does
		internal void Type(string s)
		{
			foreach (var f in filters)
				if (f is InputFilterAllCaps) s = s.ToUpperInvariant();
				else if (f is InputFilterLengthFilter l && s.Length > l.max) s = s.Substring(0, l.max);
			Text = s;
		}
		internal void Done() => EditorAction?.Invoke(this, new EditorActionEventArgs(true, Android.Views.InputMethods.ImeAction.Done, null));
	}
	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
	public class CheckedTextView : TextView
	{
		public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { Checked = (attrs as Attrs)?.Get("checked") == "true"; }
		public bool Checked { get; set; }
	}
	public abstract class CompoundButton : Button
	{
		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
		bool isChecked;
		protected CompoundButton(Context context) : base(context) { }
		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { isChecked = (attrs as Attrs)?.Get("checked") == "true"; }
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public virtual bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value) return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
				if (value && parent is RadioGroup g && this is RadioButton r) g.Checked(r);
			}
		}
		internal override bool Clickable => true;
		public override bool PerformClick()
		{
			if (this is RadioButton) Checked = true; else Checked = !Checked;
			base.PerformClick();
			return true;
		}
	}
	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ImageView : View
	{
		public sealed class ScaleType : Java.Lang.Object
		{
			public static readonly ScaleType FitCenter = new ScaleType();
		}
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var src = (attrs as Attrs)?.Get("src");
			if (src != null) Drawable = Droid.Drawable(Droid.Res.RefId(src));
		}
		public Drawable Drawable { get; private set; }
		public void SetImageResource(int resId) => Drawable = resId == 0 ? null : Droid.Drawable(resId);
		public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);
		public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
		public void SetImageLevel(int level) => Drawable?.SetLevel(level);
		/// <summary>
		/// Both SetColorFilter overloads, ClearColorFilter and SetScaleType have empty bodies, so
		/// they have no effect here, unlike Android.
		/// </summary>
		public void SetColorFilter(Color color) { }
		public void SetColorFilter(ColorFilter cf) { }
		public void ClearColorFilter() { }
		public void SetScaleType(ScaleType scaleType) { }
	}
	public class ImageButton : ImageView
	{
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public int Max { get; set; } = 100;
		int progress;
		public int Progress { get => progress; set => progress = System.Math.Clamp(value, 0, Max); }
		public Drawable IndeterminateDrawable { get; set; } = new Drawable();
	}

	public class LinearLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; }
		}
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr)
		{
			if ((attrs as Attrs)?.Get("orientation") == "vertical") Orientation = Orientation.Vertical;
		}
		protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public Orientation Orientation { get; set; }
		public bool BaselineAligned { get; set; }
		public GravityFlags Gravity { get; set; }
		internal override ViewGroup.LayoutParams Convert(ViewGroup.LayoutParams p) => p is LayoutParams ? p : Margins(new LayoutParams(p.Width, p.Height), p);
		internal override ViewGroup.LayoutParams Generate(Attrs a)
		{
			var p = (LayoutParams)FromAttrs(new LayoutParams(0, 0), a);
			if (a.Get("layout_weight") is string w) p.Weight = float.Parse(w, System.Globalization.CultureInfo.InvariantCulture);
			return p;
		}
	}
	public class RadioGroup : LinearLayout
	{
		public interface IOnCheckedChangeListener { void OnCheckedChanged(RadioGroup group, int checkedId); }
		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(RadioGroup group, int checkedId) { Group = group; CheckedId = checkedId; }
			public RadioGroup Group { get; }
			public int CheckedId { get; }
		}
		sealed class Handler : Java.Lang.Object, IOnCheckedChangeListener
		{
			internal EventHandler<CheckedChangeEventArgs> h;
			public void OnCheckedChanged(RadioGroup g, int id) => h?.Invoke(g, new CheckedChangeEventArgs(g, id));
		}
		IOnCheckedChangeListener listener;
		Handler handler;
		bool busy;
		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public int CheckedRadioButtonId { get; private set; } = -1;
		public event EventHandler<CheckedChangeEventArgs> CheckedChange
		{
			add { if (listener != handler || handler == null) listener = handler = new Handler(); handler.h += value; }
			remove { if (handler != null) handler.h -= value; }
		}
		public void SetOnCheckedChangeListener(IOnCheckedChangeListener l) => listener = l;
		public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
		{
			base.AddView(child, index, @params);
			if (child is RadioButton r && r.Checked) Checked(r);
		}
		internal void Checked(RadioButton r)
		{
			if (busy) return;
			busy = true;
			foreach (var o in children.OfType<RadioButton>().Where(o => o != r)) o.Checked = false;
			busy = false;
			Set(r.Id);
		}
		void Set(int id)
		{
			if (CheckedRadioButtonId == id) return;
			CheckedRadioButtonId = id;
			listener?.OnCheckedChanged(this, id);
		}
		public void Check(int id)
		{
			if (id == -1) { ClearCheck(); return; }
			if (FindViewById(id) is RadioButton r) r.Checked = true; else Set(id);
		}
		public void ClearCheck()
		{
			busy = true;
			foreach (var o in children.OfType<RadioButton>()) o.Checked = false;
			busy = false;
			Set(-1);
		}
	}
	public class RelativeLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			internal readonly Dictionary<LayoutRules, int> rules = new Dictionary<LayoutRules, int>();
			public LayoutParams(int width, int height) : base(width, height) { }
			public void AddRule(LayoutRules verb) => rules[verb] = -1;
			public void AddRule(LayoutRules verb, int subject) => rules[verb] = subject;
		}
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		internal override ViewGroup.LayoutParams Convert(ViewGroup.LayoutParams p) => p is LayoutParams ? p : Margins(new LayoutParams(p.Width, p.Height), p);
		internal override ViewGroup.LayoutParams Generate(Attrs a) => FromAttrs(new LayoutParams(0, 0), a);
	}
	public class FrameLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		internal override ViewGroup.LayoutParams Convert(ViewGroup.LayoutParams p) => p is LayoutParams ? p : Margins(new LayoutParams(p.Width, p.Height), p);
		internal override ViewGroup.LayoutParams Generate(Attrs a) => FromAttrs(new LayoutParams(0, 0), a);
	}
	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}
	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context) : base(context) { }
		public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		/// <summary>
		/// Sets ScrollX at once with no animation and ignores y, while Android scrolls smoothly to
		/// the new position.
		/// </summary>
		public void SmoothScrollTo(int x, int y) => ScrollX = x;
	}
	public class TableLayout : LinearLayout
	{
		public new class LayoutParams : LinearLayout.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
		readonly HashSet<int> collapsed = new HashSet<int>();
		public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
		public bool IsColumnCollapsed(int columnIndex) => collapsed.Contains(columnIndex);
		/// <summary>
		/// Only records the column index, so IsColumnCollapsed reports it, but no cell is hidden as
		/// Android would hide it.
		/// </summary>
		public void SetColumnCollapsed(int columnIndex, bool isCollapsed) { if (isCollapsed) collapsed.Add(columnIndex); else collapsed.Remove(columnIndex); }
	}
	public class TableRow : LinearLayout
	{
		public new class LayoutParams : LinearLayout.LayoutParams
		{
			public LayoutParams() : base(-1, -2) { }
		}
		public TableRow(Context context) : base(context) { }
		public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class DatePicker : FrameLayout
	{
		public interface IOnDateChangedListener { void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth); }
		IOnDateChangedListener listener;
		DateTime date = DateTime.Today;
		public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			// as in spinner mode: a layout holding a layout of three number pickers (day, month, year)
			var spinners = new LinearLayout(context);
			for (int i = 0; i < 3; i++) spinners.AddView(new NumberPicker(context));
			var layout = new LinearLayout(context);
			layout.AddView(spinners);
			AddView(layout);
		}
		public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
		{
			date = Clamp(new DateTime(year, monthOfYear + 1, dayOfMonth));
			listener = onDateChangedListener;
		}
		public DateTime DateTime
		{
			get => date;
			set { date = Clamp(value.Date); listener?.OnDateChanged(this, date.Year, date.Month - 1, date.Day); }
		}
		// as on Android: milliseconds since 1970, 1900-01-01 and 2100-12-31 by default; the date is kept between the days
		// of those two moments, also when they are set
		long maxDate = 4133894400000, minDate = -2208988800000;
		public long MaxDate { get => maxDate; set { maxDate = value; date = Clamp(date); } }
		public long MinDate { get => minDate; set { minDate = value; date = Clamp(date); } }
		DateTime Clamp(DateTime d)
		{
			DateTime Day(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.Date;
			return d < Day(minDate) ? Day(minDate) : d > Day(maxDate) ? Day(maxDate) : d;
		}
	}
	public class NumberPicker : LinearLayout
	{
		public NumberPicker(Context context) : base(context) { }
	}
	public class TimePicker : FrameLayout
	{
		public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Integer CurrentHour { get; set; } = new Integer(DateTime.Now.Hour);
		public Integer CurrentMinute { get; set; } = new Integer(DateTime.Now.Minute);
		/// <summary>
		/// Ignores its argument, so the picker's mode never changes here.
		/// </summary>
		public void SetIs24HourView(Java.Lang.Boolean is24HourView) { }
	}

	public class PopupWindow : Java.Lang.Object
	{
		public PopupWindow(Context context) { }
		/// <summary>
		/// Width, height and the focusable flag are ignored, and SetBackgroundDrawable below does
		/// nothing; showing or dismissing a popup only adds it to or removes it from Droid.Popups,
		/// and IsShowing reads that list.
		/// </summary>
		public PopupWindow(View contentView, int width, int height) { ContentView = contentView; }
		public PopupWindow(View contentView, int width, int height, bool focusable) { ContentView = contentView; }
		public View ContentView { get; set; }
		public bool OutsideTouchable { get; set; }
		public bool IsShowing => Droid.Popups.Contains(this);
		public void SetBackgroundDrawable(Drawable background) { }
		public void ShowAsDropDown(View anchor) => Show();
		public void ShowAsDropDown(View anchor, int xoff, int yoff) => Show();
		public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) => Show();
		void Show() { if (!IsShowing) Droid.Popups.Add(this); }
		public void Dismiss() => Droid.Popups.Remove(this);
	}
	public class Toast : Java.Lang.Object
	{
		string text;
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
		public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast { text = Droid.Res.GetString(resId) };
		/// <summary>
		/// Nothing is shown on screen: the text goes to Droid.Note prefixed with "Toast: ", and the
		/// duration given to MakeText is ignored.
		/// </summary>
		public void Show() => Droid.Note("Toast: " + text);
	}

	// adapters
	public interface IAdapter { int Count { get; } }
	public interface IListAdapter : IAdapter { }
	public interface ISpinnerAdapter : IAdapter { }
	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		internal readonly List<AdapterViewBase> views = new List<AdapterViewBase>();
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
		/// <summary>
		/// Only marks the attached views dirty; no view is rebuilt by this call itself.
		/// </summary>
		public virtual void NotifyDataSetChanged() { foreach (var v in views) v.dirty = true; }
	}
	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
		public override Java.Lang.Object GetItem(int position) => Droid.Box(this[position]);
	}
	public class ArrayAdapter : BaseAdapter
	{
		internal readonly Context context;
		internal readonly int resource, textId;
		internal int dropDownResource;
		internal readonly List<object> items;
		internal ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IEnumerable objects)
		{
			this.context = context; this.resource = dropDownResource = resource; textId = textViewResourceId;
			items = objects?.Cast<object>().ToList() ?? new List<object>();
		}
		public void SetDropDownViewResource(int resource) => dropDownResource = resource;
		public override int Count => items.Count;
		public override Java.Lang.Object GetItem(int position) => Droid.Box(items[position]);
		public override long GetItemId(int position) => position;
		public override View GetView(int position, View convertView, ViewGroup parent) => Item(position, convertView, parent, resource);
		public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Item(position, convertView, parent, dropDownResource);
		View Item(int position, View convertView, ViewGroup parent, int layout)
		{
			var v = convertView ?? LayoutInflater.From(context).Inflate(layout, parent, false);
			// With textId 0 the whole item view must be a TextView; if it is not, t is null and
			// the next line throws NullReferenceException, where Android's ArrayAdapter throws
			// IllegalStateException.
			var t = textId == 0 ? v as TextView : v.FindViewById<TextView>(textId);
			t.Text = items[position]?.ToString();
			return v;
		}
	}
	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int resource) : base(context, resource, 0, null) { }
		public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, 0, objects) { }
		public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, 0, objects) { }
		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects) { }
		public new T GetItem(int position) => (T)items[position];
	}

	public abstract class AdapterView : ViewGroup
	{
		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; }
		}
		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; }
		}
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		internal abstract BaseAdapter RawAdapter { get; }
		internal int selected = -1, reported = -1;
		public int Count => RawAdapter?.Count ?? 0;
		View empty;
		public View EmptyView { get => empty; set { empty = value; if (this is AdapterViewBase b) b.dirty = true; } }
		/// <summary>
		/// Always 0 here, while Android gives the position of the first row on screen.
		/// </summary>
		public int FirstVisiblePosition => 0;
		public int SelectedItemPosition => selected;
		public Java.Lang.Object SelectedItem => selected >= 0 && selected < Count ? RawAdapter.GetItem(selected) : null;
		public virtual void SetSelection(int position) => selected = position;
		internal virtual void ItemClicked(int position)
		{
			var a = RawAdapter;
			ItemClick?.Invoke(this, new ItemClickEventArgs(this, GetChildAt(position), position, a.GetItemId(position)));
		}
		internal void Selected()
		{
			if (selected == reported || selected >= Count) return;
			reported = selected;
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), selected, RawAdapter.GetItemId(selected)));
		}
	}
	public abstract class AdapterViewBase : AdapterView
	{
		internal bool dirty;
		protected AdapterViewBase(Context context, IAttributeSet attrs) : base(context, attrs) { }
		internal BaseAdapter raw;
		internal override BaseAdapter RawAdapter => raw;
		internal void Attach(BaseAdapter a)
		{
			raw?.views.Remove(this);
			raw = a;
			a?.views.Add(this);
			dirty = true;
			RemoveAllViews();
		}
	}
	public abstract class AdapterView<T> : AdapterViewBase where T : IAdapter
	{
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public abstract T Adapter { get; set; }
	}
	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		public class ScrollStateChangedEventArgs : EventArgs
		{
			public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
			public AbsListView View { get; } public ScrollState ScrollState { get; }
		}
		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
		public override IListAdapter Adapter { get => (IListAdapter)raw; set => Attach((BaseAdapter)value); }
		public ChoiceMode ChoiceMode { get; set; }
		public SparseBooleanArray CheckedItemPositions { get; } = new SparseBooleanArray();
		public void SetItemChecked(int position, bool value) => CheckedItemPositions.map[position] = value;
		internal override void ItemClicked(int position)
		{
			// Only Multiple mode toggles the checked state on click; in Single mode Android also
			// marks the clicked row as checked, which this stub does not do.
			if (ChoiceMode == ChoiceMode.Multiple) SetItemChecked(position, !CheckedItemPositions.Get(position));
			base.ItemClicked(position);
		}
	}
	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context, null) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
	}
	public class Spinner : AdapterView<ISpinnerAdapter>
	{
		public Spinner(Context context) : base(context, null) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public override ISpinnerAdapter Adapter { get => (ISpinnerAdapter)raw; set { Attach((BaseAdapter)value); selected = reported = -1; } }
		public override void SetSelection(int position) { selected = position; dirty = true; }
		internal override void ItemClicked(int position) => SetSelection(position);
	}
}

namespace Android.Webkit
{
	public class WebView : Android.Views.View
	{
		public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		internal string data;
		/// <summary>
		/// Only keeps the data string; base URL, MIME type, encoding and history URL are ignored
		/// and nothing is rendered.
		/// </summary>
		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => this.data = data;
	}
	public abstract class WebSettings : Java.Lang.Object
	{
		/// <summary>
		/// Returns the same fixed string for every context, while Android returns the device's own
		/// default user agent.
		/// </summary>
		public static string GetDefaultUserAgent(Context context) => "Mozilla/5.0 (Linux; Android 10) MyCar";
	}
}
