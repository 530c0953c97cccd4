/*
 * A compound view that holds a From/To date range and shows both ends as underlined text. The user
 * sets the range either through preset period radio buttons or through From and To dialogs that
 * each combine a date picker with a 24-hour time picker. init inflates the layout, registers the
 * view itself as click and radio listener and calls Update to draw the texts. Every accepted
 * change writes From/To, then notifies both the mOnDateChange listener and the DateChanged event;
 * manual edits also clear the radio selection. SetRangeFrom and SetRangeTo keep From no later than
 * To.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Util;

namespace MyCar.Droid
{
    public class MyCarDatePicker : Android.Widget.LinearLayout, View.IOnClickListener, Android.Widget.DatePicker.IOnDateChangedListener, RadioGroup.IOnCheckedChangeListener
    {
        public MyCarDatePicker(Context context, IAttributeSet attrs, int defStyle): base(context, attrs, defStyle)
        {
            init();
        }

        public MyCarDatePicker(Context context, IAttributeSet attrs): base(context, attrs)
        {
            init();
        }

        public MyCarDatePicker(Context context) : base(context)
        {
            init();
        }

        private View DatesLayout;
        private RadioGroup RadioGroupRanges;
        private TextView TextRangeFrom;
        private TextView TextRangeTo;

        /// <summary>
        /// One of two parallel notification channels; every change path calls it, when set,
        /// alongside the DateChanged event.
        /// </summary>
        public OnDateChangeListener mOnDateChange { get; set; }

        public event EventHandler<DatePickerEventArgs> DateChanged;

		/// <summary>
		/// Unix epoch, used to turn DateTime values into the millisecond counts that
		/// DatePicker.MinDate and MaxDate take.
		/// </summary>
		DateTime OriginJavaTime = new DateTime(1970, 01, 01);
		/// <summary>
		/// Initial range runs from midnight today up to construction time, matching the Today
		/// preset.
		/// </summary>
		public DateTime From = DateTime.Today;
		public DateTime To = DateTime.Now;


        /// <summary>
        /// True when the explicit From/To block is hidden, leaving only the preset radio buttons
        /// visible.
        /// </summary>
        public bool RangesOnly
        {
            get => DatesLayout.Visibility == ViewStates.Gone;
            set
            {
                if (value)
                    DatesLayout.Visibility = ViewStates.Gone;
                else
                    DatesLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Builds and shows the From dialog: it inflates a fresh layout each time, hides the third
        /// child of the date picker's first nested group and seeds both pickers from the current
        /// From. OK passes the chosen date and time to SetRangeFrom; Cancel changes nothing.
        /// </summary>
        void BtnFromClick()
        {
			var inflater = ((Android.App.Activity)Context).LayoutInflater;
            LinearLayout layout = inflater.Inflate(Resource.Layout.date_time_diag, null) as LinearLayout;
            DatePicker date_picker      = layout.FindViewById(Resource.Id.date_picker) as DatePicker;
            TimePicker time_picker      = layout.FindViewById(Resource.Id.time_picker) as TimePicker;
            time_picker.SetIs24HourView(Java.Lang.Boolean.True);
            CheckBox chBoxTime = new CheckBox(Context);
            chBoxTime.Text = "Czas";
            chBoxTime.CheckedChange += (sender, e) =>
            {
            };

            (((date_picker.GetChildAt(0) as ViewGroup).GetChildAt(0) as ViewGroup).
                GetChildAt(2) as View).Visibility = ViewStates.Gone;
            date_picker.Tag = 0;
            // Lower bound is midnight three months ago minus one millisecond; upper bound is the
            // current To, so From cannot be picked past To.
            date_picker.MinDate = (long)(DateTime.Now.AddMonths(-3).Date - OriginJavaTime).TotalMilliseconds - 1;
            date_picker.MaxDate = (long)(To - OriginJavaTime).TotalMilliseconds;
            // Android DatePicker months are zero-based, hence the minus one; this view is passed
            // as the date-change listener.
            date_picker.Init(From.Year, From.Month - 1, From.Day, this);
            time_picker.CurrentHour = new Java.Lang.Integer(From.Hour);
            time_picker.CurrentMinute = new Java.Lang.Integer(From.Minute);
			
			AlertDialog.Builder adb = new AlertDialog.Builder(Context);
			adb.SetTitle("Od: ");
            adb.SetView(layout);
            adb.SetPositiveButton(Resource.String.Ok_Big, (sender, e) =>
            {
				SetRangeFrom(new DateTime(date_picker.DateTime.Year, date_picker.DateTime.Month, date_picker.DateTime.Day, 
                    time_picker.CurrentHour.IntValue(), time_picker.CurrentMinute.IntValue(), 0));
            });
            adb.SetNegativeButton(Resource.String.Cancel, (sender, e) =>
            {

            });
			AlertDialog adA = adb.Create();
			adA.Show();

		}
        /// <summary>
        /// Mirror of BtnFromClick for the To end: seeds the pickers from To, limits the date to the
        /// range between From's day and today, and OK goes through SetRangeTo.
        /// </summary>
        void BtnToClick()
        {
			var inflater = ((Android.App.Activity)Context).LayoutInflater;
			LinearLayout layout = inflater.Inflate(Resource.Layout.date_time_diag, null) as LinearLayout;
			DatePicker date_picker = layout.FindViewById(Resource.Id.date_picker) as DatePicker;
			TimePicker time_picker = layout.FindViewById(Resource.Id.time_picker) as TimePicker;
			time_picker.SetIs24HourView(Java.Lang.Boolean.True);
			CheckBox chBoxtime = new CheckBox(Context);
			chBoxtime.Text = "Czas";
			chBoxtime.CheckedChange += (sender, e) =>
			{
                // Toggling the checkbox swaps which of the two pickers is visible.
                time_picker.Visibility = chBoxtime.Checked ? ViewStates.Visible : ViewStates.Gone;
                date_picker.Visibility = !chBoxtime.Checked ? ViewStates.Visible : ViewStates.Gone;
            };
			(((date_picker.GetChildAt(0) as ViewGroup).GetChildAt(0) as ViewGroup).
				GetChildAt(2) as View).Visibility = ViewStates.Gone;
			date_picker.Tag = 1;
            time_picker.CurrentHour     = new Java.Lang.Integer(To.Hour);
			time_picker.CurrentMinute   = new Java.Lang.Integer(To.Minute);
            date_picker.Init(To.Year, To.Month - 1, To.Day, this);
            date_picker.MinDate = (long)(From.Date - OriginJavaTime).TotalMilliseconds - 1;
            date_picker.MaxDate = (long)(DateTime.Now.Date - OriginJavaTime).TotalMilliseconds;
			AlertDialog.Builder adb = new AlertDialog.Builder(Context);
			adb.SetTitle("Do: ");
            adb.SetView(layout);
			adb.SetPositiveButton(Resource.String.Ok_Big, (sender, e) =>
			{
				SetRangeTo(new DateTime(date_picker.DateTime.Year, date_picker.DateTime.Month, date_picker.DateTime.Day, 
                    time_picker.CurrentHour.IntValue(), time_picker.CurrentMinute.IntValue(), 0));
            });
			adb.SetNegativeButton(Resource.String.Cancel, (sender, e) =>
			{

			});
			AlertDialog adA = adb.Create();
			adA.Show();

		}

		/// <summary>
		/// Order matters: the layout must be inflated before any FindViewById, and the text views
		/// must be found before Update writes to them.
		/// </summary>
		void init()
        {
			Inflate(Context, Resource.Layout.main, this);
			// In the designer only the inflated layout is shown; no listeners or text views are
			// set up.
			if (IsInEditMode)
				return;

			var btnFrom = FindViewById(Resource.Id.btnFrom);
			btnFrom.SetOnClickListener(this);
			TextRangeFrom = FindViewById<TextView>(Resource.Id.btnFromText);
			TextRangeFrom.PaintFlags = PaintFlags.UnderlineText;


			var btnTo = FindViewById(Resource.Id.btnTo);
            btnTo.SetOnClickListener(this);
			TextRangeTo = FindViewById<TextView>(Resource.Id.btnToText);
            TextRangeTo.PaintFlags = PaintFlags.UnderlineText;

			RadioGroupRanges = FindViewById<RadioGroup>(Resource.Id.RadioGroupRanges);
			RadioGroupRanges.SetOnCheckedChangeListener(this);
            

            DatesLayout = FindViewById(Resource.Id.DatesLayout);
            Update();
        }

		/// <summary>
		/// Handles a preset period choice. ClearCheck in SetRangeFrom/SetRangeTo reports -1, so the
		/// guard makes that notification return without touching the range.
		/// </summary>
		public void OnCheckedChanged(RadioGroup radioGroup, int selected)
		{
			if (selected == -1)
                return;
			if (!FindViewById<RadioButton>(selected).Checked)
				return;

            // Each preset sets both ends: Yesterday runs 00:00:00 to 23:59:59 of the previous day;
            // Week and Month run from now minus seven days or one month to now.
            switch (radioGroup.CheckedRadioButtonId)
            {
                case Resource.Id.btnYesterday:
                    From = DateTime.Today.AddDays(-1);
                    To = DateTime.Today.AddSeconds(-1);
                    break;
                case Resource.Id.btnToday:
                    From = DateTime.Today;
                    To = DateTime.Now;
                    break;
                case Resource.Id.btnWeek:
                    From = DateTime.Now.AddDays(-7);
                    To = DateTime.Now;
                    break;
                case Resource.Id.btnMonth:
                    From = DateTime.Now.AddMonths(-1);
                    To = DateTime.Now;
                    break;
				// The Year button, like any unknown id, leaves the range unchanged and fires no
				// notification.
				case Resource.Id.btnYear:
					return;
                default:
                    return;
            }
            
			Update();
			if (mOnDateChange != null)
            {
				mOnDateChange.OnDateChanged();
				mOnDateChange.OnPeriodChanged(radioGroup.CheckedRadioButtonId);
            }

            if (DateChanged != null)
			{
				var args = new DatePickerEventArgs();
				args.From = this.From;
				args.To = this.To;
                // Only this radio path marks the change as period-driven; PeriodIndex holds the
                // checked radio button's resource id, not a position.
                args.ChangedByPeriod = true;
				args.PeriodIndex = radioGroup.CheckedRadioButtonId;
				DateChanged(this, args);
            }
        }

		/// <summary>
		/// Tells the listener which end is about to be edited (true for From) before showing the
		/// matching dialog.
		/// </summary>
		public void OnClick(View v)
		{
			switch (v.Id)
			{
				case Resource.Id.btnFrom:
                    if (mOnDateChange != null)
                        mOnDateChange.OnRangeChanged(true);
                    BtnFromClick();
                    break;
                case Resource.Id.btnTo:
                    if (mOnDateChange != null)
                        mOnDateChange.OnRangeChanged(false);
                    BtnToClick();
                    break;
			}
		}

		public void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth)
		{
		}

        /// <summary>
        /// Clamps a From later than To down to To, then drops seconds and milliseconds. The events
        /// fire before ClearCheck, so PeriodIndex still holds the previously checked button id, or
        /// -1 if none was checked.
        /// </summary>
        public void SetRangeFrom(DateTime from)
        {
            if (from > To)
                from = To;
            From = new DateTime(from.Year, from.Month, from.Day, from.Hour, from.Minute, 0, 0);

			if (mOnDateChange != null)
				mOnDateChange.OnDateChanged();
            
			if (DateChanged != null)
			{
                var args = new DatePickerEventArgs();
				args.From = this.From;
				args.To = To;
				args.PeriodIndex = RadioGroupRanges.CheckedRadioButtonId;
				DateChanged(this, args);
            }
            
			RadioGroupRanges.ClearCheck();
            Update();
        }
        /// <summary>
        /// Clamps a To earlier than From up to From and sets seconds to 59, so a pick of 14:30
        /// becomes 14:30:59 and the whole minute is covered.
        /// </summary>
        public void SetRangeTo(DateTime to)
        {
            if (to < From)
                to = From;
            To = new DateTime(to.Year, to.Month, to.Day, to.Hour, to.Minute, 59, 0);

			if (mOnDateChange != null)
				mOnDateChange.OnDateChanged();

			if (DateChanged != null)
			{
                var args = new DatePickerEventArgs();
				args.From = this.From;
				args.To = To;
				args.PeriodIndex = RadioGroupRanges.CheckedRadioButtonId;
				DateChanged(this, args);
			}
			RadioGroupRanges.ClearCheck();
			Update();
        }

        /// <summary>
        /// Both texts use the same day-name, day, month, year and 24-hour time pattern.
        /// </summary>
        public void Update()
        {
            TextRangeTo.Text = To.ToString("ddd dd MMM yyy HH:mm");
            TextRangeFrom.Text = From.ToString("ddd dd MMM yyy HH:mm");
        }

        /// <summary>
        /// Callback interface for owners that prefer a listener object to the DateChanged event;
        /// OnPeriodChanged receives the radio button resource id.
        /// </summary>
        public interface OnDateChangeListener
        {
            void OnDateChanged();
            void OnPeriodChanged(int rsid);
            void OnRangeChanged(bool rangeFrom);
        }

        public class DatePickerEventArgs : EventArgs
        {
            public DateTime From;
            public DateTime To;
            public int PeriodIndex;
            public bool ChangedByPeriod;
        }

    }
}
