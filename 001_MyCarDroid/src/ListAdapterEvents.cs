/*
 * Shows the user's notification rules in a list and defines the event model behind them.
 * ListAdapterEvents keeps the full list plus a filtered copy, and every row lookup uses the copy.
 * PerformSearch rebuilds the copy, tapping a row's type icon switches the rule between alarm and
 * notification through CacheMgr, and ShowAvailableEventsListDialog opens the edit fragment for a
 * new event. Event is the abstract base that each rule type extends with its name resource,
 * description and edit fragment. EventFactory turns cache Triggers into Events, the reverse of
 * EventFragment.GetTrigger, and throughout IsAlarm is kept as the inverse of the trigger's Notify
 * flag.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using static AppsLibrary.Request;
using Autolog.Requests;
using DataObjects;
using System;
using System.Collections.Generic;

namespace MyCar.Droid
{
    /// <summary>
    /// Adapter whose position-based members (indexer, Count, GetView) all read the filtered list,
    /// so positions refer to what is currently shown and not to the source list.
    /// </summary>
    public class ListAdapterEvents : BaseAdapter<Event>
    {
        Context mContext;
        List<Event> mData;
        /// <summary>
        /// Rows currently shown; starts as a copy of mData and is rebuilt by PerformSearch, while
        /// mData itself is never changed here.
        /// </summary>
        List<Event> mFilteredData = new List<Event>();
        /// <summary>
        /// The event whose alarm/notification mode is being changed. It is set on each icon tap and
        /// read again when the request completes or is retried, so a later tap replaces it.
        /// </summary>
        private Event EditedEvent;
        /// <summary>
        /// Row height in pixels; -1 means not yet computed, and it is computed only once.
        /// </summary>
        private int ItemHeight = -1;

        /// <summary>
        /// Keeps a reference to the caller's list as the search source and starts with every item
        /// visible.
        /// </summary>
        public ListAdapterEvents(Context ctx, List<Event> data)
            : base()
        {
            mContext = ctx;
            mData = data;

            foreach (var item in mData)
            {
                mFilteredData.Add(item);
            }
        }

        public override Event this[int index]
        {
            get { return mFilteredData[index]; }
        }

        public override int Count
        {
            // Returns 0 if the filtered list were null, although the field is always initialized
            // here.
            get { return mFilteredData?.Count ?? 0; }
        }

        /// <summary>
        /// Uses the event's id as the row id, so unsaved events (IdEvent 0) all share id 0.
        /// </summary>
        public override long GetItemId(int position)
        {
            Event not = this[position];
            return not != null ? not.IdEvent : 0;

        }

        /// <summary>
        /// Standard row recycling: a new row is inflated and its views cached in a ViewHolder
        /// stored in Tag, and a recycled row reuses that holder. Every visible field is then reset
        /// for the event at this position, because a recycled row still shows its previous event.
        /// </summary>
        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            ViewHolder holder;

            Event not;

            if (convertView == null)
            {
                LayoutInflater inflater = (LayoutInflater)this.mContext.GetSystemService(Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.event_list_item, parent, false);
                // Sized so five rows fill the parent, measured the first time a row is inflated;
                // for example a 1000 px tall list gives 200 px rows. Later rows reuse this value
                // even if the parent's height changes.
                if (ItemHeight == -1)
                {
                    ItemHeight = parent.MeasuredHeight / 5;
                }
                convertView.LayoutParameters.Height = ItemHeight;

                holder = new ViewHolder();
                holder.Name = convertView.FindViewById<TextView>(Resource.Id.not_name);
                holder.Desc = convertView.FindViewById<TextView>(Resource.Id.not_desc);
                holder.Vehicle = convertView.FindViewById<TextView>(Resource.Id.vehicle);
                holder.Type = convertView.FindViewById<ImageView>(Resource.Id.type);
                holder.Edit = convertView.FindViewById(Resource.Id.edittcar);

                // Attached once per inflated row, not on each bind. It reads holder.Notification
                // at click time, so a recycled row acts on the event it currently shows.
                holder.Type.Click += (sender,e) => {
                    EditedEvent = holder.Notification;
                    ChangeAlarmNotify();
                };
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }
            // Alternating backgrounds by position: even rows light, odd rows dark.
            if (position % 2 == 0)
            {
                convertView.SetBackgroundResource(Resource.Color.background_light);
            }
            else
            {
                convertView.SetBackgroundResource(Resource.Color.background_dark);
            }
            // fill in your items
            not = mFilteredData[position];
            holder.Notification = not;
            holder.Name.SetText(not.GetEventName());
            // A null description hides the line. An empty string, as EventDisconnected returns,
            // still counts as present and keeps it visible.
            if (not.GetEventDesc() != null)
            {
                holder.Desc.Visibility = ViewStates.Visible;
                holder.Desc.Text = not.GetEventDesc();
            }
            else
            {
                holder.Desc.Visibility = ViewStates.Gone;
            }
            holder.Vehicle.Visibility = ViewStates.Visible;
            // Only event types that carry a vehicle id show the vehicle line; all others hide it.
            // Each case casts to the class that type is built with.
            switch (not.Type)
            {
                case TriggerType.RegionChange:
                    holder.Vehicle.Text = ((EventRegionChanged)not).VehicleID.GetVehicleName();
                    break;

                case TriggerType.LowVoltage:
                    holder.Vehicle.Text = ((EventVoltageDrop)not).VehicleId.GetVehicleName();
                    break;

                case TriggerType.SpeedExceed:
                    // Pattern match instead of a cast: the text is set only when the event really
                    // is an EventSpeedExceeding.
                    if (not is EventSpeedExceeding speedExceeding)
                    {
                        holder.Vehicle.Text = speedExceeding.VehicleId.GetVehicleName();
                    }
                    break;

                case TriggerType.StartCar:
                    holder.Vehicle.Text = ((EventNotOwnerRide)not).VehicleId.GetVehicleName();
                    break;

                default:
                    holder.Vehicle.Visibility = ViewStates.Gone;
                    break;
            }
            // The icon reflects the current mode and is also the control that switches it.
            holder.Type.SetImageResource(not.IsAlarm ? Resource.Drawable.alarmButton : Resource.Drawable.notificationButton);

            return convertView;
        }

        /// <summary>
        /// Requests the opposite of the current mode: an alarm asks for Notify = true, which turns
        /// it into a notification, and a notification asks for Notify = false. IsAlarm is left
        /// unchanged until the request succeeds.
        /// </summary>
        private void ChangeAlarmNotify()
        {
            ChangeTriggerNotifyRequest changeNotify = new ChangeTriggerNotifyRequest();
            if(EditedEvent.IsAlarm)
            {
                changeNotify.Notify = true;
            }else
            {
                changeNotify.Notify = false;
            }
            changeNotify.IdTrigger = EditedEvent.IdEvent;
            (mContext as MainActivity).ShowIndicator();
            CacheMgr.ChangeTriggerNotifyAsync(changeNotify, ChangeTriggerNotifyComplete);
        }


        /// <summary>
        /// Completion for ChangeAlarmNotify, run on the UI thread. It assumes the request passed
        /// back is a CacheRequest whose RequestParams is the ChangeTriggerNotifyRequest that was
        /// sent.
        /// </summary>
        void ChangeTriggerNotifyComplete(Request request)
        {
            ((Activity)mContext).RunSafeOnUiThread(delegate
            {
                (mContext as MainActivity).HideIndicator();

                CacheRequest cacheRequest = (CacheRequest)request;
                // Timeouts are logged and offered for retry. The retry calls ChangeAlarmNotify
                // again, which rebuilds the request from EditedEvent's current state.
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.WARNING);
                    MessageCenter.ShowTryAgainMessage(mContext, request.RequestResult.ToString(), ChangeAlarmNotify, null);
                }
                else if (request.ResultCode == ResultCodes.Success)
                {
                    // The mode applied is taken from the parameters sent, not from EditedEvent, so
                    // the message and the local flag match what the server accepted.
                    ChangeTriggerNotifyRequest ReqParam = (ChangeTriggerNotifyRequest)cacheRequest.RequestParams;
                    if(ReqParam.Notify == true)
                    MessageCenter.ShowMessage(mContext, "Zmieniono na powiadomienie. \n SMS nie będzie wysyłany.");
                    else
                        MessageCenter.ShowMessage(mContext, "Zmieniono na alarm. \n Włączono wysyłanie SMS.");
                    // Only now is the local flag flipped, keeping IsAlarm the inverse of Notify;
                    // NotifyDataSetChanged then redraws the icon.
                    EditedEvent.IsAlarm = !ReqParam.Notify;
                    NotifyDataSetChanged();
                }
                else
                {
                    // Any other failure offers the same retry as a timeout, labelled with the
                    // request result.
                    MessageCenter.ShowTryAgainMessage(mContext, request.RequestResult.ToString(), ChangeAlarmNotify, null);
                }
            });
        }

        /// <summary>
        /// Case-insensitive substring match against each event's localized name, rebuilt from the
        /// full list each time. An empty constraint therefore shows every event again.
        /// </summary>
        public void PerformSearch(string constraint)
        {
            mFilteredData.Clear();
            foreach (var item in mData)
            {
                // GetEventName returns a string resource id, so the text searched is the
                // translated name and not the class name.
                var contents = mContext.GetString(item.GetEventName());
                if (contents.ToLower().Contains(constraint.ToString().ToLower()))
                {
                    mFilteredData.Add(item);
                }
            }

            NotifyDataSetChanged();
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        /// <summary>
        /// Lets the user pick a rule type and opens its edit fragment with a new event whose
        /// IdEvent is 0, so saving there adds a trigger. The visible labels come from the
        /// events_list array.
        /// </summary>
        public void ShowAvailableEventsListDialog()
        {
            var alertDialog = new Android.App.AlertDialog.Builder(mContext);

            Dictionary<int, string> eventsList = new Dictionary<int, string>();
            String[] items = mContext.Resources.GetStringArray(Resource.Array.events_list);

            for (int i = 0; i < items.Length; i++)
            {
                eventsList.Add(i, items[i]);
            }
            List<int> keyList = new List<int>(eventsList.Keys);
            alertDialog.SetTitle(Resource.String.new_event);
            alertDialog.SetItems(items, (sender, e) =>
            {
                // The case numbers are tied to the item order of the events_list array. Reordering
                // that array without changing these cases would open the wrong editor, and
                // positions beyond 10 do nothing.
                switch (keyList[e.Which])
                {
                    case 0:
                        ((MainActivity)mContext).ReplaceFragment(new EventFragmentNotOwnerRide(new EventNotOwnerRide()), true, true);
                        break;
                    case 1:
                        ((MainActivity)mContext).ReplaceFragment(new EventFragmentRegionChanged(new EventRegionChanged(true)), true, true);
                        break;
                    case 2:
                        ((MainActivity)mContext).ReplaceFragment(new EventFragmentRegionChanged(new EventRegionChanged(false)), true, true);
                        break;
                    case 3:
                        ((MainActivity)mContext).ReplaceFragment(new EventFragmentSpeedsExceeding20(new EventSpeedExceeding20(0)), true, true);
                        break;
                    case 4:
                        ((MainActivity)mContext).ReplaceFragment(new EventFragmentSpeedsExceeding50(new EventSpeedExceeding50(0)), true, true);
                        break;
                    case 5:
                        ((MainActivity)mContext).ReplaceFragment(new EventFragmentSpeedExceeding(new EventSpeedExceeding()), true, true);
                        break;
                    case 6:
                        ((MainActivity)mContext).ReplaceFragment(new EventFragmentEnterArea(new EventEnterArea(0, 0)), true, true);
                        break;
                    case 7:
                        ((MainActivity)mContext).ReplaceFragment(new EventFragmentVoltageDrop(new EventVoltageDrop()), true, true);
                        break;
                    case 8:
                        ((MainActivity)mContext).ReplaceFragment(new EventFragmentDisconnected(new EventDisconnected()), true, true);
                        break;
                    case 9:
                        ((MainActivity)mContext).ReplaceFragment(new EventFragmentGPSLost(new EventGPSLost()), true, true);
                        break;
                    case 10:
                        ((MainActivity)mContext).ReplaceFragment(new EventFragmentTowing(new EventTowing()), true, true);
                        break;
                    default:
                        break;
                }
            });



            alertDialog.Create();
            alertDialog.Show();
        }

        private void ItemAdd_Click(object sender, DialogClickEventArgs e)
        {
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            public TextView Name;
            public TextView Desc;
            public TextView Vehicle;
            public ImageView Type;
            public Android.Views.View Edit;
            /// <summary>
            /// The event bound to this row, read by the icon's click handler.
            /// </summary>
            public Event Notification;
            public int Position;
        }
    }

    /// <summary>
    /// Client-side form of a Trigger. IdEvent, IsActive and Type map directly, and IsAlarm is the
    /// inverse of Notify. Subclasses add their own parameters, which EventFragment.GetTrigger and
    /// EventFactory convert.
    /// </summary>
    public abstract class Event
    {
        public enum EventType
        {
            Undef = 0,
            SpeedExceeding = 1,
            SpeedExceeding20 = 2,
            SpeedExceeding50 = 3,
            VoltageDrop = 4,
            EnterArea = 5,
            NotOwnerRide = 6,
            AreaLevaeByNotOwner = 7,
            OC = 8,
            CarInspection = 9,
            LowFuelLevel = 10,
            HighTemperature = 11,
            GPSLost = 12,
            DeviceDisconnected = 14
        }

        public int IdEvent;
        /// <summary>
        /// New events start as active alarms.
        /// </summary>
        public bool IsAlarm = true;
        public bool IsActive = true;
        public TriggerType Type;
        protected string EventDesc;

        protected Event() { }

        public abstract string GetEventDesc();
        public abstract Fragment GetEditFragment();
        public abstract int GetEventName();

        /// <summary>
        /// Builds a plain Trigger with only the shared fields and no type-specific parameters.
        /// EventFragment uses it only for the id when deleting.
        /// </summary>
        public Trigger GetTrigger()
        {
            Trigger t = new Trigger(Type);
            t.Active = IsActive;
            t.IdTrigger = IdEvent;
            t.Notify = !IsAlarm;
            t.Type = Type;
            return t;
        }

        /// <summary>
        /// Copies the shared fields from a trigger; EventFactory.CreateEvent calls it after
        /// building the subclass.
        /// </summary>
        public void FromTrigger(Trigger tr)
        {
            IdEvent = tr.IdTrigger;
            IsAlarm = !tr.Notify;
            Type = tr.Type;
            IsActive = tr.Active;
        }
    }

    public class EventDisconnected : Event
    {

        public string NOTIFICATION_NAME = "Odłączenie urzązenia od zącza OBD";
        public EventDisconnected()
        {
            Type = TriggerType.DeviceDisconnect;
        }

        public override int GetEventName()
        {
            return Resource.String.device_disconnect;
        }

        /// <summary>
        /// Empty rather than null, so the list still shows the description line, empty.
        /// </summary>
        public override string GetEventDesc()
        {
            return "";
        }

        public override Fragment GetEditFragment()
        {
            return new EventFragmentDisconnected(this);
        }
    }

    public class EventEnterArea : Event
    {
        public Area Area;
        public Person Person;

        /// <summary>
        /// Sets neither Type nor Area and Person; only the two-argument constructor does.
        /// </summary>
        public EventEnterArea() { }

        /// <summary>
        /// Resolves both ids through the cache and falls back to placeholders, so GetEventDesc
        /// always has a person and an area to read. A missing person gets IdPerson -1, and a
        /// missing area is a default Area.
        /// </summary>
        public EventEnterArea(int idArea, int idPerson)
        {
            Type = TriggerType.EntryArea;
            Person = CacheMgr.GetPerson(idPerson);
            if (Person == null)
            {
                Person = new Person();
                Person.IdPerson = -1;
            }

            Area = CacheMgr.GetArea(idArea);
            if (Area == null)
            {
                Area = new Area();
            }
        }

        public override int GetEventName()
        {
            return Resource.String.event_area_entry;
        }

        public override string GetEventDesc()
        {
            return Person.GetFullName() + ": " + Area.Name;
        }

        public override Fragment GetEditFragment()
        {
            return new EventFragmentEnterArea(this);
        }

        public void FromTrigger(TriggerEntryArea tr)
        {
        }
    }

    public class EventFactory
    {

        /// <summary>
        /// Builds the subclass and then applies the shared fields through FromTrigger. Unknown
        /// trigger types give null.
        /// </summary>
        public static Event CreateEvent(Trigger tr)
        {
            Event result = CreateEventFromTrigger(tr);
            if (result == null)
            {
                return null;
            }
            result.FromTrigger(tr);
            return result;
        }

        /// <summary>
        /// Creates the Event subclass for a trigger's type and fills its type-specific fields. The
        /// LowVoltage and SpeedExceed cases leave id, alarm and active flags unset, so callers
        /// needing those for every type must go through CreateEvent.
        /// </summary>
        public static Event CreateEventFromTrigger(Trigger trigger)
        {
            Event result = null;
            switch (trigger.Type)
            {
                case TriggerType.DeviceDisconnect:
                    result = new EventDisconnected();
                    break;
                case TriggerType.EntryArea:
                    TriggerEntryArea trEntry = (TriggerEntryArea)trigger;

                    result = new EventEnterArea(trEntry.Params.AreaID, trEntry.Params.PersonID);
                    break;
                case TriggerType.GPSLost:
                    result = new EventGPSLost();
                    break;
                case TriggerType.RegionChange:
                    TriggerRegionChange trRegion = (TriggerRegionChange)trigger;

                    EventRegionChanged evRegion = new EventRegionChanged(trRegion.Param.Enter);
                    evRegion.IdEvent = trigger.IdTrigger;
                    evRegion.IsAlarm = !trigger.Notify;
                    evRegion.Type = trigger.Type;
                    evRegion.IsActive = trigger.Active;
                    evRegion.Enter = trRegion.Param.Enter;
                    evRegion.RegionName = trRegion.Param.Name;
                    evRegion.VehicleID = trRegion.Param.VehicleID;
                    evRegion.RegionType = trRegion.Param.RegionType;
                    evRegion.AltMobile = trRegion.Param.AltMobile;
                    result = evRegion;
                    break;
                case TriggerType.TowageCar:
                    result = new EventTowing();
                    break;
                case TriggerType.LowVoltage:
                    TriggerVoltageLow trVolt = (TriggerVoltageLow)trigger;

                    EventVoltageDrop evVolt = new EventVoltageDrop();
                    evVolt.Voltage = trVolt.Params.MinVoltage;
                    evVolt.VehicleId = trVolt.Params.VehicleID;
                    return evVolt;
                case TriggerType.StartCar:
                    TriggerStartCar evStartCar = (TriggerStartCar)trigger;
                    EventNotOwnerRide evNotOwner = new EventNotOwnerRide();
                    evNotOwner.IdEvent = trigger.IdTrigger;
                    evNotOwner.IsAlarm = !trigger.Notify;
                    evNotOwner.Type = trigger.Type;
                    evNotOwner.IsActive = trigger.Active;
                    evNotOwner.DayOption = evStartCar.Params.DayOption;
                    // Reverses the seconds-since-midnight encoding: 57599 gives 15 hours, 59
                    // minutes, 59 seconds. Hours is only the hours part of the TimeSpan, so a
                    // value of a full day or more would drop its days.
                    TimeSpan start = new TimeSpan(0, 0, evStartCar.Params.TimeStart);
                    evNotOwner.StartHour = start.Hours;
                    evNotOwner.StartMinute = start.Minutes;
                    evNotOwner.StartSecond = start.Seconds;
                    TimeSpan stop = new TimeSpan(0, 0, evStartCar.Params.TimeStop);
                    evNotOwner.StopHour = stop.Hours;
                    evNotOwner.StopMinute = stop.Minutes;
                    evNotOwner.StopSecond = stop.Seconds;
                    evNotOwner.VehicleId = evStartCar.Params.VehicleID;
                    result = evNotOwner;
                    break;
                case TriggerType.SpeedExceed:
                    TriggerSpeedExceedXX trSpeed = (TriggerSpeedExceedXX)trigger;

                    EventSpeedExceeding speed = new EventSpeedExceeding();
                    speed.Speed = trSpeed.Params.SpeedLimit;
                    speed.VehicleId = trSpeed.Params.VehicleID;
                    return speed;
                case TriggerType.SpeedLimitExceed:
                    TriggerSpeedLimitExceed evSpeedObszar = (TriggerSpeedLimitExceed)trigger;

                    // Exactly 20 selects EventSpeedExceeding20; any other threshold selects the 50
                    // variant.
                    if (evSpeedObszar.Params.SpeedTreshold == 20)
                    {
                        result = new EventSpeedExceeding20(evSpeedObszar.Params.PersonID);
                    }
                    else
                    {
                        result = new EventSpeedExceeding50(evSpeedObszar.Params.PersonID);
                    }
                    break;
                default:
                    return null;
            }

            return result;
        }
    }

    public class EventGPSLost : Event
    {
        public EventGPSLost()
        {
            Type = TriggerType.GPSLost;
            IdEvent = 0;
        }

        public override int GetEventName()
        {
            return Resource.String.no_gps_signal;
        }

        public override string GetEventDesc()
        {
            return null;
        }

        public override Fragment GetEditFragment()
        {
            return new EventFragmentGPSLost(this);
        }
    }

    public class EventNotOwnerRide : Event
    {
        public string NOTIFICATION_NAME = "Uruchomienie pojazdu";

        public int StartHour;
        public int StartMinute;
        public int StartSecond;

        public int StopHour;
        public int StopMinute;
        public int StopSecond;

        public int VehicleId;
        public TriggerStartCar.EDaysOptions DayOption;

        /// <summary>
        /// Defaults for a new rule: Monday, 8:00:00 to 15:59:59.
        /// </summary>
        public EventNotOwnerRide()
        {
            Type = TriggerType.StartCar;
            SetStartTime(8, 0, 0);
            SetStopTime(15, 59, 59);
            DayOption = TriggerStartCar.EDaysOptions.Monday;
        }

        /// <summary>
        /// Out-of-range values are ignored without error and the previous time stays; for example
        /// hour 24 changes nothing. SetStopTime applies the same check.
        /// </summary>
        public void SetStartTime(int hour, int minutes, int seconds)
        {
            if (hour >= 0 && hour < 24 && minutes >= 0 && minutes < 60 && seconds >= 0 && seconds < 60)
            {
                StartHour = hour;
                StartMinute = minutes;
                StartSecond = seconds;
            }
        }

        public void SetStopTime(int hour, int minutes, int seconds)
        {
            if (hour >= 0 && hour < 24 && minutes >= 0 && minutes < 60 && seconds >= 0 && seconds < 60)
            {
                StopHour = hour;
                StopMinute = minutes;
                StopSecond = seconds;
            }
        }

        public string GetDayDesc()
        {
            switch (DayOption)
            {
                case TriggerStartCar.EDaysOptions.Monday:
                    return "Poniedziałek";
                case TriggerStartCar.EDaysOptions.Tuesday:
                    return "Wtorek";
                case TriggerStartCar.EDaysOptions.Wednesday:
                    return "Środa";
                case TriggerStartCar.EDaysOptions.Thursday:
                    return "Czwartek";
                case TriggerStartCar.EDaysOptions.Friday:
                    return "Piątek";
                case TriggerStartCar.EDaysOptions.Saturday:
                    return "Sobota";
                case TriggerStartCar.EDaysOptions.Sunday:
                    return "Niedziela";
                case TriggerStartCar.EDaysOptions.Weekend:
                    return "Weekend";
                case TriggerStartCar.EDaysOptions.AllDays:
                    return "Cały tydzień";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Pads minutes only and leaves out seconds and hour padding, so 8:05:30 shows as 8:05 and
        /// 15:59:59 as 15:59.
        /// </summary>
        public string GetStartTimeString()
        {
            if(this.StartMinute < 10)
            {
                return StartHour.ToString() + ":0" + this.StartMinute.ToString();
            }else
            {
                return StartHour.ToString() + ":" + this.StartMinute.ToString();
            }
        }

        public string GetStopTimeString()
        {
            if (this.StopMinute < 10)
            {
                return StopHour.ToString() + ":0" + this.StopMinute.ToString();
            }
            else
            {
                return StopHour.ToString() + ":" + this.StopMinute.ToString();
            }
        }

        public override int GetEventName()
        {
            return Resource.String.ownerless_move;
        }

        /// <summary>
        /// Rebuilds the description on every call from the day name and both times, and also stores
        /// it in EventDesc.
        /// </summary>
        public override string GetEventDesc()
        {
            EventDesc = GetDayDesc() + " g." + GetStartTimeString() + " - " + GetStopTimeString();
            return EventDesc;
        }

        public override Fragment GetEditFragment()
        {
            return new EventFragmentNotOwnerRide(this);
        }
    }

    public class EventSpeedExceeding : Event
    {
        public string NOTIFICATION_NAME = "Przekroczenie prędkości";

        public int Speed;
        public int VehicleId;
        /// <summary>
        /// New speed rules default to a 120 km/h limit.
        /// </summary>
        public EventSpeedExceeding()
        {
            Type = TriggerType.SpeedExceed;
            Speed = 120;
        }

        public override int GetEventName()
        {
            return Resource.String.speed_jackpot;
        }

        public override string GetEventDesc()
        {
            return Speed.ToString() + " km/h";
        }

        public override Fragment GetEditFragment()
        {
            return new EventFragmentSpeedExceeding(this);
        }
    }

    public class EventSpeedExceeding20 : Event
    {
        public string NOTIFICATION_NAME = "Przekroczenie pr?dko?ci o 20 km/h";
        public Person Person;
        /// <summary>
        /// Fixed by the class; EventFragment.GetTrigger sends 20 for this class without reading
        /// this field.
        /// </summary>
        public int SpeedTreshold = 20;
        public EventSpeedExceeding20(int idPerson)
        {
            Type = TriggerType.SpeedLimitExceed;
            Person = CacheMgr.GetPerson(idPerson);
            if (Person == null)
            {
                Person = new Person();
                Person.IdPerson = -1;
            }
        }

        public override int GetEventName()
        {
            return Resource.String.speed_jackpot20;
        }

        public override string GetEventDesc()
        {
            return Person.GetFullName();
        }

        public override Fragment GetEditFragment()
        {
            return new EventFragmentSpeedsExceeding20(this);
        }
    }

    public class EventSpeedExceeding50 : Event
    {
        public string NOTIFICATION_NAME = "Przekroczenie dozwolonej prędkoęci o ponad 50 km/h";
        public Person Person;
        public int SpeedTreshold = 50;

        public EventSpeedExceeding50(int idPerson)
        {
            Type = TriggerType.SpeedLimitExceed;
            Person = CacheMgr.GetPerson(idPerson);
            if (Person == null)
            {
                Person = new Person();
                Person.IdPerson = -1;
            }
        }

        public override int GetEventName()
        {
            return Resource.String.speed_jackpot50;
        }

        public override string GetEventDesc()
        {
            return Person.GetFullName();
        }

        public override Fragment GetEditFragment()
        {
            return new EventFragmentSpeedsExceeding50(this);
        }
    }

    public class EventTowing : Event
    {
        public EventTowing()
        {
            Type = TriggerType.TowageCar;
            IdEvent = 0;
        }

        public override int GetEventName()
        {
            return Resource.String.tow_truck;
        }

        public override string GetEventDesc()
        {
            return null;
        }

        public override Fragment GetEditFragment()
        {
            return new EventFragmentTowing(this);
        }
    }

    public class EventVoltageDrop : Event
    {
        public string NOTIFICATION_NAME = "Spadek napięcia zasilania";

        public int VehicleId;
        public double Voltage;

        public EventVoltageDrop()
        {
            Type = TriggerType.LowVoltage;
            // New voltage rules default to 11 V.
            Voltage = 11;
        }

        public override int GetEventName()
        {
            return Resource.String.power_voltage_drop;
        }

        /// <summary>
        /// double.ToString follows the current culture, so a fractional voltage may show a comma as
        /// its decimal separator.
        /// </summary>
        public override string GetEventDesc()
        {
            return Voltage.ToString() + " V";
        }

        public override Fragment GetEditFragment()
        {
            return new EventFragmentVoltageDrop(this);
        }
    }
}
