using System;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;
using MyCar.Droid;

namespace MyCar.Shared
{
    /// <summary>
    /// Polls the short status of one vehicle every 10 s and ticks the time in the current state
    /// every second, reporting both to its owner. It also keeps the start/stop alarm: armed on a
    /// moving or parked vehicle, it reports the first change between the two and turns off. The
    /// owner's methods are called from timer and request threads.
    /// </summary>
    public class VehicleStateMgr
    {
        public interface IVehicleState
        {
            void AlarmStateChanged(StartStopNotifyState newAlarmState);
            void ErrorMessageReceved(string message, Action lastAction);
            void HideIndicator();
            void MessageReceved(string message);
            void ShowIndicator();
            void VehicleStateChanged(DateTime updateTime, ShortStatus newStatus);
            void VehicleStateTimerChanged(string formattedTimer);
        }

        readonly IVehicleState Owner;
        readonly System.Timers.Timer StatusTimer = new System.Timers.Timer(10000);
        readonly System.Timers.Timer ClockTimer = new System.Timers.Timer(1000);
        int _VehicleID;
        VehicleState? ArmedState;

        public ShortStatus VehState { get; private set; }
        public StartStopNotifyState AlarmState { get; private set; } = StartStopNotifyState.unchecked_;

        /// <summary>
        /// Setting another vehicle drops the old status, alarm and timer and starts polling the new one.
        /// </summary>
        public int VehicleID
        {
            get { return _VehicleID; }
            set
            {
                if (value == _VehicleID && VehState != null)
                    return;
                Stop();
                _VehicleID = value;
                VehState = null;
                ArmedState = null;
                AlarmState = StartStopNotifyState.unchecked_;
                Owner.AlarmStateChanged(AlarmState);
                Owner.VehicleStateTimerChanged("");
                Start();
            }
        }

        public VehicleStateMgr(int idVehicle, IVehicleState owner)
        {
            _VehicleID = idVehicle;
            Owner = owner;
            StatusTimer.Elapsed += (sender, e) => RequestStatus();
            ClockTimer.Elapsed += (sender, e) => TickClock();
        }

        /// <summary>
        /// Asks for the status at once and then every 10 s. Vehicle ids of 0 or below are not
        /// polled.
        /// </summary>
        public void Start()
        {
            if (_VehicleID <= 0)
                return;
            if (VehState == null)
                Owner.ShowIndicator();
            RequestStatus();
            StatusTimer.Start();
            ClockTimer.Start();
        }

        public void Stop()
        {
            StatusTimer.Stop();
            ClockTimer.Stop();
        }

        /// <summary>
        /// Turns the alarm off when it is on. Otherwise arms it for the current state; that needs
        /// a moving or parked vehicle (ChangeState gives SetStart or SetStop for those).
        /// </summary>
        public void ChangeAlarmState()
        {
            if (VehState == null)
            {
                Owner.MessageReceved("Brak aktualnego stanu pojazdu");
                return;
            }

            if (AlarmState == StartStopNotifyState.Truend_ON_alarm || AlarmState == StartStopNotifyState.Truned_OFF_alarm_notify_disabled_after_3_difarms)
            {
                ArmedState = null;
                AlarmState = StartStopNotifyState.Truned_OFF_alarm;
            }
            else
            {
                var armed = AlarmState.ChangeState(VehState.State);
                if (armed != StartStopNotifyState.SetStart && armed != StartStopNotifyState.SetStop)
                {
                    Owner.MessageReceved("Alarm można włączyć, gdy pojazd jedzie lub stoi");
                    return;
                }
                ArmedState = VehState.State;
                AlarmState = StartStopNotifyState.Truend_ON_alarm;
            }
            Owner.AlarmStateChanged(AlarmState);
        }

        void RequestStatus()
        {
            int idVehicle = _VehicleID;
            CacheMgr.GetShortStatusAsync(idVehicle, request => StatusComplete(idVehicle, request));
        }

        void StatusComplete(int idVehicle, AppsLibrary.Request request)
        {
            // A reply for a vehicle that is no longer selected is dropped.
            if (idVehicle != _VehicleID)
                return;

            var cRequest = (CacheRequest)request;
            if (request.RequestResult == ReqResult.Timeout || request.ResultCode != ResultCodes.Ok)
            {
                // Only a failed first reading asks the user; later polls just try again.
                if (VehState == null)
                {
                    Owner.HideIndicator();
                    Owner.ErrorMessageReceved(request.RequestResult == ReqResult.Timeout ? request.RequestResult.ToString() : request.ResultCode.ToString(), Start);
                    Stop();
                }
                return;
            }

            bool first = VehState == null;
            VehState = (ShortStatus)cRequest.RequestReply;
            Owner.VehicleStateChanged(Tools.FromMyCarTime(VehState.Time), VehState);
            if (first)
            {
                AlarmState = StartStopNotifyState.Truned_OFF_alarm;
                Owner.AlarmStateChanged(AlarmState);
                Owner.HideIndicator();
            }
            else if (AlarmState == StartStopNotifyState.Truend_ON_alarm && ArmedState != null && VehState.State != ArmedState
                && (VehState.State == VehicleState.Go || VehState.State == VehicleState.Stop))
            {
                Owner.MessageReceved(VehState.State == VehicleState.Go ? "Pojazd ruszył" : "Pojazd zatrzymał się");
                ArmedState = null;
                AlarmState = StartStopNotifyState.Truned_OFF_alarm;
                Owner.AlarmStateChanged(AlarmState);
            }
            TickClock();
        }

        /// <summary>
        /// The time since the last ignition change, e.g. "01:02:05".
        /// </summary>
        void TickClock()
        {
            var state = VehState;
            if (state == null || state.IgnChTime <= 0)
                return;
            Owner.VehicleStateTimerChanged((Tools.ToMyCarTime(DateTime.UtcNow) - state.IgnChTime).TimerFormat());
        }
    }
}
