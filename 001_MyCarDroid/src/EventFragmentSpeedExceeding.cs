/*
 * Edits a speed-exceeding notification whose only setting of its own is the speed limit in km/h,
 * alongside the vehicle choice. Tapping the underlined speed opens a numeric dialog limited to
 * three characters. Accepting it stores the value in the shared Event, redraws the label and
 * immediately runs the save check. That check refuses limits of 30 or less with an info message
 * and otherwise passes the event to the inherited save handler. Vehicles are fetched into the
 * combo box on each resume.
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
	public class EventFragmentSpeedExceeding : EventFragment, View.IOnClickListener
	{
        VehicleComboBox ComboBox;
        /// <summary>
        /// Static, shared by all instances and set only by the event-taking constructor.
        /// </summary>
        private static EventSpeedExceeding Event;

        public EventFragmentSpeedExceeding() { }

        public EventFragmentSpeedExceeding(EventSpeedExceeding speedExceeding) { Event = speedExceeding; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View fragmentLayout = inflater.Inflate(Resource.Layout.speed_exceeding_notification_edit, container, false);
            if (Event != null) SetContent(fragmentLayout);
            return fragmentLayout;
        }

        public override void OnResume()
        {
            base.OnResume();
            if (Event != null) GetVehicles();
        }

        public void OnClick( View v ) {
			switch (v.Id) {
				case Resource.Id.speedExceeding_notification_edit_saveLabel: {
					// The save button and the speed dialog both go through the same limit check.
					BtnSaveClick();

					break;
				}

				case Resource.Id.speedExceeding_notification_edit_cancelLabel: {
					BtnCancelClick( Event );
					break;
				}
                
                case Resource.Id.speedExceeding_notification_edit_name_value: {
                    BtnSpeedClick();
                    break;
                }
            }
        }

        private void BtnSaveClick() {
            // Limits of 30 km/h or less are rejected: 30 shows the message, while 31 is saved.
            if (Event.Speed <= 30) {
                MessageCenter.ShowMessage(Activity, Resource.String.notification_speed_limit_info);
            } else {
                BtnSaveClick(Event);
            }
        }

        void BtnSpeedClick() {
            LayoutInflater factory = Activity.LayoutInflater;
            var view = factory.Inflate(Resource.Layout.input_label_popup, null);

            // Wymuszenie przyjmowania tylko liczb
            EditText label_number = view.FindViewById( Resource.Id.input_label_popup_edit ) as EditText;
            // Requests a number keyboard for the limit.
            label_number.InputType = InputTypes.ClassNumber;
            label_number.SetHint(Resource.String.notification_edit_popup_speed);
            label_number.Text = Event.Speed.ToString();

            // Stwórz filtr ograczaący do 3 cyfr
            IInputFilter[] filterArray = new IInputFilter[1];
            // Caps the text at three characters, so the largest limit that can be typed is 999.
            filterArray[0] = new InputFilterLengthFilter(3);
            label_number.SetFilters(filterArray);

            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder( Activity );
            builder.SetTitle(Resource.String.notification_edit_speed_limit);
            builder.SetView(view);
            builder.SetPositiveButton(Resource.String.common_ok_button, (sender, e) => {
                string number = label_number.Text;
                // Empty input closes the dialog with Speed unchanged.
                if (number != null && !number.Equals( "" )) {
                    Event.Speed = int.Parse( number );
                    UpdateContent( View );
                    // Runs the save check right away, so accepting the dialog both edits the event
                    // and tries to save it.
                    BtnSaveClick();
                }
            } );
            builder.SetNegativeButton(Resource.String.settings_unit_cancel_button, (sender, e) => { } );
            Android.App.AlertDialog alert = builder.Create();
            alert.Show();
        }

        void SetContent( View fragmentLayout ) {
            TextView speed_value = fragmentLayout.FindViewById(Resource.Id.speedExceeding_notification_edit_name_value) as TextView;
            speed_value.PaintFlags = PaintFlags.UnderlineText;
            speed_value.Text = Event.Speed + " km/h";

            // The speed value view also serves as the button; the same id is looked up again here.
            View button_speed = fragmentLayout.FindViewById(Resource.Id.speedExceeding_notification_edit_name_value);
            button_speed.SetOnClickListener(this);

            TextView save_label = fragmentLayout.FindViewById(Resource.Id.speedExceeding_notification_edit_saveLabel) as TextView;
            TextView cancel_label = fragmentLayout.FindViewById(Resource.Id.speedExceeding_notification_edit_cancelLabel) as TextView;
            
            // New Event 
			if (Event.IdEvent == 0) {
				save_label.SetText(Resource.String.common_create_button);
				cancel_label.SetText(Resource.String.settings_unit_cancel_button);
			}

			save_label.SetOnClickListener(this);
			cancel_label.SetOnClickListener(this);

            ComboBox = fragmentLayout.FindViewById(Resource.Id.comboBox) as VehicleComboBox;
            ComboBox.VehicleSelected += (sender, e) =>
			{
                Event.VehicleId = ComboBox.SelectedVehicle.IdMeasureObject;
            };
            UpdateContent(fragmentLayout);
        }

        /// <summary>
        /// Redraws only the speed text, with the km/h suffix.
        /// </summary>
        private void UpdateContent(View fragmentLayout)
        {
            TextView speed_value = fragmentLayout.FindViewById(Resource.Id.speedExceeding_notification_edit_name_value) as TextView;
            speed_value.Text = Event.Speed + " km/h";
        }

        private void GetVehicles()
        {
            (Activity as MainActivity).ShowIndicator();
            CacheMgr.GetVehiclesAsync(GetVehiclesComplete);
        }

        private void GetVehiclesComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest rqs = (CacheRequest)request;
                // Timeout and other failures offer a retry that calls GetVehicles again; the
                // indicator is hidden after every branch.
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
                    (Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => GetVehicles(), null);
                }
                else if (request.ResultCode == Autolog.Requests.ResultCodes.OK)
                {
                    var result = (CObjVehicles)rqs.RequestReply;
                    // Prepends the -1 all-vehicles entry and preselects the event's VehicleId.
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
