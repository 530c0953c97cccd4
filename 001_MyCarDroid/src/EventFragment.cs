/*
 * Hosts the editing screen for a notification rule, where an event from the list is turned into a
 * typed Trigger and sent to CacheMgr to be added, changed or deleted. EventFragment holds the
 * shared save, cancel and completion logic. Subclasses such as EventFragmentDisconnected inflate a
 * layout and wire its buttons to BtnSaveClick and BtnCancelClick. Each cache call first shows the
 * activity's busy indicator and passes ChangeTriggerComplete, which hides it and then either
 * returns to the previous screen or shows the translated result code. An IdEvent of 0 marks an
 * event that has not been stored yet.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AppsLibrary.Cache;
using AppsLibrary;
using DataObjects;
using System.Collections.Generic;
using TTools.Log;


namespace MyCar.Droid
{
    public class EventFragment : BaseFragment
    {
        /// <summary>
        /// Read from the cache once, when the fragment instance is constructed.
        /// </summary>
        List<Trigger> TriggersList = CacheMgr.GetTriggers().Trigers;


        /// <summary>
        /// Title text that every subclass inherits unless it overrides it.
        /// </summary>
        public override string Name { get; set; } = "Edycja powiadomienia";

        /// <summary>
        /// Builds the trigger with GetTrigger and chooses the cache call by IdEvent: 0 means the
        /// event was never stored, so it is added, and any other id changes the stored trigger. The
        /// indicator shown here is hidden again in ChangeTriggerComplete.
        /// </summary>
        protected void BtnSaveClick(Event ev)
        {
            (Activity as MainActivity).ShowIndicator();
            if (ev.IdEvent == 0)
            {
                CacheMgr.AddTriggerAsync(GetTrigger(ev), ChangeTriggerComplete);
            }
            else
            {
                CacheMgr.ModTriggerAsync(GetTrigger(ev), ChangeTriggerComplete);
            }
        }

        /// <summary>
        /// For a stored event the cancel button deletes its trigger; ev.GetTrigger() copies IdEvent
        /// into IdTrigger, so the id sent is the event's own id. A new event has nothing to delete,
        /// so the screen is simply closed.
        /// </summary>
        protected void BtnCancelClick(Event ev)
        {
            (Activity as MainActivity).ShowIndicator();

            if (ev.IdEvent != 0)
            {
                CacheMgr.DelTriggerAsync(ev.GetTrigger().IdTrigger, ChangeTriggerComplete);
            }
            else
            {
                Activity.OnBackPressed();
            }
        }


        /// <summary>
        /// Completion callback shared by add, modify and delete, with its UI work marshalled
        /// through RunSafeOnUiThread. Only a Success result code leaves the screen. Any other code
        /// is shown to the user as the code's name run through Translate, and the screen stays open
        /// so the action can be repeated.
        /// </summary>
        void ChangeTriggerComplete(Request request)
        {
            Activity.RunSafeOnUiThread(delegate
            {
                (Activity as MainActivity).HideIndicator();
                if (request.ResultCode == Autolog.Requests.ResultCodes.Success)
                {
                    Activity.OnBackPressed();
                }
                else
                {
                    MessageCenter.ShowMessage(Activity, request.ResultCode.ToString().Translate(Activity));
                }
            });
        }

        /// <summary>
        /// Maps an event to the Trigger subclass that matches ev.Type, copying the shared fields
        /// and the type-specific parameters; Notify is the inverse of IsAlarm. It is the reverse of
        /// EventFactory.CreateEventFromTrigger. The casts assume ev.Type agrees with ev's runtime
        /// class. Types without a case return null.
        /// </summary>
        private Trigger GetTrigger(Event ev)
        {
            Trigger t = null;
            switch (ev.Type)
            {
                case TriggerType.DeviceDisconnect:
                    t = new TriggerDeviceDisconnect();
                    t.IdTrigger = ev.IdEvent;
                    t.Active = ev.IsActive;
                    t.Notify = !ev.IsAlarm;
                    t.Type = TriggerType.DeviceDisconnect;
                    return t;

                case TriggerType.GPSLost:
                    t = new TriggerLossGPS();
                    t.IdTrigger = ev.IdEvent;
                    t.Active = ev.IsActive;
                    t.Notify = !ev.IsAlarm;
                    t.Type = TriggerType.GPSLost;
                    return t;

                case TriggerType.TowageCar:
                    t = new TriggerTowageCar();
                    t.IdTrigger = ev.IdEvent;
                    t.Active = ev.IsActive;
                    t.Notify = !ev.IsAlarm;
                    t.Type = TriggerType.TowageCar;
                    return t;

                case TriggerType.LowVoltage:
                    EventVoltageDrop vol = (EventVoltageDrop)ev;
                    TriggerVoltageLow tri1 = new TriggerVoltageLow();
                    tri1.IdTrigger = ev.IdEvent;
                    tri1.Active = ev.IsActive;
                    tri1.Notify = !ev.IsAlarm;
                    tri1.Type = TriggerType.LowVoltage;
                    tri1.Params.MinVoltage = vol.Voltage;
                    tri1.Params.VehicleID = vol.VehicleId;
                    return tri1;

                case TriggerType.SpeedExceed:
                    TriggerSpeedExceedXX tri2 = new TriggerSpeedExceedXX();
                    tri2.IdTrigger = ev.IdEvent;
                    tri2.Active = ev.IsActive;
                    tri2.Notify = !ev.IsAlarm;
                    tri2.Type = TriggerType.SpeedExceed;
                    EventSpeedExceeding speed = (EventSpeedExceeding)ev;
                    tri2.Params.SpeedLimit = speed.Speed;
                    tri2.Params.VehicleID = speed.VehicleId;
                    return tri2;

                case TriggerType.SpeedLimitExceed:
                    TriggerSpeedLimitExceed tri3 = new TriggerSpeedLimitExceed();
                    tri3.IdTrigger = ev.IdEvent;
                    tri3.Active = ev.IsActive;
                    tri3.Notify = !ev.IsAlarm;
                    tri3.Type = TriggerType.SpeedLimitExceed;
                    // The threshold comes from the event's class: EventSpeedExceeding20 gives 20,
                    // and any other event here is treated as EventSpeedExceeding50 and gives 50,
                    // which matches how EventFactory picks the class from the threshold.
                    if (ev is EventSpeedExceeding20)
                    {
                        tri3.Params.SpeedTreshold = 20;
                        tri3.Params.PersonID = (ev as EventSpeedExceeding20).Person.IdPerson;
                    }
                    else
                    {
                        tri3.Params.SpeedTreshold = 50;
                        tri3.Params.PersonID = (ev as EventSpeedExceeding50).Person.IdPerson;
                    }
                    return tri3;

                case TriggerType.EntryArea:
                    TriggerEntryArea tri4 = new TriggerEntryArea();
                    tri4.IdTrigger = ev.IdEvent;
                    tri4.Active = ev.IsActive;
                    tri4.Notify = !ev.IsAlarm;
                    tri4.Type = TriggerType.EntryArea;
                    EventEnterArea enter = (ev as EventEnterArea);
                    tri4.Params.AreaID = enter.Area.IdArea;
                    tri4.Params.PersonID = enter.Person.IdPerson;
                    return tri4;

                case TriggerType.StartCar:
                    TriggerStartCar tri5 = new TriggerStartCar();
                    tri5.IdTrigger = ev.IdEvent;
                    tri5.Active = ev.IsActive;
                    tri5.Notify = !ev.IsAlarm;
                    tri5.Type = TriggerType.StartCar;
                    EventNotOwnerRide start = (ev as EventNotOwnerRide);
                    tri5.Params.DayOption = start.DayOption;
                    // Times are sent as seconds since midnight; the defaults 8:00:00 and 15:59:59
                    // become 28800 and 54000 + 3540 + 59 = 57599.
                    tri5.Params.TimeStart = (start.StartHour * 3600) + (start.StartMinute * 60) + (start.StartSecond);
                    tri5.Params.TimeStop = (start.StopHour * 3600) + (start.StopMinute * 60) + (start.StopSecond);
                    tri5.Params.VehicleID = start.VehicleId;
                    return tri5;

                case TriggerType.RegionChange:
                    TriggerRegionChange trRegion = new TriggerRegionChange();
                    EventRegionChanged ev4 = (EventRegionChanged)ev;

                    trRegion.IdTrigger = ev.IdEvent;
                    trRegion.Active = ev.IsActive;
                    trRegion.Notify = !ev.IsAlarm;
                    trRegion.Type = TriggerType.RegionChange;
                    // Region parameters live in Param, while the other trigger types use Params.
                    trRegion.Param.Enter = ev4.Enter;
                    trRegion.Param.Name = ev4.RegionName;
                    trRegion.Param.RegionType = ev4.RegionType;
                    trRegion.Param.VehicleID = ev4.VehicleID;
                    trRegion.Param.AltMobile = ev4.AltMobile;
                    return trRegion;
                default:
                    return null;
            }
        }

        public Activity GetActivity()
        {
            return Activity;
        }
    }

    public class EventFragmentDisconnected : EventFragment
    {
        /// <summary>
        /// Static, so all instances share it: the parameterless constructor leaves whatever event
        /// the last instance built with an event stored here.
        /// </summary>
        private static EventDisconnected Event;



        public EventFragmentDisconnected()
        {

        }

        public EventFragmentDisconnected(EventDisconnected disconnected)
        {
            Event = disconnected;
        }



        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.event_disconnect, container, false);
            SetContent(v);
            return v;
        }

        /// <summary>
        /// Finds both buttons by id and wires them. With no event, saving is disabled and cancel
        /// only goes back. For a new event (IdEvent 0) the labels become add and cancel, while a
        /// stored event keeps the layout's own labels. The handlers read the static Event when the
        /// click happens.
        /// </summary>
        private void SetContent(View fragmentLayout)
        {
            TextView btnSave = (TextView)fragmentLayout.FindViewById(Resource.Id.btnSave);
            TextView btnCancel = (TextView)fragmentLayout.FindViewById(Resource.Id.btnCancel);

            if (Event == null)
            {
                btnSave.Enabled = false;
                btnCancel.Click += (sender, e) => Activity.OnBackPressed();
                return;
            }

            if (Event.IdEvent == 0)
            {
                btnSave.SetText(Resource.String.add);
                btnCancel.SetText(Resource.String.cancel);
            }

            btnSave.Click += (sender, e) =>
            {
                BtnSaveClick(Event);
            };

            btnCancel.Click += (sender, e) =>
            {
                BtnCancelClick(Event);
            };
        }
    }

}
