/*
 * Edits a not-owner-ride notification: a start time, a stop time and a day of week, each changed
 * through a dialog, plus a vehicle combo box filled from the cache. OnCreateView inflates the
 * layout, and SetContent attaches every tappable view to OnClick. OnClick dispatches to the dialog
 * helpers or to the inherited save and cancel handlers. Each dialog writes straight into the
 * shared Event object and then calls UpdateContent to redraw the text views from it. OnResume
 * starts an asynchronous vehicle fetch whose callback fills the combo box on the UI thread, so
 * SetContent must have stored ComboBox first.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using MyCar.Droid.Extensions;
using System;
using static MyCar.Droid.ArrayAdapterWirthItem;
using AppsLibrary;
using AppsLibrary.Cache;
using DataObjects;
using TTools.Log;

namespace MyCar.Droid
{
    public class EventFragmentNotOwnerRide : EventFragment, View.IOnClickListener
    {
        /// <summary>
        /// Assigned in SetContent and read by GetVehiclesComplete; it stays null when Event is
        /// null, and in that case OnResume never fetches vehicles.
        /// </summary>
        VehicleComboBox ComboBox;
        /// <summary>
        /// Static, so all instances share one edited event; the constructor that takes an event
        /// overwrites it, and every dialog and handler reads it from here.
        /// </summary>
        private static EventNotOwnerRide Event;

        /// <summary>
        /// Leaves the static Event as it was, so a fragment built this way edits whatever event the
        /// last constructor stored, or shows a bare layout if none was ever set.
        /// </summary>
        public EventFragmentNotOwnerRide() { }

        public EventFragmentNotOwnerRide(EventNotOwnerRide notOwnerRideNotification) { Event = notOwnerRideNotification; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View fragmentLayout = inflater.Inflate(Resource.Layout.notownerride_notification_edit, container, false);
            // Without an event the layout is returned unbound and no click listeners are attached.
            if (Event != null) SetContent(fragmentLayout);

            return fragmentLayout;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Runs on every resume, so the vehicle list is fetched again each time the fragment
            // returns to the foreground.
            if (Event != null) GetVehicles();
        }

        public void OnClick(View v)
        {
            // Label and value views of the same field map to the same handler, so tapping either
            // the caption or the shown time or day opens its dialog.
            switch (v.Id)
            {
                case Resource.Id.notownerride_notification_edit_saveLabel:
                    {
                        // Save and cancel go to the inherited EventFragment handlers with the
                        // edited event.
                        BtnSaveClick(Event);
                        break;

                    }

                case Resource.Id.notownerride_notification_edit_cancelLabel:
                    {
                        BtnCancelClick(Event);
                        break;
                    }

                case Resource.Id.speedExceeding_notification_edit_alldayLabel:
                    {
                        LabelAllDayClick();
                        break;
                    }

                case Resource.Id.notownerride_notification_edit_timeFrom_label:
                    {
                        LabelStartTimeClick();
                        break;
                    }

                case Resource.Id.notownerride_notification_edit_TimeFrom_value:
                    {
                        LabelStartTimeClick();
                        break;
                    }

                case Resource.Id.notownerride_notification_edit_timeTo_label:
                    {
                        LabelStopTimeClick();
                        break;
                    }

                case Resource.Id.notownerride_notification_edit_TimeTo_value:
                    {
                        LabelStopTimeClick();
                        break;
                    }

                case Resource.Id.notownerride_notification_edit_dayOfWeek_label:
                    {
                        LabelDayOfWeekClick();
                        break;
                    }

                case Resource.Id.notownerride_notification_edit_dayOfWeek_value:
                    {
                        LabelDayOfWeekClick();
                        break;
                    }
            }
        }

        private void LabelAllDayClick()
        {
            // Covers the whole day as 00:00:00 to 23:59:59, matching the seconds the pickers use:
            // start times get second 0 and stop times second 59.
            Event.SetStartTime(0, 0, 0);
            Event.SetStopTime(23, 59, 59);
            // View is the fragment's root view, which UpdateContent searches for the time and day
            // text views.
            UpdateContent(View);
        }

        private void LabelDayOfWeekClick()
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle(Resource.String.notification_day_of_week);
            string[] arrayWeekDays = Resources.GetStringArray(Resource.Array.notification_days_array);
            // The choice is mapped by position: index 0 becomes Monday and index 6 Sunday, so
            // tapping the fifth item (index 4) sets Friday. Any other index leaves DayOption
            // unchanged but still redraws.
            builder.SetItems(arrayWeekDays, (sender, e) =>
            {
                switch (e.Which)
                {
                    case 0: Event.DayOption = TriggerStartCar.EDaysOptions.Monday; break; // poniedzialek
                    case 1: Event.DayOption = TriggerStartCar.EDaysOptions.Tuesday; break; // wtorek
                    case 2: Event.DayOption = TriggerStartCar.EDaysOptions.Wednesday; break; // sroda
                    case 3: Event.DayOption = TriggerStartCar.EDaysOptions.Thursday; break; // czwartek
                    case 4: Event.DayOption = TriggerStartCar.EDaysOptions.Friday; break; // piatek
                    case 5: Event.DayOption = TriggerStartCar.EDaysOptions.Saturday; break; // sobota
                    case 6: Event.DayOption = TriggerStartCar.EDaysOptions.Sunday; break; // niedziela
                }
                UpdateContent(View);
            });
            Android.App.AlertDialog alert = builder.Create();
            alert.Show();
        }

        private void LabelStopTimeClick()
        {
            LayoutInflater factory = Activity.LayoutInflater;
            // Inflated without a parent because the dialog, not the fragment, hosts the picker.
            var view = factory.Inflate(Resource.Layout.time_picker, null);
            TimePicker time_picker = view.FindViewById(Resource.Id.time_picker) as TimePicker;
            time_picker.SetIs24HourView(true);
            // The picker opens at the stored stop time on a 24-hour clock.
            time_picker.CurrentHour = new Java.Lang.Integer(Event.StopHour);
            time_picker.CurrentMinute = new Java.Lang.Integer(Event.StopMinute);

            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle(Resource.String.notownerride_notification_edit_change_timeTo);
            builder.SetView(view);
            builder.SetPositiveButton(Resource.String.common_ok_button, (sender, e) =>
            {
                // Seconds are fixed at 59 so the stop time includes the whole chosen minute:
                // picking 17:30 stores 17:30:59. CurrentHour and CurrentMinute come back as Java
                // integers, hence the cast to Number.
                Event.SetStopTime(((Java.Lang.Number)time_picker.CurrentHour).IntValue(),
                                  ((Java.Lang.Number)time_picker.CurrentMinute).IntValue(),
                                  59);
                UpdateContent(View);
            });
            // Cancel does nothing, leaving Event untouched.
            builder.SetNegativeButton(Resource.String.settings_unit_cancel_button, (sender, e) => { });
            Android.App.AlertDialog alert = builder.Create();
            alert.Show();
        }

        private void LabelStartTimeClick()
        {
            LayoutInflater factory = Activity.LayoutInflater;
            var view = factory.Inflate(Resource.Layout.time_picker, null);
            TimePicker time_picker = view.FindViewById(Resource.Id.time_picker) as TimePicker;
            time_picker.SetIs24HourView(true);
            time_picker.CurrentHour = new Java.Lang.Integer(Event.StartHour);
            time_picker.CurrentMinute = new Java.Lang.Integer(Event.StartMinute);

            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle(Resource.String.notownerride_notification_edit_change_timeFrom);
            builder.SetView(view);
            builder.SetPositiveButton(Resource.String.common_ok_button, (sender, e) =>
            {
                // Seconds are fixed at 0 so the window opens at the start of the chosen minute:
                // picking 08:15 stores 08:15:00.
                Event.SetStartTime(((Java.Lang.Number)time_picker.CurrentHour).IntValue(),
                                   ((Java.Lang.Number)time_picker.CurrentMinute).IntValue(),
                                   0);
                UpdateContent(View);
            });
            builder.SetNegativeButton(Resource.String.settings_unit_cancel_button, (sender, e) => { });
            Android.App.AlertDialog alert = builder.Create();
            alert.Show();
        }

        private void SetContent(View fragmentLayout)
        {
            // Listeners are attached once here; later redraws go through UpdateContent, which only
            // replaces text.
            TextView timeFrom = fragmentLayout.FindViewById(Resource.Id.notownerride_notification_edit_TimeFrom_value) as TextView;
            timeFrom.SetOnClickListener(this);
            TextView timeTo = fragmentLayout.FindViewById(Resource.Id.notownerride_notification_edit_TimeTo_value) as TextView;
            timeTo.SetOnClickListener(this);
            TextView alldayLabel = fragmentLayout.FindViewById(Resource.Id.speedExceeding_notification_edit_alldayLabel) as TextView;
            alldayLabel.SetOnClickListener(this);
            TextView day_value = fragmentLayout.FindViewById(Resource.Id.notownerride_notification_edit_dayOfWeek_value) as TextView;
            day_value.SetOnClickListener(this);

            timeFrom.PaintFlags = PaintFlags.UnderlineText;
            timeFrom.Text = Event.GetStartTimeString();

            timeTo.PaintFlags = PaintFlags.UnderlineText;
            timeTo.Text = Event.GetStopTimeString();

            day_value.Text = Event.GetDayDesc();

            View label_from = fragmentLayout.FindViewById(Resource.Id.notownerride_notification_edit_timeFrom_label);
            label_from.SetOnClickListener(this);

            View label_end = fragmentLayout.FindViewById(Resource.Id.notownerride_notification_edit_timeTo_label);
            label_end.SetOnClickListener(this);

            View day_label = fragmentLayout.FindViewById(Resource.Id.notownerride_notification_edit_dayOfWeek_label);
            day_label.SetOnClickListener(this);

            TextView save_label = fragmentLayout.FindViewById(Resource.Id.notownerride_notification_edit_saveLabel) as TextView;
            TextView cancel_label = fragmentLayout.FindViewById(Resource.Id.notownerride_notification_edit_cancelLabel) as TextView;

            // New Event 
            if (Event.IdEvent == 0)
            {
                // An IdEvent of 0 marks an event not yet created, so the buttons read create and
                // cancel; otherwise they keep the layout's own texts.
                save_label.SetText(Resource.String.common_create_button);
                cancel_label.SetText(Resource.String.settings_unit_cancel_button);
            }

            save_label.SetOnClickListener(this);
            cancel_label.SetOnClickListener(this);

            ComboBox = fragmentLayout.FindViewById(Resource.Id.comboBox) as VehicleComboBox;
            // Every selection copies the chosen vehicle's IdMeasureObject into the event, so
            // picking the first entry stores -1, the id given to the all-vehicles entry in
            // GetVehiclesComplete.
            ComboBox.VehicleSelected += (sender, e) =>
            {
                Event.VehicleId = ComboBox.SelectedVehicle.IdMeasureObject;
            };
            UpdateContent(fragmentLayout);
        }

        /// <summary>
        /// Rereads the times and the day from Event and writes them into the text views found under
        /// the given root. It touches no listeners or paint flags, so it can run after every
        /// dialog.
        /// </summary>
        protected void UpdateContent(View fragmentLayout)
        {
            TextView timeFrom = fragmentLayout.FindViewById(Resource.Id.notownerride_notification_edit_TimeFrom_value) as TextView;
            TextView timeTo = fragmentLayout.FindViewById(Resource.Id.notownerride_notification_edit_TimeTo_value) as TextView;

            TextView day_value = fragmentLayout.FindViewById(Resource.Id.notownerride_notification_edit_dayOfWeek_value) as TextView;

            timeFrom.Text = Event.GetStartTimeString();
            timeTo.Text = Event.GetStopTimeString();

            day_value.Text = Event.GetDayDesc();
        }


        /// <summary>
        /// Shows the busy indicator before the asynchronous cache request; GetVehiclesComplete
        /// hides it.
        /// </summary>
        private void GetVehicles()
        {
            (Activity as MainActivity).ShowIndicator();
            CacheMgr.GetVehiclesAsync(GetVehiclesComplete);
        }

        private void GetVehiclesComplete(Request request)
        {
            // The result is handled through RunSafeOnUiThread because every branch touches views
            // or shows dialogs.
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest rqs = (CacheRequest)request;
                // Timeout is checked before the result code. Both failure branches offer a retry
                // that calls GetVehicles again, which starts a fresh request.
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => GetVehicles(), null);
                }
                else if (request.ResultCode == Autolog.Requests.ResultCodes.OK)
                {
                    var result = (CObjVehicles)rqs.RequestReply;
                    // An entry with id -1 is prepended at index 0 to stand for all vehicles;
                    // Initialize then preselects the entry that matches Event.VehicleId.
                    result.Vehicles.Insert(0, new Vehicle() { IdMeasureObject = -1, UniqName = "Wszystkie pojazdy" });
                    ComboBox.Initialize(result.Vehicles, Event.VehicleId);
                }
                else
                {
                    (Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), () => GetVehicles(), null);
                }
                (Activity as MainActivity).HideIndicator();
            });
        }
    }
}
