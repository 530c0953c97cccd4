/*
 * Edits an unexpected-towing notification, which has no settings of its own: the layout offers
 * only save and cancel, and both pass the shared static Event to the inherited handlers.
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

namespace MyCar.Droid
{
    public class EventFragmentTowing : EventFragment
    {
        private static EventTowing Event;

        public EventFragmentTowing() { }

        /// <summary>
        /// Stores the event in the static field that SetContent reads.
        /// </summary>
        public EventFragmentTowing(EventTowing towing) { Event = towing; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View fragmentLayout = inflater.Inflate(Resource.Layout.unexpected_towing_notification_edit, container, false);
            if (Event != null) SetContent(fragmentLayout);

            return fragmentLayout;
        }

        private void SetContent(View fragmentLayout) {
            TextView saveLabel = fragmentLayout.FindViewById(Resource.Id.unexpected_towing_notification_edit_saveLabel) as TextView;
            TextView cancelLabel = fragmentLayout.FindViewById(Resource.Id.unexpected_towing_notification_edit_cancelLabel) as TextView;

            // New Event 
            if (Event.IdEvent == 0) {
                // An IdEvent of 0 marks an event not yet created, so the buttons read create and
                // cancel.
                saveLabel.SetText(Resource.String.common_create_button);
                cancelLabel.SetText(Resource.String.settings_unit_cancel_button);
            }

            // Handlers are attached through Click events, since this fragment implements no
            // OnClick.
            saveLabel.Click += (sender, e) =>
            {
                BtnSaveClick(Event);
            };

            cancelLabel.Click += (sender, e) =>
            {
                BtnCancelClick(Event);
            };
        }
    }
}
