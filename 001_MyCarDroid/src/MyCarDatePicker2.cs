/*
 * A compound view for choosing a reporting period, either from preset radio options (yesterday,
 * last seven days, last month) or from custom From and To values picked in date-and-time dialogs.
 * init inflates the layout, wires the two buttons and the radio group to this instance, and starts
 * in presets-only mode with the custom dates hidden. Picking a preset or confirming a dialog
 * changes From and To, refreshes the two labels, and notifies both the mOnDateChange listener and
 * the DateChanged event. RangesOnly shows or hides the custom dates row.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.App;
using Java.Lang;

namespace MyCar.Droid
{
	public class MyCarDatePicker2 : LinearLayout, View.IOnClickListener,DatePicker.IOnDateChangedListener,RadioGroup.IOnCheckedChangeListener
	{
		View DatesLayout;

		RadioButton radioChose;
		RadioGroup RadioGroupRanges;
		RadioButton radioMonth;
		RadioButton radioWeek;
		RadioButton radioYesterday;

		public class DatePickerEventArgs:EventArgs
		{
			public DateTime From;
			public DateTime To;
		}
		public interface OnDateChangeListener
		{
			void OnDateChanged();
			void OnPeriodChanged(int rsid);
			void OnRangeChanged(bool rangeFrom);
		}

		public event EventHandler<DatePickerEventArgs> DateChanged;
		public event EventHandler RangesOnlyChanged;
		public OnDateChangeListener mOnDateChange { get; set; }

		/// <summary>
		/// Unix epoch, used to turn DateTime values into the millisecond counts that DatePicker's
		/// MinDate and MaxDate expect.
		/// </summary>
		private DateTime OriginJavaTime = new DateTime(1970, 1, 1);
		/// <summary>
		/// The default range is the seven days up to construction time.
		/// </summary>
		public DateTime From = DateTime.Now.AddDays(-7);
		public DateTime To = DateTime.Now;


		TextView TextRangeFrom;
		TextView TextRangeTo;


		public MyCarDatePicker2(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			init();
		}

		public MyCarDatePicker2(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			init();
		}

		public MyCarDatePicker2(Context context) : base(context)
		{
			init();
		}



		/// <summary>
		/// Presets-only mode is stored as the visibility of the custom dates layout; every set
		/// raises RangesOnlyChanged, even when the value does not change.
		/// </summary>
		public bool RangesOnly{
			get{
				return DatesLayout.Visibility == ViewStates.Gone;
			}
			set{
				if(value){
					DatesLayout.Visibility = ViewStates.Gone;
				}
				else {
					DatesLayout.Visibility = ViewStates.Visible;
				}
				if(RangesOnlyChanged!=null)RangesOnlyChanged.Invoke(this, System.EventArgs.Empty);
			}
		}
			

		/// <summary>
		/// Opens the dialog for the start of a custom range; the picker allows days from one month
		/// before today up to the current To.
		/// </summary>
		void BtnFromClick(){
			var li = ((Activity)Context).LayoutInflater;

			var ll = li.Inflate(Resource.Layout.DateTimePickerLayout , null) as LinearLayout;

			var date_picker = ll.FindViewById<DatePicker>(Resource.Id.datePicker);
			var time_picker = ll.FindViewById<TimePicker>(Resource.Id.timePicker);

			time_picker.SetIs24HourView(Java.Lang.Boolean.True);

			var chBoxtime = new CheckBox(Context);
			chBoxtime.Text = "Czas";
			chBoxtime.CheckedChange += (sender, e) =>
			{
			};

			((ViewGroup)((ViewGroup)date_picker.GetChildAt(0)).GetChildAt(0)).GetChildAt(2).Visibility = ViewStates.Gone;

			// Tag 0 is set on the From picker, and the To dialog sets 1.
			date_picker.Tag = new Java.Lang.Integer(0);

			date_picker.MinDate = (long)(DateTime.Now.AddMonths(-1).Date-OriginJavaTime).TotalMilliseconds-1;
			date_picker.MaxDate = (long)(To - OriginJavaTime).TotalMilliseconds;

			// DatePicker months are zero-based, hence Month - 1; this instance is passed as the
			// change listener, and its OnDateChanged does nothing.
			date_picker.Init(From.Year, From.Month - 1, From.Day, this);
			time_picker.CurrentHour = new Integer(From.Hour);
			time_picker.CurrentMinute = new Integer(From.Minute);

			AlertDialog.Builder alert = new AlertDialog.Builder(Context);
			alert.SetTitle("Od: ");
			alert.SetView(ll);
			alert.SetPositiveButton(Resource.String.Ok, (sender, e) =>
			{
				// Seconds are dropped here, and SetRangeFrom then clamps the value to To.
				SetRangeFrom(new DateTime(date_picker.DateTime.Year, date_picker.DateTime.Month, date_picker.DateTime.Day, time_picker.CurrentHour.IntValue(), time_picker.CurrentMinute.IntValue(), 0));

			});
			alert.SetNegativeButton(Resource.String.Cancel, (sender, e) =>
			{
			});
			var dialog = alert.Create();
			dialog.Show();

		}

		/// <summary>
		/// Same dialog for the end of the range, bounded from the day of From up to today.
		/// </summary>
		void BtnToClick()
		{
			var li = ((Activity)Context).LayoutInflater;

			var ll = li.Inflate(Resource.Layout.DateTimePickerLayout , null) as LinearLayout;

			var date_picker = ll.FindViewById<DatePicker>(Resource.Id.datePicker);
			var time_picker = ll.FindViewById<TimePicker>(Resource.Id.timePicker);

			time_picker.SetIs24HourView(Java.Lang.Boolean.True);

			var chBoxtime = new CheckBox(Context);
			chBoxtime.Text = "Czas";
			chBoxtime.CheckedChange += (sender, e) =>
			{
				time_picker.Visibility = chBoxtime.Checked ? ViewStates.Visible : ViewStates.Gone;
				date_picker.Visibility = !chBoxtime.Checked ? ViewStates.Visible : ViewStates.Gone;
			};

			((ViewGroup)((ViewGroup)date_picker.GetChildAt(0)).GetChildAt(0)).GetChildAt(2).Visibility = ViewStates.Gone;

			date_picker.Tag = new Java.Lang.Integer(1);
			time_picker.CurrentHour = new Integer(To.Hour);
			time_picker.CurrentMinute = new Integer(To.Minute);
			date_picker.Init(To.Year, To.Month-1, To.Day, this);

			date_picker.MinDate = (long)(From.Date-OriginJavaTime).TotalMilliseconds-1;
			// MaxDate is midnight today, so no day after today can be chosen.
			date_picker.MaxDate = (long)(DateTime.Now.Date - OriginJavaTime).TotalMilliseconds;

			AlertDialog.Builder alert = new AlertDialog.Builder(Context);
			alert.SetTitle("Do: ");
			alert.SetView(ll);
			alert.SetPositiveButton(Resource.String.Ok, (sender, e) =>
			{
				SetRangeTo(new DateTime(date_picker.DateTime.Year, date_picker.DateTime.Month, date_picker.DateTime.Day, time_picker.CurrentHour.IntValue(), time_picker.CurrentMinute.IntValue(), 0));
			});
			alert.SetNegativeButton(Resource.String.Cancel, (sender, e) =>
			{
			});
			var dialog = alert.Create();
			dialog.Show();

		}



		private void init()
		{
			// In the designer it stops right after inflating, leaving every other field null.
			Inflate(Context, Resource.Layout.MyCarDatePicker, this);
			if(IsInEditMode)return;
			View FromPickerButton = FindViewById(Resource.Id.FromPickerButton);
			FromPickerButton.SetOnClickListener(this);
			TextRangeFrom = FindViewById<TextView>(Resource.Id.TextRangeFrom);
			TextRangeFrom.PaintFlags = PaintFlags.UnderlineText;

			View ToPickerButton = FindViewById(Resource.Id.ToPickerButton);
			ToPickerButton.SetOnClickListener(this);
			TextRangeTo = FindViewById<TextView>(Resource.Id.TextRangeTo);
			TextRangeTo.PaintFlags = PaintFlags.UnderlineText;

			RadioGroupRanges = FindViewById<RadioGroup>(Resource.Id.RadioGroupRanges);
			RadioGroupRanges.SetOnCheckedChangeListener(this);
			DatesLayout = FindViewById(Resource.Id.DatesLayout);



			radioChose = FindViewById<RadioButton>(Resource.Id.RadioChose);
			radioYesterday = FindViewById<RadioButton>(Resource.Id.RadioYesterday);
			radioWeek = FindViewById<RadioButton>(Resource.Id.RadioWeek);
			radioMonth = FindViewById<RadioButton>(Resource.Id.RadioMonth);
			radioChose.Text = "Wybierz";
			radioYesterday.SetText(Resource.String.yesterday);
			radioWeek.SetText(Resource.String.last7);
			radioMonth.SetText(Resource.String.lastMonth);


			// This hides the custom dates and raises RangesOnlyChanged while no subscriber can
			// exist yet.
			RangesOnly = true;

			Update();
		}

		public int GetChecked(){
			return RadioGroupRanges.CheckedRadioButtonId;
		}


		/// <summary>
		/// Every invalidate also resets the four radio labels, overwriting any text set elsewhere.
		/// </summary>
		public override void Invalidate()
		{
			base.Invalidate();
			radioChose.Text = "Wybierz";
			radioYesterday.SetText(Resource.String.yesterday);
			radioWeek.SetText(Resource.String.last7);
			radioMonth.SetText(Resource.String.lastMonth);
		}

		#region IOnCheckedChangeListener implementation

		public void OnCheckedChanged(RadioGroup radioGroup, int selected)
		{
			// Ignores a cleared group (-1) and any call for a button that is not checked, so only
			// the newly checked button proceeds.
			if(selected==-1 || (((RadioButton)FindViewById(selected)).Checked==false))return;
			switch (radioGroup.CheckedRadioButtonId)
			{
			case Resource.Id.RadioYesterday:
				// Yesterday runs from midnight to 23:59:59: on the 10th, From is the 9th at 00:00
				// and To the 9th at 23:59:59.
				From = DateTime.Today.AddDays(-1);
				To = DateTime.Today.AddSeconds(-1);
				if(RangesOnly==false){
					RangesOnly = true;
				}

				break;
			case Resource.Id.RadioWeek:

				From = DateTime.Now.AddDays(-7);
				To = DateTime.Now;
				if(RangesOnly==false){
					RangesOnly = true;
				}
				break;
			case Resource.Id.RadioMonth:

				From = DateTime.Now.AddMonths(-1);
				To = DateTime.Now;
				if(RangesOnly==false){
					RangesOnly = true;
				}
				break;
			// The first choice of custom only reveals the date rows and returns without notifying,
			// keeping the current range; if the rows are already shown, listeners get the
			// unchanged range.
			case Resource.Id.RadioChose:
				if (RangesOnly == true)
				{
					RangesOnly = false;
					return;
				}
				break;
			// The RadioById option and any unknown id change nothing and notify nobody.
			case Resource.Id.RadioById:
				return;
			default:
				return;
			}

			// Labels are refreshed before listeners run, and the interface listener fires before
			// the event.
			Update();
			if(mOnDateChange!=null)
			{
				mOnDateChange.OnDateChanged();
				mOnDateChange.OnPeriodChanged(radioGroup.CheckedRadioButtonId);
			}

			if(DateChanged!=null){
				var EvtArgs = new DatePickerEventArgs();
				EvtArgs.From = From;
				EvtArgs.To = To;
				DateChanged.Invoke(this, EvtArgs);
			}
		}
		#endregion
		#region IOnClickListener implementation

		public void OnClick(View v)
		{
			switch (v.Id)
			{
			case  Resource.Id.FromPickerButton:
				if (mOnDateChange != null)mOnDateChange.OnRangeChanged(true);
				BtnFromClick();
				break;
			case  Resource.Id.ToPickerButton:
				if (mOnDateChange != null)mOnDateChange.OnRangeChanged(false);
				BtnToClick();
				break;
			}
		}
		#endregion
		public void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth)
		{
		
		}

		/// <summary>
		/// RadioGroup.Check calls OnCheckedChanged when the selection changes, so a preset id
		/// replaces the from and to given here with its own range.
		/// </summary>
		public void SetDate(DateTime from, DateTime to,int checkedId){
			From = from;
			To = to;
			RadioGroupRanges.Check(checkedId);
		}
			

		public void SetRangeFrom(DateTime from)
		{
			// A start after To is clamped to To so that the range never inverts, and its seconds
			// are zeroed.
			if (from > To)
			{
				from = To;
			}

			From = new DateTime(from.Year, from.Month, from.Day, from.Hour, from.Minute, 0, 0);
			if (mOnDateChange != null)mOnDateChange.OnDateChanged();
			if (DateChanged != null)
			{
				var EvtArgs = new DatePickerEventArgs();
				EvtArgs.From = From;
				EvtArgs.To = To;
				DateChanged.Invoke(this, EvtArgs);
			}
			Update();
		}

		public void SetRangeTo(DateTime to)
		{

			if (to < From)
			{
				to = From;
			}
			// The end is stretched to the last second of its minute, so 14:30 becomes 14:30:59; a
			// value before From is first raised to From.
			To = new DateTime(to.Year, to.Month, to.Day, to.Hour, to.Minute, 59, 0);

			// Unlike the preset path, listeners here run before the labels are updated.
			if (mOnDateChange != null)mOnDateChange.OnDateChanged();
			if (DateChanged != null)
			{
				var EvtArgs = new DatePickerEventArgs();
				EvtArgs.From = From;
				EvtArgs.To = To;
				DateChanged.Invoke(this, EvtArgs);
			}
			Update();

		}
			

		public void Update()
		{
			// Abbreviated day name, two-digit day, abbreviated month, year and 24-hour time,
			// formatted in the current culture.
			TextRangeTo.Text = To.ToString("ddd dd MMM yyy HH:mm");
			TextRangeFrom.Text = From.ToString("ddd dd MMM yyy HH:mm");
		}
	}
}
