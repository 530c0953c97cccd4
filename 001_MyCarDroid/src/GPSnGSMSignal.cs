/*
 * A small view holding GPS and GSM signal icons whose background drawable level is set to the
 * signal strength. Both setters follow the same steps: they ignore repeated values, clamp
 * negatives to 0, make the icon blink with an alpha animation at level 0 and stop the blinking at
 * any other level.
 */
using Android.Content;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;

namespace MyCar.Droid
{
    public class GPSnGSMSignal : RelativeLayout
    {
        private ImageView GPSSignal;
        /// <summary>
        /// Starts at -2, a value no call can store, so the first call with any level, including one
        /// clamped to 0, is applied.
        /// </summary>
        private int GPSSignalValue = -2;
        private ImageView GSMSignal;
        private int GSMSignalValue = -2;

        public GPSnGSMSignal(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            init();
        }

        public GPSnGSMSignal(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            init();
        }

        public GPSnGSMSignal(Context context)
            : base(context)
        {
            init();
        }

        private void init()
        {
            Inflate(Context, Resource.Layout.GPSnGSM, this);
            GPSSignal = FindViewById<ImageView>(Resource.Id.signal_gps);
            GSMSignal = FindViewById<ImageView>(Resource.Id.signal_gsm);
        }

        public void SetGPSSignalLevel(int level)
        {
            if (GPSSignalValue == level) return;

            // A negative level recurses once with 0, so -1 acts like 0 and does nothing if the
            // level is already 0.
            if (level < 0)
            {
                SetGPSSignalLevel(0);
                return;
            }

            GPSSignalValue = level;

            if (GPSSignalValue == 0)
            {
                GPSSignal.StartAnimation(AnimationUtils.LoadAnimation(Context, Resource.Animation.blinking_alpha));
            }
            else
            {
                GPSSignal.ClearAnimation();
            }

            // The background drawable uses this level to choose what it shows; the GSM setter
            // below repeats these steps for its own icon.
            GPSSignal.Background.SetLevel(GPSSignalValue);
        }

        public void SetGSMSignalLevel(int level)
        {
            if (GSMSignalValue == level) return;

            if (level < 0)
            {
                SetGSMSignalLevel(0);
                return;
            }

            GSMSignalValue = level;
            if (GSMSignalValue == 0)
            {
                GSMSignal.StartAnimation(AnimationUtils.LoadAnimation(Context, Resource.Animation.blinking_alpha));
            }
            else
            {
                GSMSignal.ClearAnimation();
            }

            GSMSignal.Background.SetLevel(GSMSignalValue);
        }
    }
}
