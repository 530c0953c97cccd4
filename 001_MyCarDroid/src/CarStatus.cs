/*
 * A composite view that inflates the car status layout and shows the alarm state, the vehicle's
 * motion state and a timer. SetAlarmState and SetVehicleState remember the last state they applied
 * and return early on a repeat, so callers can pass the same state repeatedly without redrawing.
 * SetAlarmState also keeps the IsAlarmOn flag, which ChangeAlarm sends to AlarmChanged subscribers
 * together with the last vehicle state. Child views are looked up once in init after inflation, so
 * every setter relies on init having run outside edit mode.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using DataObjects;

namespace MyCar.Droid
{
    public class CarStatus : RelativeLayout
    {
        /// <summary>
        /// Subscribers receive the alarm flag and vehicle state when ChangeAlarm is called; while
        /// this is null, ChangeAlarm raises nothing.
        /// </summary>
        public EventHandler<CarStatusEventArgs> AlarmChanged;

        private TextView AlarmText;
        private AnimationDrawable carAnimation;
        private ImageView CarImage;
        /// <summary>
        /// Starts at unchecked_, so a first SetAlarmState(unchecked_) returns early and the
        /// layout's own alarm text and radar image stay in place.
        /// </summary>
        private StartStopNotifyState CurrentAlarmState = StartStopNotifyState.unchecked_;
        /// <summary>
        /// Starts at vsUnknown, so a first SetVehicleState(vsUnknown) returns early and leaves the
        /// layout's default text and car image.
        /// </summary>
        private VehicleState CurrentVehiclesState = VehicleState.vsUnknown;
        /// <summary>
        /// Becomes true only in the two alarm states that start the radar animation; ChangeAlarm
        /// reads it.
        /// </summary>
        private bool IsAlarmOn;
        private Context mContext;
        private ImageView radar;
        private TextView StatusText;
        private TextView TimerText;

        public CarStatus(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            mContext = context;
            init();
        }

        public CarStatus(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mContext = context;
            init();
        }

        public CarStatus(Context context) : base(context)
        {
            mContext = context;
            init();
        }

        /// <summary>
        /// All three constructors call this: it inflates the layout into this view and then caches
        /// the child views. In the layout designer it returns right after inflating, so the fields
        /// stay null there.
        /// </summary>
        private void init()
        {
            Inflate(Context, Resource.Layout.carStatus, this);
            if (IsInEditMode) return;

            var animatedAlarm = FindViewById<TextView>(Resource.Id.car_animated_alarm);
            AlarmText = FindViewById<TextView>(Resource.Id.car_alarm_status);
            StatusText = FindViewById<TextView>(Resource.Id.car_vehicle_status);
            TimerText = FindViewById<TextView>(Resource.Id.car_timer);
            CarImage = FindViewById<ImageView>(Resource.Id.car_image);
            radar = FindViewById<ImageView>(Resource.Id.radar);
        }

        /// <summary>
        /// Reports the flag from the last applied alarm state and the last applied vehicle state
        /// without changing either.
        /// </summary>
        public void ChangeAlarm()
        {
            if (AlarmChanged != null)
            {
                var args = new CarStatusEventArgs(IsAlarmOn, CurrentVehiclesState);
                AlarmChanged(this, args);
            }
        }

        /// <summary>
        /// Each handled state sets the alarm text, the radar image and IsAlarmOn; an enum value not
        /// listed is still recorded as current but leaves the view unchanged.
        /// </summary>
        public void SetAlarmState(StartStopNotifyState alarmState)
        {
            if (CurrentAlarmState == alarmState) return;

            switch (alarmState)
            {
                case StartStopNotifyState.unchecked_:
                    AlarmText.Text = "Nieznany status pojazdu";
                    radar.SetImageResource(Resource.Drawable.RadarOff);
                    IsAlarmOn = false;
                    break;
                case StartStopNotifyState.Truned_OFF_alarm:
                    AlarmText.SetText(Resource.String.AlarmTurnedOffText);
                    radar.SetImageResource(Resource.Drawable.RadarOff);
                    IsAlarmOn = false;
                    break;
                case StartStopNotifyState.Truned_OFF_alarm_notify_disabled_after_3_difarms:
                    AlarmText.SetText(Resource.String.AlarmTurnedOffWithNotify);
                    radar.SetImageResource(Resource.Drawable.RadarAnimation);
                    // The radar animation resource becomes the image's drawable, so it is cast to
                    // AnimationDrawable and started; an AnimationDrawable does not play until
                    // Start is called.
                    var anim = (AnimationDrawable) radar.Drawable;
                    anim.Start();
                    IsAlarmOn = true;
                    break;
                case StartStopNotifyState.Truend_ON_alarm:
                    AlarmText.SetText(Resource.String.AlarmTurnedOnText);
                    radar.SetImageResource(Resource.Drawable.RadarAnimation);
                    anim = (AnimationDrawable) radar.Drawable;
                    anim.Start();
                    IsAlarmOn = true;
                    break;
            }

            CurrentAlarmState = alarmState;
        }

        /// <summary>
        /// Formats a count of seconds through TimerFormat; the string overload below shows text the
        /// caller has already formatted.
        /// </summary>
        public void SetTimer(int time)
        {
            TimerText.Text = TimerFormat(time);
        }

        public void SetTimer(string formattedTime)
        {
            TimerText.Text = formattedTime;
        }

        /// <summary>
        /// The moving and short-stop-moving states share one text and the animated car image, whose
        /// AnimationDrawable is kept in carAnimation and started. The two stop states share the
        /// still image.
        /// </summary>
        public void SetVehicleState(VehicleState vehicleState)
        {
            if (CurrentVehiclesState == vehicleState) return;

            switch (vehicleState)
            {
                case VehicleState.vsLongStop:
                    StatusText.SetText(Resource.String.VehicleLongStopText);
                    CarImage.SetImageResource(Resource.Drawable.ic_car_stop);
                    break;
                case VehicleState.vsMoving:
                    StatusText.SetText(Resource.String.VehicleMovingText);
                    CarImage.SetImageResource(Resource.Drawable.ic_car_moving);
                    carAnimation = (AnimationDrawable) CarImage.Drawable;
                    carAnimation.Start();
                    break;
                case VehicleState.vsInactive:
                    StatusText.Text = "Nieaktywny";
                    CarImage.SetImageResource(Resource.Drawable.ic_inactive_vehicle);
                    break;
                case VehicleState.vsShortStopMoving:
                    StatusText.SetText(Resource.String.VehicleMovingText);
                    CarImage.SetImageResource(Resource.Drawable.ic_car_moving);
                    carAnimation = (AnimationDrawable) CarImage.Drawable;
                    carAnimation.Start();
                    break;
                case VehicleState.vsShortStopStanding:
                    StatusText.SetText(Resource.String.VehicleLongStopText);
                    CarImage.SetImageResource(Resource.Drawable.ic_car_stop);
                    break;
                case VehicleState.vsUnknown:
                    StatusText.Text = "Nieznany";
                    CarImage.SetImageResource(Resource.Drawable.ic_car_unknown);
                    break;
                case VehicleState.vsNotConnected:
                    StatusText.Text = "Odłączony";
                    CarImage.SetImageResource(Resource.Drawable.ic_car_unknown);
                    break;
            }

            CurrentVehiclesState = vehicleState;
        }

        /// <summary>
        /// Splits seconds into hours, minutes and seconds, with no cap on hours: 3725 gives
        /// 01:02:05. For a negative input every part comes out negative and Abs keeps the sign on
        /// hours only, so -3725 gives -01:02:05.
        /// </summary>
        public string TimerFormat(int time)
        {
            var hours = time / 3600;
            var minutes = time % 3600 / 60;
            var seconds = time % 3600 % 60;

            return string.Format("{0:00}:{1:00}:{2:00}", hours, Math.Abs(minutes), Math.Abs(seconds));
        }

        /// <summary>
        /// Event data for AlarmChanged, holding the alarm flag and vehicle state as they were when
        /// ChangeAlarm ran.
        /// </summary>
        public class CarStatusEventArgs : EventArgs
        {
            public VehicleState CurrentState;
            public bool IsOn;

            public CarStatusEventArgs(bool isOn, VehicleState vehicleState)
            {
                IsOn = isOn;
                CurrentState = vehicleState;
            }
        }
    }
}
