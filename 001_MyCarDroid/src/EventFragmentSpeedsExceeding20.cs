/*
 * Lets the user assign one person to a speed-exceeding event and then save or cancel it through
 * the base EventFragment. The event sits in a static field that all instances share and that the
 * one-argument constructor sets. While that field is null, OnCreateView leaves the form unwired
 * and OnResume loads nothing. Each resume loads persons from the cache. On success the adapter is
 * replaced and, if the searchable person dialog already exists, its list is rebound to the new
 * adapter rather than the dialog being discarded. Picking a person writes it into the event, and
 * UpdateContent redraws the name, phone and photo.
 */
using System;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using MyCar.Shared;
using System.Collections.Generic;
using DataObjects;
using AppsLibrary;
using AppsLibrary.Cache;

namespace MyCar.Droid
{
    public class EventFragmentSpeedsExceeding20 : EventFragment, View.IOnClickListener
    {
        /// <summary>
        /// Static, so every instance shares it. The parameterless constructor leaves it unchanged,
        /// so a recreated fragment keeps the last event passed in.
        /// </summary>
        static EventSpeedExceeding20 Event;

        /// <summary>
        /// Created on the first person-button click and kept after that. Reloads rebind its list
        /// instead of clearing this field.
        /// </summary>
        AlertDialog DialogList;

        ListAdapterPersons PersonListViewAdapter;

        /// <summary>
        /// Starts empty so the adapter made in SetContent has a list before the first load returns.
        /// </summary>
        List<Person> PersonsList = new List<Person>();

        ImageView avatar_image;
        TextView label_person_name;
        TextView label_person_phone;

        public EventFragmentSpeedsExceeding20()
        {
        }

        public EventFragmentSpeedsExceeding20(EventSpeedExceeding20 speedExceeding20)
        {
            Event = speedExceeding20;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View fragmentLayout = inflater.Inflate(Resource.Layout.fragment_event_speeds_exceeding20, container, false);
            if (Event != null) SetContent(fragmentLayout);
            return fragmentLayout;
        }

