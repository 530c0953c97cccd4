/*
 * Shows an enter-area event as a form where the user picks one person and one area from searchable
 * dialogs, then saves or cancels through the base EventFragment. The event lives in a static field
 * set by the one-argument constructor, and OnCreateView only wires the form when that field is
 * set. Each OnResume loads persons, and only a successful persons load goes on to load areas, so
 * the two requests run in that order; each one shows the activity's indicator before it starts and
 * hides it when it completes. Both load handlers replace their adapter and discard any dialog
 * already built. Every selection and the areas load end in UpdateContent, which redraws the labels
 * and images from the event.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using MyCar.Shared;
using System;
using Android.Runtime;
using AppsLibrary.Cache;
using System.Collections.Generic;
using DataObjects;
using AppsLibrary;
using Android.Content;
using Android.Text;
using Xamarin.Essentials;
using Android.OS;
using Android.App;

namespace MyCar.Droid
{
    public class EventFragmentEnterArea : EventFragment, View.IOnClickListener
    {
        /// <summary>
        /// Static, so every instance of this fragment shares it. The parameterless constructor
        /// leaves it unchanged, so a fragment recreated through that constructor keeps showing the
        /// last event passed in.
        /// </summary>
        static EventEnterArea Event;

        /// <summary>
        /// Both dialogs are built lazily on the first button click. The load handlers set them back
        /// to null, so the next open rebuilds the dialog over the new adapter.
        /// </summary>
        AlertDialog DialogPersonList;
        AlertDialog DialogAreaList;

        ListAdapterPersons PersonListViewAdapter;
        ListAdapterAreas AreasListViewAdapter;

        /// <summary>
        /// These start empty so the adapters made in SetContent have a list before the first load
        /// returns. The load handlers replace these references rather than filling the existing
        /// lists.
        /// </summary>
        List<Area> AreasList = new List<Area>();
        List<Person> PersonsList = new List<Person>();

        ImageView avatar_image;
        ImageView area_image;
        TextView label_area_name;
        TextView label_area_address;
        TextView label_person_name;
        TextView label_person_phone;
        
        public EventFragmentEnterArea()
        {
        }

        public EventFragmentEnterArea(EventEnterArea enterArea)
        {
            Event = enterArea;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view is inflated without attaching it, because the host attaches the returned
            // view. With no event set, SetContent is skipped and no buttons or labels are wired.
            View fragmentLayout = inflater.Inflate(Resource.Layout.fragment_event_enter_area, container, false);
            if (Event != null) SetContent(fragmentLayout);
            return fragmentLayout;
        }

        public void OnClick(View v)
        {
            // The save, cancel, person and area buttons all share this one listener, set in
            // SetContent. Any other id is ignored.
            switch (v.Id)
            {
                case Resource.Id.button_area:
                    BtnAreaClick();
                    break;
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
            // This runs on every resume, not only the first, and starts the persons-then-areas
            // load chain.
            if (Event != null) GetPersons();
        }

        /// <summary>
        /// The dialog is built once and then reused until the persons reload, which discard it so
        /// the next open binds the new adapter.
        /// </summary>
        void BtnPersonClick()
        {
            if (DialogPersonList != null)
            {
                DialogPersonList.Show();
            }
            else
            {
                // The dialog keeps this inflated view, so its search text and list survive between
                // opens.
                var personDialog = Activity.LayoutInflater.Inflate(Resource.Layout.list_with_search, null);

                var listView = personDialog.FindViewById<ListView>(Resource.Id.list);

                listView.EmptyView = personDialog.FindViewById(Resource.Id.label_no_bookings);

                // The list is bound to the adapter the field holds at build time. A later reload
                // discards this whole dialog instead of rebinding the list.
                listView.Adapter = PersonListViewAdapter;
                listView.ItemClick += (sender, e) =>
                {
                    // The handler reads the field, not the bound list. The two stay the same
                    // adapter because a reload nulls this dialog before the field can point at a
                    // different one.
                    Event.Person = PersonListViewAdapter[e.Position];
                    UpdateContent();

                    if (DialogPersonList != null)
                    {
                        DialogPersonList.Dismiss();
                    }
                };

                EditText search = personDialog.FindViewById<EditText>(Resource.Id.edittext);

                View btn_close = personDialog.FindViewById(Resource.Id.image_close);
                search.TextChanged += (sender, e) =>
                {
                    // The typed text is lower-cased before filtering, so typing "ABC" searches for
                    // "abc".
                    PersonListViewAdapter.PerformSearch(e.Text.ToString().ToLower());
                };
                btn_close.Click += delegate
                {
                    // The close icon works in two steps. With text present, it clears the text,
                    // which fires TextChanged with an empty filter, and moves focus off the box.
                    // Only when the box is already empty does it close the dialog.
                    if (search.Text.Length > 0)
                    {
                        search.Text = "";
                        search.ClearFocus();
                        personDialog.RequestFocus();
                    }
                    else
                    {
                        DialogPersonList.Dismiss();
                    }
                };

                AlertDialog.Builder builder1 = new AlertDialog.Builder(Activity);
                builder1.SetView(personDialog);
                DialogPersonList = builder1.Create();
            }

            DialogPersonList.Show();
        }

        /// <summary>
        /// Same build-once pattern as the person dialog, bound to the area adapter and discarded
        /// when the areas reload.
        /// </summary>
        void BtnAreaClick()
        {
            if (DialogAreaList != null)
            {
                DialogAreaList.Show();
            }
            else
            {
                // This mirrors the person dialog over the area adapter. Here the close icon only
                // clears the text and does not move focus.
                var areaDialog = Activity.LayoutInflater.Inflate(Resource.Layout.list_with_search, null);

                var listView = areaDialog.FindViewById<ListView>(Resource.Id.list);

                listView.EmptyView = areaDialog.FindViewById(Resource.Id.label_no_bookings);

                listView.Adapter = AreasListViewAdapter;
                listView.ItemClick += (sender, e) =>
                {
                    // Picking an area replaces the whole Area object on the event, then redraws
                    // the form.
                    Event.Area = AreasListViewAdapter[e.Position];
                    UpdateContent();

                    if (DialogAreaList != null)
                    {
                        DialogAreaList.Dismiss();
                    }
                };

                EditText search = areaDialog.FindViewById<EditText>(Resource.Id.edittext);

                View btn_close = areaDialog.FindViewById(Resource.Id.image_close);
                search.TextChanged += (sender, e) =>
                {
                    AreasListViewAdapter.PerformSearch(e.Text.ToString().ToLower());
                };
                btn_close.Click += delegate
                {
                    if (search.Text.Length > 0)
                    {
                        search.Text = "";
                    }
                    else
                    {
                        DialogAreaList.Dismiss();
                    }
                };

                AlertDialog.Builder builder1 = new AlertDialog.Builder(Activity);
                builder1.SetView(areaDialog);
                DialogAreaList = builder1.Create();
            }

            DialogAreaList.Show();
        }

        void SetContent(View fragmentLayout)
        {
            // The initial adapters wrap the still-empty lists, so either dialog can open before
            // any load completes.
            PersonListViewAdapter = new ListAdapterPersons(Activity, PersonsList, true, true);
            AreasListViewAdapter = new ListAdapterAreas(Activity, AreasList);

            avatar_image = fragmentLayout.FindViewById<ImageView>(Resource.Id.image_person);
            area_image = fragmentLayout.FindViewById<ImageView>(Resource.Id.image_area);

            label_area_name = fragmentLayout.FindViewById<TextView>(Resource.Id.label_area_name);
            label_area_address = fragmentLayout.FindViewById<TextView>(Resource.Id.label_area_address);
            label_person_name = fragmentLayout.FindViewById<TextView>(Resource.Id.label_person_name);
            label_person_phone = fragmentLayout.FindViewById<TextView>(Resource.Id.label_person_phone);

            View btn_person = fragmentLayout.FindViewById(Resource.Id.button_person);
            btn_person.SetOnClickListener(this);

            View btn_area = fragmentLayout.FindViewById(Resource.Id.button_area);
            btn_area.SetOnClickListener(this);

            TextView btn_save = fragmentLayout.FindViewById<TextView>(Resource.Id.button_save);
            TextView btn_cancel = fragmentLayout.FindViewById<TextView>(Resource.Id.button_cancel);

            // An event with IdEvent 0 gets the plain save and cancel string resources. Any other
            // event keeps the button labels from the layout.
            if (Event.IdEvent == 0)
            {
                btn_save.SetText(Resource.String.btn_save);
                btn_cancel.SetText(Resource.String.btn_cancel);
            }

            btn_save.SetOnClickListener(this);
            btn_cancel.SetOnClickListener(this);

            UpdateContent();
        }

        void UpdateContent()
        {
            // IdPerson -1 marks that no person is chosen: the name label shows the no-person
            // string and the phone is blanked. Event.Person must be non-null here, and so must
            // Event.Area below.
            if (Event.Person.IdPerson == -1)
            {
                label_person_name.SetText(Resource.String.label_no_person);
                label_person_phone.Text = "";
            }
            else
            {
                label_person_name.Text = Event.Person.GetFullName();
                label_person_phone.Text = Event.Person.MobilePhone;
            }

            avatar_image.GetPersonPhoto(Event.Person, Event.Person.IdPerson, Event.Person.RFID);

            // The cache returns the area's small map as an object, which is cast to an Android
            // bitmap here.
            Android.Graphics.Bitmap image = (Android.Graphics.Bitmap)CacheMgr.GetSmallMap(Event.Area);
            area_image.SetImageBitmap(image);

            label_area_name.Text = Event.Area.Name;
            label_area_address.Text = Event.Area.GetAddress();
        }

        void BtnSaveClick()
        {
            // Saving requires a positive IdArea. An area still at 0, or below 0, shows a message
            // instead of saving. The person is not checked.
            if (Event.Area.IdArea > 0)
            {
                BtnSaveClick(Event);
            }
            else
            {
                MessageCenter.ShowMessage(Activity, "Wybierz obszar i osobę");
            }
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
            // All handling, including the indicator, the adapter and the dialog, is done inside
            // RunSafeOnUiThread.
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();
                CacheRequest req = (CacheRequest)request;

                // Timeout is checked first and returns early. The retry message is given
                // GetPersons, so retrying restarts the whole chain, areas included.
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

                    // A new adapter is created over the new list. A person dialog that already
                    // exists is discarded so the next open binds the new adapter.
                    PersonListViewAdapter = new ListAdapterPersons(Activity, PersonsList, true, true);
                    if (DialogPersonList != null)
                    {
                        DialogPersonList.Dismiss();
                        DialogPersonList = null;
                    }

                    // Areas are requested only after persons succeed, so a failed persons load
                    // leaves the areas and their dialog as they were.
                    GetAreas();
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetPersons);
                }
            });
        }

        void GetAreas()
        {
            (Activity as MainActivity).ShowIndicator();
            CacheMgr.GetAreasAsync(GetAreasComplete);
        }

        void GetAreasComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();
                CacheRequest req = (CacheRequest)request;

                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.ERROR);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetAreas);
                    return;
                }

                if (req.ResultCode == Autolog.Requests.ResultCodes.OK)
                {
                    CObjAreas objEvents = (CObjAreas)req.RequestReply;

                    AreasList = objEvents.Areas;

                    // As with persons, a new adapter replaces the old one and any existing area
                    // dialog is dismissed and dropped.
                    AreasListViewAdapter = new ListAdapterAreas(Activity, AreasList, true);
                    if (DialogAreaList != null)
                    {
                        DialogAreaList.Dismiss();
                        DialogAreaList = null;
                    }

                    // The area is defaulted only when the event has none (IdArea 0) and the list
                    // is non-empty. With three areas loaded and IdArea 0, the event takes
                    // AreasList[0]. With IdArea 7, the existing choice is kept.
                    if (AreasList.Count > 0 && Event.Area.IdArea == 0)
                    {
                        Event.Area = AreasList[0];
                    }

                    // This redraws the form so the defaulted area and the reloaded data appear.
                    // The area dialog itself is rebuilt only on the next click.
                    UpdateContent();
                }
                else
                {
                    // A failed result code offers a retry of GetAreas alone, without reloading
                    // persons.
                    MessageCenter.ShowTryAgainMessage(Activity, req.ResultCode.ToString(), GetAreas);
                }
            });
        }
    }
}
