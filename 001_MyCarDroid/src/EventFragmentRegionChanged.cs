/*
 * Edits a region-changed notification, for entering or leaving depending on the event's Enter
 * flag, and defines that event type. The fragment shows the region name as an underlined label;
 * tapping the label or its button opens a text dialog. The dialog validates the name, stores it in
 * the shared Event, and UpdateContent then refreshes the label. Save runs its own name check
 * before handing the event to the inherited save handler, and OnResume loads the vehicle list into
 * the combo box.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.OS;
using MyCar.Droid.Extensions;
using static MyCar.Droid.ArrayAdapterWirthItem;
using Alfa.DataTypes;
using DataObjects;
using AppsLibrary;
using TTools.Log;
using AppsLibrary.Cache;

namespace MyCar.Droid
{
	public class EventFragmentRegionChanged : EventFragment, View.IOnClickListener
    {
        /// <summary>
        /// Kept as a field because UpdateContent writes to it directly instead of searching a view.
        /// </summary>
        TextView label_area_name;
        VehicleComboBox ComboBox;
        /// <summary>
        /// Static and shared by all instances; the event-taking constructor sets it, and
        /// GetEditFragment on EventRegionChanged passes itself in.
        /// </summary>
        private static EventRegionChanged Event;

        /// <summary>
        /// Does not touch Event, so a fragment created this way reuses the last stored event.
        /// </summary>
        public EventFragmentRegionChanged() { }
        public EventFragmentRegionChanged( EventRegionChanged leaveArea ) { Event = leaveArea; }

        public override View OnCreateView( LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState ) {
            View fragmentLayout = inflater.Inflate( Resource.Layout.leave_area_notification_edit, container, false );
            if (Event != null) SetContent( fragmentLayout );

            return fragmentLayout;
        }

        public override void OnResume()
        {
            base.OnResume();
            if (Event != null) GetVehicles();
        }

        public void OnClick( View v ) {
            switch (v.Id) {
                case Resource.Id.leave_area_notification_edit_saveLabel: {
                    // Save goes through the local overload below, which checks the region name
                    // first.
                    BtnSaveClick(  );
                    break;
                }

                case Resource.Id.leave_area_notification_edit_cancelLabel: {
                    BtnCancelClick( Event );
                    break;
                }

                // The area label and the area button both open the name dialog.
                case Resource.Id.leave_area_notification_edit_area_label: {
                    BtnAreaClick(  );
                    break;
                }

                case Resource.Id.leave_area_notification_edit_area_button: {
                    BtnAreaClick(  );
                    break;
                }
            }
        }

        void BtnSaveClick() {
            // A null or empty name blocks saving with a message; only a named region reaches the
            // inherited handler.
            if (Event.RegionName == null || Event.RegionName.Equals( "" )) {
                MessageCenter.ShowMessage( Activity, "Podaj nazwę miejscowości" );
                return;
            }

            BtnSaveClick( Event );
        }

        void BtnAreaClick() {
            LayoutInflater factory = Activity.LayoutInflater;
            var view = factory.Inflate( Resource.Layout.input_label_popup, null );
            EditText label_number = view.FindViewById( Resource.Id.input_label_popup_edit ) as EditText;
            // Text input that capitalises the first letter, with a hint asking for the area.
            label_number.InputType = InputTypes.TextFlagCapSentences;
            label_number.SetHint( Resource.String.leave_area_notification_edit_area_type );

            // Prefills the current name so editing starts from it.
            if (Event.RegionName != null) {
                label_number.Text = Event.RegionName;
            }

            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder( Activity );
            builder.SetTitle( Resource.String.notification_events_hint );
            builder.SetView( view );
            builder.SetPositiveButton( Resource.String.common_ok_button, (sender, e) => {
                // The trimmed name must have at least two characters: " A " trims to one character
                // and is rejected with the message, while "Ab" is stored.
                string name = label_number.Text.Trim();
                if (name != null && !name.Equals( "" ) && name.Length > 1) {
                    Event.RegionName = name.Trim();
                    UpdateContent( View );
                }
                else {
                    MessageCenter.ShowMessage( Activity, "Podaj nazwę miejscowości" );
                }
            } );

            builder.SetNegativeButton( Resource.String.settings_unit_cancel_button, (sender, e) => { } );
            Android.App.AlertDialog alert = builder.Create();
            alert.Show();
        }


        void SetContent( View fragmentLayout ) {
            TextView label_notification_name = fragmentLayout.FindViewById( Resource.Id.leave_area_notification_edit_name_text ) as TextView;
            // GetEventName returns a string resource id, chosen by the Enter flag between the
            // enter-area and leave-area names.
            label_notification_name.SetText( Event.GetEventName() );

            label_area_name = fragmentLayout.FindViewById( Resource.Id.leave_area_notification_edit_area_label ) as TextView;
            label_area_name.PaintFlags = PaintFlags.UnderlineText;
            // With no name yet, the label shows the hint text instead.
            if (Event.RegionName != null && !Event.RegionName.Equals( "" )) {
                label_area_name.Text = Event.RegionName;
            }
            else {
                label_area_name.Text = GetString(Resource.String.notification_events_hint);
            }
            label_area_name.SetOnClickListener( this );            
            View label_poi_button = fragmentLayout.FindViewById( Resource.Id.leave_area_notification_edit_area_button );
            label_poi_button.SetOnClickListener( this );            

            TextView label_save = fragmentLayout.FindViewById( Resource.Id.leave_area_notification_edit_saveLabel ) as TextView;
            TextView label_cancel = fragmentLayout.FindViewById( Resource.Id.leave_area_notification_edit_cancelLabel ) as TextView;

            // New Event 
			if (Event.IdEvent == 0) {
				label_save.SetText( Resource.String.common_create_button );
				label_cancel.SetText( Resource.String.settings_unit_cancel_button );
			}

			label_save.SetOnClickListener( this );
			label_cancel.SetOnClickListener( this );

            ComboBox = fragmentLayout.FindViewById(Resource.Id.comboBox) as VehicleComboBox;
            // Copies the chosen vehicle's id into VehicleID, so the all-vehicles entry stores -1.
            ComboBox.VehicleSelected += (sender, e) =>
            {
                Event.VehicleID = ComboBox.SelectedVehicle.IdMeasureObject;
            };
            UpdateContent(fragmentLayout);
        }

        /// <summary>
        /// Overwrites the label only when a name is set, so the hint placed by SetContent stays
        /// until the first valid name.
        /// </summary>
        private void UpdateContent(View fragmentLayout)
        {
            if (Event.RegionName != null && !Event.RegionName.Equals(""))
            {
                label_area_name.Text = Event.RegionName;
            }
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
                // Timeout and non-OK codes both offer a retry that issues a new GetVehicles
                // request; the indicator is hidden after every branch.
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => GetVehicles(), null);
                }
                else if (request.ResultCode == Autolog.Requests.ResultCodes.OK)
                {
                    var result = (CObjVehicles)rqs.RequestReply;
                    // The -1 entry at index 0 stands for all vehicles; Initialize preselects the
                    // entry that matches Event.VehicleID.
                    result.Vehicles.Insert(0, new Vehicle() { IdMeasureObject = -1, UniqName = "Wszystkie pojazdy" });
                    ComboBox.Initialize(result.Vehicles, Event.VehicleID);
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), () => GetVehicles(), null);
                }
                (Activity as MainActivity).HideIndicator();
            });
        }
    }

    /// <summary>
    /// One event type for both entering and leaving a region; Enter decides which, and the
    /// constructor sets Type to RegionChanged.
    /// </summary>
    public class EventRegionChanged : Event {
        public string NOTIFICATION_NAME = "Wyjazd z obszaru przez \"nie właściciela\"";
        public string RegionName;
        public bool Enter;
        public int VehicleID;
        /// <summary>
        /// The region type defaults to a locality.
        /// </summary>
        public ERegionType RegionType = ERegionType.RgnLocality;
        public string AltMobile = "";

        public EventRegionChanged(bool enter) {
            Enter = enter;
            Type = TriggerType.RegionChanged;
        }

        /// <summary>
        /// The description is just the region name, which is null until one is set.
        /// </summary>
        public override string GetEventDesc() {
            return RegionName;
        }

        public override int GetEventName() {
            return Enter ? Resource.String.notification_enter_area_name : Resource.String.notification_leave_area_name;
        }

        /// <summary>
        /// Returns a new editor, which also replaces the static event shared by all
        /// EventFragmentRegionChanged instances.
        /// </summary>
        public override Fragment GetEditFragment() {
            
            return new EventFragmentRegionChanged(this);
        }
    }
}