        public void OnClick(View v)
        {
            // The save, cancel and person buttons share this listener. Any other id is ignored.
            switch (v.Id)
            {
                case Resource.Id.button_cancel:
                    BtnCancelClick();
                    break;
                case Resource.Id.button_person:
                    BtnPersonClick();
                    break;
                case Resource.Id.button_save:
                    BtnSaveClick();
                    break;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // Persons reload on every resume, not only the first.
            if (Event != null) GetPersons();
        }

        /// <summary>
        /// The dialog is built once and reused. Its list is given the current adapter whenever the
        /// persons reload.
        /// </summary>
        void BtnPersonClick()
        {
            if (DialogList != null)
            {
                DialogList.Show();
            }
            else
            {
                var personDialog = Activity.LayoutInflater.Inflate(Resource.Layout.list_with_search, null);

                var listView = personDialog.FindViewById<ListView>(Resource.Id.list);

                listView.EmptyView = personDialog.FindViewById(Resource.Id.label_no_bookings);

                // The list gets the adapter the field holds now. GetPersonsComplete later swaps in
                // each new adapter.
                listView.Adapter = PersonListViewAdapter;
                listView.ItemClick += (sender, e) =>
                {
                    // The handler reads the field, which matches the list because each reload
                    // rebinds the list to the new adapter.
                    Event.Person = PersonListViewAdapter[e.Position];
                    UpdateContent();

                    if (DialogList != null)
                    {
                        DialogList.Dismiss();
                    }
                };

                EditText search = personDialog.FindViewById<EditText>(Resource.Id.edittext);

                View btn_close = personDialog.FindViewById(Resource.Id.image_close);
                search.TextChanged += (sender, e) =>
                {
                    // The text is lower-cased before filtering, so "ABC" searches for "abc".
                    PersonListViewAdapter.PerformSearch(e.Text.ToString().ToLower());
                };
                btn_close.Click += delegate
                {
                    // With text present, the close icon only clears it, which fires TextChanged
                    // with an empty filter. With an empty box it closes the dialog.
                    if (search.Text.Length > 0)
                    {
                        search.Text = "";
                    }
                    else
                    {
                        DialogList.Dismiss();
                    }
                };

                AlertDialog.Builder builder1 = new AlertDialog.Builder(Activity);
                builder1.SetView(personDialog);
                DialogList = builder1.Create();
            }

            DialogList.Show();
        }

        void SetContent(View fragmentLayout)
        {
            // The initial adapter wraps the empty list, so the dialog can open before the first
            // load completes.
            PersonListViewAdapter = new ListAdapterPersons(Activity, PersonsList, true, true);

            avatar_image = fragmentLayout.FindViewById<ImageView>(Resource.Id.image_person);

            label_person_name = fragmentLayout.FindViewById<TextView>(Resource.Id.label_person_name);
            label_person_phone = fragmentLayout.FindViewById<TextView>(Resource.Id.label_person_phone);

            View btn_person = fragmentLayout.FindViewById(Resource.Id.button_person);

            TextView btn_save = fragmentLayout.FindViewById<TextView>(Resource.Id.button_save);
            TextView btn_cancel = fragmentLayout.FindViewById<TextView>(Resource.Id.button_cancel);

            // An event with IdEvent 0 gets the plain save and cancel string resources. Any other
            // event keeps the layout's labels.
            if (Event.IdEvent == 0)
            {
                btn_save.SetText(Resource.String.btn_save);
                btn_cancel.SetText(Resource.String.btn_cancel);
            }

            btn_save.SetOnClickListener(this);
            btn_cancel.SetOnClickListener(this);

            btn_person.SetOnClickListener(this);

            UpdateContent();
        }

        void UpdateContent()
        {
            // There is no no-person case here: the name and phone are shown as they are, so
            // Event.Person must be non-null.
            avatar_image.GetPersonPhoto(Event.Person, Event.Person.IdPerson, Event.Person.RFID);
            label_person_name.Text = Event.Person.GetFullName();
            label_person_phone.Text = Event.Person.MobilePhone;
        }

        void BtnSaveClick()
        {
            // Saves with no check on the chosen person.
            BtnSaveClick(Event);
        }

        void BtnCancelClick()
        {
            BtnCancelClick(Event);
        }

        void GetPersons()
        {
            (Activity as MainActivity).ShowIndicator();
            CacheMgr.GetPersonsAsync(GetPersonsComplete);
        }

        void GetPersonsComplete(Request request)
        {
            // All handling, including the indicator and the dialog rebind, is done inside
            // RunSafeOnUiThread.
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();
                CacheRequest req = (CacheRequest)request;

                // Timeout is checked first and returns early. The retry message runs GetPersons
                // again.
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.ERROR);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetPersons);
                    return;
                }

                if (request.ResultCode == Autolog.Requests.ResultCodes.OK)
                {
                    CObjPersons objEvents = (CObjPersons)req.RequestReply;

                    PersonsList = objEvents.Persons;

                    // A fresh adapter replaces the field. An already built dialog is given it, with
                    // any current search applied.
                    PersonListViewAdapter = new ListAdapterPersons(Activity, PersonsList, true, true);

                    if (DialogList != null)
                    {
                        // Rebinding keeps clicks and search on the same adapter. A search of "ABC"
                        // already in the box is reapplied as "abc", so the new list appears
                        // filtered to match the box.
                        DialogList.FindViewById<ListView>(Resource.Id.list).Adapter = PersonListViewAdapter;
                        var search = DialogList.FindViewById<EditText>(Resource.Id.edittext);
                        if (search.Text.Length > 0)
                            PersonListViewAdapter.PerformSearch(search.Text.ToLower());
                    }
                }
                else
                {
                    // A failed result code offers a retry of the same load.
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetPersons);
                }
            });
        }
    }
}
