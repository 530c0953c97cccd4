/*
 * A composite dashboard view with three rotating pointers (speed, engine speed, and a voltage or
 * fuel level), their text readouts and a speed-limit sign. Each Set method multiplies its value by
 * a per-gauge scale to get a pointer angle, plays a 500 ms RotateAnimation from the old angle to
 * the new one, stores the value and writes the text. The engine-speed and voltage scales are
 * static, so the PRO and MaxFuel setters change them for every DashBoard instance.
 * UpdateAllParameters sets the limit before the speed so that the over-limit readout uses the new
 * limit. NeedUpdate, together with ReSet, decides whether an unchanged limit is redrawn.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace MyCar.Droid
{
    public class DashBoard : RelativeLayout
    {
        /// <summary>
        /// Each member's value is a drawable resource id, so SetLimit can pass (int)Limit straight
        /// to SetImageResource; GetLimit and GetLimitValue convert between members and km/h.
        /// </summary>
        public enum Limits
        {
            Limit20 = Resource.Drawable.sign_020,
            Limit30 = Resource.Drawable.sign_030,
            Limit40 = Resource.Drawable.sign_040,
            Limit50 = Resource.Drawable.sign_050,
            Limit60 = Resource.Drawable.sign_060,
            Limit70 = Resource.Drawable.sign_070,
            Limit80 = Resource.Drawable.sign_080,
            Limit90 = Resource.Drawable.sign_090,
            Limit100 = Resource.Drawable.sign_100,
            Limit110 = Resource.Drawable.sign_110,
            Limit120 = Resource.Drawable.sign_120,
            Limit140 = Resource.Drawable.sign_140,
            Parking = Resource.Drawable.parking,
            NoLimit = Resource.Drawable.sign_no_limit
        }

        /// <summary>
        /// Full-scale angle in degrees from which the engine-speed and voltage scales are derived;
        /// the speed pointer uses SPEED_INDICATOR_SCALE instead.
        /// </summary>
        private const float MAX_SPEED = 180f;
        public const float DEFAULT_MAX_FUEL = 100f;
        /// <summary>
        /// Degrees per km/h: 60 km/h turns the pointer 90 degrees.
        /// </summary>
        private const float SPEED_INDICATOR_SCALE = 1.5f;
        /// <summary>
        /// Static and rewritten by PRO, so all dashboards share it. The default of 16 units gives
        /// 180/16 = 11.25 degrees per unit, which puts 16 at 180 degrees.
        /// </summary>
        private static float MAX_ENGSPEED = 16f;
        private static float ENGSPEED_INDICATOR_SCALE = MAX_SPEED / MAX_ENGSPEED;
        /// <summary>
        /// Starts at DEFAULT_MAX_FUEL, which gives 180/100 = 1.8 degrees per unit; MaxFuel replaces
        /// both this value and the scale.
        /// </summary>
        private static float MAX_VOLTAGE_LEVEL = DEFAULT_MAX_FUEL;

        private static float VOLTAGE_INDICATOR_SCALE = MAX_SPEED / MAX_VOLTAGE_LEVEL;

        private View EngSpeedPointer;
        private TextView EngSpeedText;
        private float EngSpeedValue;
        /// <summary>
        /// Pointer angles in degrees; each Set call recomputes its angle from the stored value
        /// before it animates.
        /// </summary>
        public float CurrentEngSpeedIndicatorPosition = 0f;
        public float CurrentSpeedIndicatorPosition = 0f;
        public float CurrentVoltageIndicatorPosition = 0f;
        private bool IsPro = false;
        private Limits Limit;
        private ImageView LimitImage;
        private Context mContext;
        /// <summary>
        /// While true, SetLimit redraws the sign even when the limit has not changed; ReSet sets it
        /// and UpdateAllParameters clears it.
        /// </summary>
        private bool NeedUpdate = true;
        private TextView SpeedExceedText;
        private View SpeedPointer;

        private TextView SpeedText;
        private float SpeedValue;
        private View VoltagePointer;
        private TextView VoltageText;
        private float VoltageValue;

        public DashBoard(Context context) : base(context)
        {
            mContext = context;
            init();
        }

        public DashBoard(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mContext = context;
            init();
        }

        public DashBoard(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            mContext = context;
            init();
        }

        /// <summary>
        /// Write-only. It rescales the gauge and forces SetVoltageLevel to redraw the current value
        /// at the new scale, so with MaxFuel 50 each unit becomes 3.6 degrees. A value of 0 makes
        /// the scale infinite under float division.
        /// </summary>
        public float MaxFuel
        {
            set
            {
                MAX_VOLTAGE_LEVEL = value;
                VOLTAGE_INDICATOR_SCALE = MAX_SPEED/MAX_VOLTAGE_LEVEL;
                SetVoltageLevel(VoltageValue, true);
            }
        }

        /// <summary>
        /// Write-only. True swaps the engine and voltage pointer images, shows the control-level
        /// frame and changes the voltage frame's layout weight. It then rescales engine speed to
        /// 315/7000 = 0.045 degrees per rpm, so 7000 rpm reaches 315 degrees. False only restores
        /// the 16-unit, 180-degree scale and does not touch the views.
        /// </summary>
        public bool PRO
        {
            set
            {
                if (value)
                {
                    FindViewById<ImageView>(Resource.Id.pointer_tancowanie_up).SetImageResource(Resource.Drawable.dashboard_arrow);
                    FindViewById<ImageView>(Resource.Id.pointer_toplivo_up).SetImageResource(Resource.Drawable.dashboard_arrow_pro);
                    FindViewById(Resource.Id.frame_control_level).Visibility = ViewStates.Visible;
                    // The cast requires the voltage frame's layout parameters to be LinearLayout
                    // ones, or it throws; the weight is changed on the existing params object.
                    var lparam = (LinearLayout.LayoutParams)FindViewById(Resource.Id.frame_voltage_level).LayoutParameters;
                    lparam.Weight = 0.4f;

                    MAX_ENGSPEED = 7000;
                    ENGSPEED_INDICATOR_SCALE = 315/MAX_ENGSPEED;
                }
                else
                {
                    MAX_ENGSPEED = 16;
                    ENGSPEED_INDICATOR_SCALE = MAX_SPEED/MAX_ENGSPEED;
                }

                IsPro = value;
            }
        }

        /// <summary>
        /// The constructors call this to inflate the layout and cache the pointers and texts; in
        /// the designer it stops after inflating, and all three angles start at 0.
        /// </summary>
        private void init()
        {
            Inflate(Context, Resource.Layout.dashboard, this);
            if (IsInEditMode)
            {
                return;
            }
            SpeedPointer = FindViewById(Resource.Id.pointer_predkosc);
            EngSpeedPointer = FindViewById(Resource.Id.pointer_tancowanie_up);
            VoltagePointer = FindViewById(Resource.Id.pointer_toplivo_up);
            SpeedText = FindViewById<TextView>(Resource.Id.dashb_speed_text);
            SpeedExceedText = FindViewById<TextView>(Resource.Id.dashb_speed_exceed_text);
            EngSpeedText = FindViewById<TextView>(Resource.Id.dashb_engsp_text);
            VoltageText = FindViewById<TextView>(Resource.Id.dashb_voltage_text);
            LimitImage = FindViewById<ImageView>(Resource.Id.dashb_limit_image);
            CurrentSpeedIndicatorPosition = 0;
            CurrentEngSpeedIndicatorPosition = 0;
            CurrentVoltageIndicatorPosition = 0;
        }

        /// <summary>
        /// Maps km/h to a sign: -2 means parking, and any value not listed, such as 0 or 130, gives
        /// NoLimit.
        /// </summary>
        public static Limits GetLimit(int limit)
        {
            switch (limit)
            {
                case -2:
                    return Limits.Parking;
                case 20:
                    return Limits.Limit20;
                case 30:
                    return Limits.Limit30;
                case 40:
                    return Limits.Limit40;
                case 50:
                    return Limits.Limit50;
                case 60:
                    return Limits.Limit60;
                case 70:
                    return Limits.Limit70;
                case 80:
                    return Limits.Limit80;
                case 90:
                    return Limits.Limit90;
                case 100:
                    return Limits.Limit100;
                case 110:
                    return Limits.Limit110;
                case 120:
                    return Limits.Limit120;
                case 140:
                    return Limits.Limit140;
                default:
                    return Limits.NoLimit;
            }
        }

        /// <summary>
        /// Reverses GetLimit for the numbered signs; Parking and NoLimit give 0, which SetSpeed
        /// treats as having no limit when it computes the excess.
        /// </summary>
        public static int GetLimitValue(Limits limit)
        {
            switch (limit)
            {
                case Limits.Limit20:
                    return 20;
                case Limits.Limit30:
                    return 30;
                case Limits.Limit40:
                    return 40;
                case Limits.Limit50:
                    return 50;
                case Limits.Limit60:
                    return 60;
                case Limits.Limit70:
                    return 70;
                case Limits.Limit80:
                    return 80;
                case Limits.Limit90:
                    return 90;
                case Limits.Limit100:
                    return 100;
                case Limits.Limit110:
                    return 110;
                case Limits.Limit120:
                    return 120;
                case Limits.Limit140:
                    return 140;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Makes the next SetLimit redraw the sign even if the limit is the same.
        /// </summary>
        public void ReSet()
        {
            NeedUpdate = true;
        }

        /// <summary>
        /// Follows the same steps as SetSpeed, using the engine-speed scale, which depends on the
        /// PRO mode.
        /// </summary>
        public void SetEngSpeed(float engSpeed)
        {
            if (engSpeed == EngSpeedValue) return;

            // A negative reading is drawn at 0 but still stored, and the text below marks it as
            // invalid.
            Single FromEngSpeed = engSpeed < 0 ? 0 : engSpeed;
            Single CurrentselectedRpm = EngSpeedValue < 0 ? 0 : EngSpeedValue;
            CurrentEngSpeedIndicatorPosition = CurrentselectedRpm*ENGSPEED_INDICATOR_SCALE;
            Single EngSpeedDiff = FromEngSpeed - CurrentselectedRpm;
            // This equals FromEngSpeed times the scale: in the default mode, going from 8 to 12
            // rotates the pointer from 90 to 135 degrees.
            Single ToDegrees = EngSpeedDiff*ENGSPEED_INDICATOR_SCALE + CurrentEngSpeedIndicatorPosition;
            RotateAnimation rotateAnimation = new RotateAnimation(CurrentEngSpeedIndicatorPosition, ToDegrees,
                Dimension.RelativeToSelf, 0.5f,
                Dimension.RelativeToSelf, 0.5f);
            rotateAnimation.Duration = 500;
            // Keeps the pointer at the end angle once the animation finishes; the next call starts
            // from the angle recomputed from the stored value, which matches this end angle.
            rotateAnimation.FillAfter = true;
            EngSpeedPointer.StartAnimation(rotateAnimation);
            EngSpeedValue = engSpeed;
            if (engSpeed < 0)
            {
                EngSpeedText.SetText(Resource.String.InvalidDashboardValue);
                return;
            }
            // Uses the IsPro flag set through PRO: whole rpm in that mode, otherwise one decimal
            // with a V suffix.
            EngSpeedText.Text = IsPro ? string.Format("{0:F0} obr/min", engSpeed) : string.Format("{0:F1} V", engSpeed);
        }

        /// <summary>
        /// Returns early when the limit is unchanged and no ReSet is pending. With the pBicycle
        /// permission every sign except NoLimit is shown; without it only the parking sign is shown
        /// and all other limits hide the image. Limit is stored in both cases, so SetSpeed still
        /// measures the excess against it.
        /// </summary>
        public void SetLimit(int limit)
        {
            var newLimit = GetLimit(limit);
            if (Limit == newLimit && !NeedUpdate)
            {
                NeedUpdate = false;
                return;
            }

            Limit = newLimit;
            if (AppsLibrary.Communication.MyCarWebService.MyCarWebService.Instance.IsPermitted(AppsLibrary.Communication.MyCarWebService.EMyCarPermission.pBicycle))
            {
                if (Limit != Limits.NoLimit)
                {
                    LimitImage.Visibility = ViewStates.Visible;
                    LimitImage.SetImageResource((int) Limit);
                }
                else
                    LimitImage.Visibility = ViewStates.Invisible;
            }
            else
            {
                if (Limit == Limits.Parking)
                {
                    LimitImage.Visibility = ViewStates.Visible;
                    LimitImage.SetImageResource((int) Limit);
                }
                else
                    LimitImage.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Worked case: going from 40 to 60 km/h animates the pointer from 60 to 90 degrees over
        /// 500 ms. The int argument is compared with the stored float, so a repeated value returns
        /// at once.
        /// </summary>
        public void SetSpeed(int speed)
        {
            if (speed == SpeedValue) return;

            Single FromSpeed = speed < 0 ? 0 : speed;
            Single CurrentSpeed = SpeedValue < 0 ? 0 : SpeedValue;
            CurrentSpeedIndicatorPosition = CurrentSpeed*SPEED_INDICATOR_SCALE;
            Single SpeedDiff = FromSpeed - CurrentSpeed;
            Single ToDegrees = SpeedDiff*SPEED_INDICATOR_SCALE + CurrentSpeedIndicatorPosition;
            RotateAnimation rotateAnimation = new RotateAnimation(CurrentSpeedIndicatorPosition, ToDegrees,
                Dimension.RelativeToSelf, 0.5f,
                Dimension.RelativeToSelf, 0.5f);
            rotateAnimation.Duration = 500;
            rotateAnimation.FillAfter = true;
            SpeedPointer.StartAnimation(rotateAnimation);
            SpeedValue = speed;
            // A negative speed still animates the pointer to 0, but the text shows the invalid
            // marker and the over-limit readout keeps its previous value.
            if (speed < 0)
            {
                SpeedText.SetText(Resource.String.InvalidDashboardValue);
                return;
            }
            SpeedText.Text = string.Format("{0} km/h,", speed);
            // With a 50 limit and 63 km/h this shows 13km/h in the exceed color. At or below the
            // limit, or when the limit value is 0, it shows 0km/h in green.
            var SpeedExceeded = FromSpeed - GetLimitValue(Limit);
            if (SpeedExceeded > 0 && GetLimitValue(Limit) > 0)
            {
                SpeedExceedText.SetTextColor(Context.Resources.GetColor(Resource.Color.SpeedExceedColor));
                SpeedExceedText.Text = string.Format("{0:}km/h", (int)SpeedExceeded);
            }
            else
            {
                SpeedExceedText.SetTextColor(Context.Resources.GetColor(Resource.Color.TextGreen));
                SpeedExceedText.Text = "0km/h";
            }
        }

        /// <summary>
        /// force skips the unchanged-value check so that MaxFuel can redraw the same value after a
        /// scale change.
        /// </summary>
        public void SetVoltageLevel(float voltageLevel, bool force = false)
        {
            if (voltageLevel == VoltageValue && !force) return;

            Single FromVoltageLevel = voltageLevel < 0 ? 0 : voltageLevel;
            Single CurrentVoltageLevel = VoltageValue < 0 ? 0 : VoltageValue;

            CurrentVoltageIndicatorPosition = CurrentVoltageLevel*VOLTAGE_INDICATOR_SCALE;

            Single VoltageLevelDiff = FromVoltageLevel - CurrentVoltageLevel;
            Single ToDegrees = VoltageLevelDiff*VOLTAGE_INDICATOR_SCALE + CurrentVoltageIndicatorPosition;

            // Pivots at 94% of the pointer's height rather than at its centre, unlike the other
            // two gauges.
            RotateAnimation rotateAnimation = new RotateAnimation(CurrentVoltageIndicatorPosition, ToDegrees,
                Dimension.RelativeToSelf, 0.5f,
                Dimension.RelativeToSelf, 0.94f);
            rotateAnimation.Duration = 500;
            rotateAnimation.FillAfter = true;
            VoltagePointer.StartAnimation(rotateAnimation);
            VoltageValue = voltageLevel;
            if (voltageLevel < 0)
            {
                VoltageText.SetText(Resource.String.InvalidDashboardValue);
                return;
            }
            // Checks the cache's pro flag rather than this view's IsPro: litres in that mode,
            // volts otherwise. The .# format keeps one decimal, so 12.34 shows as 12.3.
            VoltageText.Text = AppsLibrary.Cache.CacheMgr.IsProVersion
                ? string.Format("{0:.#} L", voltageLevel, MAX_VOLTAGE_LEVEL)
                : string.Format("{0:.#} V", voltageLevel);
        }

        /// <summary>
        /// The limit is set first so the speed excess uses the new limit. NeedUpdate is cleared
        /// last, so a later SetLimit with the same limit returns early until ReSet is called.
        /// </summary>
        public void UpdateAllParameters(int speed, int limit, int engSpeed, float voltageLevel)
        {
            SetLimit(limit);
            SetSpeed(speed);
            SetEngSpeed(engSpeed);
            SetVoltageLevel(voltageLevel);
            NeedUpdate = false;
        }

        /// <summary>
        /// A rotation that, on each frame, interpolates engine speed from the start value toward
        /// start plus difference. It writes that value, the accumulated pointer angle and the text
        /// back into the dashboard; at the end it recomputes the angle from the stored value.
        /// </summary>
        private class EngSpeedIndicatorAnimation : RotateAnimation
        {
            private readonly float EngSpeedDiff;
            private readonly float FromEngSpeed;
            private DashBoard Dashboard;

            public EngSpeedIndicatorAnimation(DashBoard dashBoard, float fromEngSpeed, float engSpeedDiff, float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue,
                Dimension pivotYType, float pivotYValue) : base(fromDegrees, toDegrees, pivotXType, pivotXValue, pivotYType, pivotYValue)
            {
                FromEngSpeed = fromEngSpeed;
                EngSpeedDiff = engSpeedDiff;
                Dashboard = dashBoard;
                AnimationEnd += EngSpeedIndicatorAnimation_AnimationEnd;
            }

            private void EngSpeedIndicatorAnimation_AnimationEnd(object sender, AnimationEndEventArgs e)
            {
                Dashboard.CurrentEngSpeedIndicatorPosition = Dashboard.EngSpeedValue*ENGSPEED_INDICATOR_SCALE;
            }

            protected override void ApplyTransformation(float interpolatedTime, Transformation t)
            {
                base.ApplyTransformation(interpolatedTime, t);

                if (HasEnded) return;

                // With start 8, difference 4 and interpolatedTime 0.5 this gives 10; only the
                // change since the previous frame is scaled and added to the stored angle.
                var engSpeed = FromEngSpeed + EngSpeedDiff*interpolatedTime;
                var engSpeedDiff = engSpeed - Dashboard.EngSpeedValue;
                var currentEngSpeedIndicatorPosition = engSpeedDiff*ENGSPEED_INDICATOR_SCALE;
                currentEngSpeedIndicatorPosition += Dashboard.CurrentEngSpeedIndicatorPosition;
                Dashboard.CurrentEngSpeedIndicatorPosition = currentEngSpeedIndicatorPosition;
                Dashboard.EngSpeedValue = engSpeed;
                Dashboard.EngSpeedText.Text = Dashboard.IsPro ? string.Format("{0:F0} obr/min", engSpeed) : string.Format("{0:F1} V", engSpeed);
            }
        }

        /// <summary>
        /// Uses the same per-frame scheme for speed, and also refreshes the over-limit readout
        /// against the limit passed in at construction.
        /// </summary>
        private class SpeedIndicatorAnimation : RotateAnimation
        {
            private DashBoard Dashboard;
            private float FromSpeed;
            private int Limit;
            private float SpeedDiff;

            public SpeedIndicatorAnimation(DashBoard dashBoard, float fromSpeed, float speedDiff, float fromDegrees, float toDegrees, int limit, Dimension pivotXType, float pivotXValue,
                Dimension pivotYType, float pivotYValue) : base(fromDegrees, toDegrees, pivotXType, pivotXValue, pivotYType, pivotYValue)
            {
                FromSpeed = fromSpeed;
                SpeedDiff = speedDiff;
                Dashboard = dashBoard;
                Limit = limit;
                AnimationEnd += SpeedIndicatorAnimation_AnimationEnd;
            }

            private void SpeedIndicatorAnimation_AnimationEnd(object sender, AnimationEndEventArgs e)
            {
                Dashboard.CurrentSpeedIndicatorPosition = Dashboard.SpeedValue*SPEED_INDICATOR_SCALE;
            }

            protected override void ApplyTransformation(float interpolatedTime, Transformation t)
            {
                base.ApplyTransformation(interpolatedTime, t);

                if (HasEnded) return;

                // The cast applies to FromSpeed alone, so speed stays a float here; the text below
                // truncates it with (int).
                var speed = (int) FromSpeed + SpeedDiff*interpolatedTime;
                var speedDiff = speed - Dashboard.SpeedValue;
                var currentSpeedIndicatorPosition = speedDiff*SPEED_INDICATOR_SCALE;
                currentSpeedIndicatorPosition += Dashboard.CurrentSpeedIndicatorPosition;
                Dashboard.CurrentSpeedIndicatorPosition = currentSpeedIndicatorPosition;
                Dashboard.SpeedValue = speed;
                Dashboard.SpeedText.Text = string.Format("{0} km/h,", (int) speed);
                var SpeedExceeded = speed - Limit;
                if (SpeedExceeded > 0 && Limit > 0)
                {
                    Dashboard.SpeedExceedText.SetTextColor(Dashboard.Context.Resources.GetColor(Resource.Color.SpeedExceedColor));
                    Dashboard.SpeedExceedText.Text = string.Format("{0:}km/h", (int) SpeedExceeded);
                }
                else
                {
                    Dashboard.SpeedExceedText.SetTextColor(Dashboard.Context.Resources.GetColor(Resource.Color.TextGreen));
                    Dashboard.SpeedExceedText.Text = "0km/h";
                }
            }
        }

        /// <summary>
        /// Uses the same per-frame scheme for the voltage gauge: one decimal in litres under the
        /// cache's pro flag, and default fixed-point precision in volts otherwise.
        /// </summary>
        private class VoltagelIndicatorAnimation : RotateAnimation
        {
            private readonly float VoltageLevelDiff;
            private readonly float VoltageLevelSpeed;
            private DashBoard Dashboard;

            public VoltagelIndicatorAnimation(DashBoard dashBoard, float fromVoltageLevel, float voltageLevelDiff, float fromDegrees, float toDegrees,
                Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) : base(fromDegrees, toDegrees, pivotXType, pivotXValue, pivotYType, pivotYValue)
            {
                VoltageLevelSpeed = fromVoltageLevel;
                VoltageLevelDiff = voltageLevelDiff;
                Dashboard = dashBoard;

                AnimationEnd += VoltagelIndicatorAnimation_AnimationEnd;
            }

            private void VoltagelIndicatorAnimation_AnimationEnd(object sender, AnimationEndEventArgs e)
            {
                Dashboard.CurrentVoltageIndicatorPosition = Dashboard.VoltageValue*VOLTAGE_INDICATOR_SCALE;
            }

            protected override void ApplyTransformation(float interpolatedTime, Transformation t)
            {
                base.ApplyTransformation(interpolatedTime, t);

                if (HasEnded) return;

                var voltage = VoltageLevelSpeed + VoltageLevelDiff*interpolatedTime;
                var voltageDiff = voltage - Dashboard.VoltageValue;
                var currentVoltageIndicatorPosition = voltageDiff*VOLTAGE_INDICATOR_SCALE;
                currentVoltageIndicatorPosition += Dashboard.CurrentVoltageIndicatorPosition;
                Dashboard.CurrentVoltageIndicatorPosition = currentVoltageIndicatorPosition;
                Dashboard.VoltageValue = voltage;
                Dashboard.VoltageText.Text = AppsLibrary.Cache.CacheMgr.IsProVersion ? string.Format("{0:F1} L", voltage) : string.Format("{0:F} V", voltage);
            }
        }
    }
}
