/*
 * Shows a GPS-lost event with only save and cancel buttons, and both pass the static event to the
 * base EventFragment handlers. The event is shared by all instances and is set by the one-argument
 * constructor. Without it, OnCreateView returns the bare layout with no handlers attached.
 */
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using MyCar.Shared;

namespace MyCar.Droid
{
    public class EventFragmentGPSLost : EventFragment
    {
        static EventGPSLost Event;

        public EventFragmentGPSLost()
        {
        }

        public EventFragmentGPSLost(EventGPSLost gpsLost)
        {
            Event = gpsLost;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View fragmentLayout = inflater.Inflate(Resource.Layout.fragment_event_gps_lost, container, false);
            if (Event != null) SetContent(fragmentLayout);
            return fragmentLayout;
        }

        void SetContent(View fragmentLayout)
        {
            TextView btn_save = fragmentLayout.FindViewById<TextView>(Resource.Id.button_save);
            TextView btn_cancel = fragmentLayout.FindViewById<TextView>(Resource.Id.button_cancel);

            // An event with IdEvent 0 relabels the buttons with the plain save and cancel strings.
            // Otherwise the layout's labels stay.
            if (Event.IdEvent == 0)
            {
                btn_save.SetText(Resource.String.btn_save);
                btn_cancel.SetText(Resource.String.btn_cancel);
            }

            btn_save.Click += delegate
            {
                BtnSaveClick(Event);
            };

            btn_cancel.Click += delegate
            {
                BtnCancelClick(Event);
            };
        }
    }
}
