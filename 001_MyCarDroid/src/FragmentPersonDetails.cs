/*
 * Shows one person's details and the stops they made over the past month, and lets the user edit
 * the person, open their route report, or turn a stop into an area. OnResume calls UpdateUI, which
 * fills the labels and avatar and starts GetRoutes. The asynchronous cache reply reaches
 * GetRoutesComplete on the UI thread, where each stop is tagged with its area and handed to the
 * adapter. For a person known only by RFID, the edit button offers to create a new person or to
 * assign the RFID to an existing one through a searchable dialog. On success,
 * SetPersonRFIDComplete swaps in the cached person and reloads. The Person field, set by the
 * constructor, is the shared state that nearly every method reads.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using DataObjects;
using Android.Graphics.Drawables;
using MyCar.Droid.Dialogs;
using AppsLibrary.Cache;
using Java.Net;
using Android.Content.PM;
using Autolog.Requests;
using AppsLibrary;
using DataObjects.Reports;
using AppsLibrary.Communication.MyCarWebService;
using static Android.Widget.AdapterView;

namespace MyCar.Droid
{
    public class FragmentPersonDetails : BaseFragment
    {
        public override string Name { get; set; } = "Szczegóły osoby";

        Android.Widget.ImageView Avatar;
        TextView BtnEdit;
        View BtnRoutes;
        View AreasLayout;
        TextView BtnWhere;
        TextView BtnWhen;

        /// <summary>
        /// Kept so that SetPersonRFIDComplete can close the picker after a successful assignment.
        /// </summary>
        AlertDialog DialogList;

        Animation FullscreenAnimation;
        Animation MinimalizeAnimation;

        bool IsFullscreen = false;
        /// <summary>
        /// First visible row at the previous scroll-state change, used to tell the scroll
        /// direction.
        /// </summary>
        int LastVisiblePosition;
        TextView LblName;
        TextView LblPhone;
        TextView LblRFID;

        Person Person;
        /// <summary>
        /// Id of the person chosen in the picker, read by SetPersonRFID and reset to 0 after
        /// success.
        /// </summary>
        int SelectedPersonId;
        ListAdapterPersonStops StopsAdapter;
        ListView StopsListView;
        ProgressBar StopsProgressBar;

        /// <summary>
        /// The list the stops adapter is built on; GetRoutesComplete replaces it with the fetched
        /// reply.
        /// </summary>
        List<RouteSegment> Routes = new List<RouteSegment>();

        public FragmentPersonDetails()
        {

        }

        /// <summary>
        /// Person is the shared state read by UpdateUI, GetRoutes and every button handler.
        /// </summary>
        public FragmentPersonDetails(Person person)
        {
            Person = person;
        }


        /// <summary>
        /// Builds a searchable dialog of all cached persons; picking one starts assigning this
        /// fragment's RFID to that person.
        /// </summary>
        void BtnPersonClick()
        {
            DialogList = null;

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            LayoutInflater inflater = Activity.LayoutInflater;
            View dialogView = inflater.Inflate(Resource.Layout.dummy_dialog_person_list_search, null);

            ListView personListView = (ListView)dialogView.FindViewById(Resource.Id.list);
            List<Person> Persons = CacheMgr.GetPersons().Persons;

            ListAdapterPersons PersonListViewAdapter = new ListAdapterPersons(Activity, Persons, true, false);

            var empty = dialogView.FindViewById(Resource.Id.empty);
            personListView.EmptyView = empty;

            personListView.Adapter = PersonListViewAdapter;
            personListView.ItemClick += (sender, e) =>
            {
                // The adapter is indexed by visible position, so this picks the right person even
                // after a search has filtered the list.
                Person person = PersonListViewAdapter[e.Position];
                
                SelectedPersonId = person.IdPerson;
                // A person who already holds an RFID triggers a confirmation first; SetPersonRFID
                // runs only if the user confirms, otherwise it runs at once.
                if (person.RFID > 0)
                    MessageCenter.ShowConfirmationMessage(Activity, "Wybrana osoba ma juz przypisany numer identyfikacyjny. Czy na pewno chesz go zastąpic?", SetPersonRFID);
                else
                    SetPersonRFID();
                
            };
            EditText search = (EditText)dialogView.FindViewById(Resource.Id.search);
            View cancel = dialogView.FindViewById(Resource.Id.btn_search);

            // The search text is lower-cased before filtering.
            search.TextChanged += (sender, e) =>
            {
                var text = e.Text.ToString().ToLower();
                PersonListViewAdapter.PerformSearch(text);
            };

            cancel.Click += (sender, e) =>
            {
                // The button clears a non-empty search on the first press and dismisses the dialog
                // on the next.
                if (search.Text.Length > 0)
                {
                    search.Text = "";
                    search.ClearFocus();
                    dialogView.RequestFocus();
                }
                else
                {
                    DialogList.Dismiss();
                }
            };

            builder.SetView(dialogView);

            // The created dialog is stored in the field so that the completion handler can dismiss
            // it.
            DialogList = builder.Create();
            DialogList.Show();
        }

        /// <summary>
        /// Requests stops from one month ago to now and shows the list spinner; the result arrives
        /// in GetRoutesComplete.
        /// </summary>
        void GetRoutes()
        {
            RoutesPersonRequest Request = new RoutesPersonRequest();
            Request.IdPerson = Person.IdPerson;
            // RFID is sent only for a person without a database id, for example one known just by
            // a card read.
            if (Person.IdPerson <= 0 && Person.RFID > 0)
                Request.RFID = Person.RFID;

            // The window is the last calendar month in UTC; called on 31 March it starts from the
            // end of February, since AddMonths clamps the day.
            Request.From = Tools.ToMyCarTime(DateTime.UtcNow.AddMonths(-1));
            Request.To = Tools.ToMyCarTime(DateTime.UtcNow);

            StopsProgressBar.Visibility = ViewStates.Visible;
            MainActivity.Log($"Call Peron Stops From {Request.From} To {Request.To}");
            // The callback may fire repeatedly while progress is reported, then once with the
            // final result.
            CacheMgr.GetRoutesPersonAsync(Request, GetRoutesComplete);
        }

        /// <summary>
        /// Runs on the UI thread and handles three outcomes: a timeout offers a retry, an
        /// in-progress report updates the indicator, and a finished request fills or retries the
        /// list.
        /// </summary>
        void GetRoutesComplete(AppsLibrary.Request request)
        {
            AppExtensions.RunSafeOnUiThread(Activity, () =>
            {
                var Request = (CacheRequest)request;

                // The fragment's view is gone, for example after navigating away, so no widgets
                // are touched.
                if (View == null)
                    return;

                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetRoutes, null);
                }
                else
                {
                    if (Request.RequestProgress == ReqProgress.InProgress)
                    {
                        MainActivity.Log("Progress - " + Request.ProgressInPercent.ToString("F2"));
                        (Activity as MainActivity).UpdateIndicator(Request.ProgressInPercent);
                        // Returning early keeps the spinner visible until the final callback
                        // arrives.
                        return;
                    }
                    else
                    {
                        if (request.ResultCode == ResultCodes.Ok)
                        {
                            (Activity as MainActivity).UpdateIndicator(100);
                            // On success the reply is a list of route segments, which replaces the
                            // adapter's data.
                            Routes = ((List<RouteSegment>)Request.RequestReply);
                            MainActivity.Log($"Ok Person Stops Count - {Routes.Count}");

                            for (int i = 0; i < Routes.Count; i++)
                            {
                                // Each stop is tagged with the id of the area containing its
                                // coordinates; StopsListView_ItemClick relies on that id being
                                // above 0.
                                Routes[i].IdArea = MapExtensions.InArea(Routes[i].LatitudeStop, Routes[i].LongitudeStop);
                            }

                            StopsAdapter.Update(Routes);
                        }
                        else
                        {
                            MainActivity.Log(Request.ResultCode.ToString());
                            MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetRoutes, null);
                        }
                    }
                }

                // The spinner is hidden after a timeout, a success or an error alike.
                StopsProgressBar.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Sends this fragment's RFID to be assigned to the person picked in the dialog and shows
        /// the busy indicator until the reply arrives.
        /// </summary>
        void SetPersonRFID()
        {
            SetPersonRFIDRequest Request = new SetPersonRFIDRequest();
            Request.IdPerson = SelectedPersonId;
            Request.NewRFID = Person.RFID;

            CacheMgr.SetPersonRFIDAsync(Request, SetPersonRFIDComplete);
            (Activity as MainActivity).ShowIndicator();
        }

        void SetPersonRFIDComplete(AppsLibrary.Request request)
        {
            AppExtensions.RunSafeOnUiThread(Activity, () =>
            {
                (Activity as MainActivity).HideIndicator();

                var Request = (CacheRequest)request;
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), SetPersonRFID, null);
                }
                else
                {
                    if (request.ResultCode == ResultCodes.Ok)
                    {
                        // The person is looked up by the picked id together with the RFID just
                        // assigned, so the screen switches to that record.
                        var person = CacheMgr.GetPerson(SelectedPersonId, Person.RFID);
                        if (person != null)
                        {
                            // The picker is closed only when it is still on screen.
                            if (DialogList.IsShowing)
                                DialogList.Dismiss();

                            SelectedPersonId = 0;
                            Person = person;
                            // Clearing the stops before UpdateUI lets the old person's stops
                            // disappear while GetRoutes fetches the new ones.
                            Routes = new List<RouteSegment>();
                            StopsAdapter.Update(Routes);
                            UpdateUI();
                        }
                    }
                    else
                    {
                        MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), SetPersonRFID, null);
                    }
                }
            });
        }

        /// <summary>
        /// Cycles the location sort: ascending turns to descending, descending to ascending, and
        /// any other state, including a time sort, starts at descending. The time button's arrow is
        /// cleared and the list is re-sorted.
        /// </summary>
        void SortByWhere(object sender, EventArgs e)
        {
            switch (StopsAdapter.SortedBy)
            {
                case ListAdapterPersonStops.SortBY.WhereAsc:
                    StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhereDesc;
                    BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_sortarrowdown, 0);
                    break;
                case ListAdapterPersonStops.SortBY.WhereDesc:
                    StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhereAsc;
                    BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_sortarrowup, 0);
                    break;
                default:
                    StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhereDesc;
                    BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_sortarrowdown, 0);
                    break;
            }
            BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, 0, 0);
            StopsAdapter.Sort();
        }

        /// <summary>
        /// Same cycle as SortByWhere, applied to the time sort; the location button's arrow is
        /// cleared.
        /// </summary>
        void SortyByWhen(object sender, EventArgs e)
        {
            switch (StopsAdapter.SortedBy)
            {
                case ListAdapterPersonStops.SortBY.WhenAsc:
                    StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhenDesc;
                    BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_sortarrowdown, 0);
                    break;
                case ListAdapterPersonStops.SortBY.WhenDesc:
                    StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhenAsc;
                    BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_sortarrowup, 0);
                    break;
                default:
                    StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhenDesc;
                    BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_sortarrowdown, 0);
                    break;
            }
            BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, 0, 0);
            StopsAdapter.Sort();
        }

        /// <summary>
        /// Works only with the Areas permission: a stop inside a known area opens that area's
        /// details, while any other stop opens a new-area editor seeded at the stop.
        /// </summary>
        private void StopsListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (MyCarWebService.Instance.IsPermitted(EMyCarPermission.Areas))
            {
                if (StopsAdapter[e.Position].IdArea > 0)
                {
                    // The area may be missing from the cache, in which case the click does
                    // nothing.
                    var area = CacheMgr.GetArea(StopsAdapter[e.Position].IdArea);
                    if (area != null)
                    {
                        (Activity as MainActivity).ReplaceFragment(new FragmentAreaDetails(area), true, false);
                    }
                }
                else
                {
                    FragmentAreaEdit FragmentAreaEdit = new FragmentAreaEdit();
                    FragmentAreaEdit.Area = new Area();
                    FragmentAreaEdit.Area.IdAreaType = 3;
                    // The seed area gets two points: the stop itself and a point 0.001 degrees of
                    // longitude to the east.
                    FragmentAreaEdit.Area.Points.Add(new AreaPointObj(1, StopsAdapter[e.Position].LongitudeStop, StopsAdapter[e.Position].LatitudeStop));
                    FragmentAreaEdit.Area.Points.Add(new AreaPointObj(2, StopsAdapter[e.Position].LongitudeStop + 0.001, StopsAdapter[e.Position].LatitudeStop));
                    // FromStops marks the editor as opened from this list.
                    FragmentAreaEdit.FromStops = true;
                    (Activity as MainActivity).ReplaceFragment(FragmentAreaEdit, true, false);
                }
            }
        }

        /// <summary>
        /// Refreshes labels, avatar and button state from Person, then reloads the stops, so each
        /// call starts a new request.
        /// </summary>
        void UpdateUI()
        {
            // Editing is possible once the person has either a database id or an RFID.
            BtnEdit.Enabled = Person.IdPerson > 0 || Person.RFID > 0 ;
            // A person with only an RFID gets the add-or-assign caption; every other person gets
            // the edit caption.
            BtnEdit.Text = (Person.IdPerson == 0 && Person.RFID > 0) ? "Dodaj/Przypisz osobę" : "Edytuj dane osoby";

            LblName.Text = Person.GetFullName();
            LblPhone.Text = Person.MobilePhone;
            LblRFID.Text = Person.RFID.ToString();

            Avatar.GetPersonPhoto(Person, Person.IdPerson, Person.RFID);

            GetRoutes();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.RequestedOrientation = ScreenOrientation.Portrait;

            // RetainInstance keeps this fragment object across configuration changes, so Person
            // and Routes survive a recreated activity.
            RetainInstance = true;
            // Use this to return your custom view for this Fragment

            View v = inflater.Inflate(Resource.Layout.fragment_person_details, container, false);

            AreasLayout = v.FindViewById(Resource.Id.ll_person_areas);

            StopsProgressBar = v.FindViewById<ProgressBar>(Resource.Id.progressBar_person_route);

            LblName = v.FindViewById<TextView>(Resource.Id.lbl_person_details_first_name);
            LblRFID = v.FindViewById<TextView>(Resource.Id.tb_person_details_rfid);
            LblPhone = v.FindViewById<TextView>(Resource.Id.tb_person_details_phone);

            BtnRoutes = v.FindViewById(Resource.Id.btn_person_details_places);
            BtnEdit = v.FindViewById<TextView>(Resource.Id.btn_person_details_edit);

            Avatar = v.FindViewById<ImageView>(Resource.Id.img_person_details_avatar);

            StopsListView = (ListView)v.FindViewById(Resource.Id.lv_car_routes);
            var empty = v.FindViewById(Resource.Id.ll_car_details_gpspoints_empty);
            StopsListView.EmptyView = empty;

            // The adapter starts on the current Routes list; later data arrives through Update.
            StopsAdapter = new ListAdapterPersonStops(Activity, Routes);
            StopsListView.Adapter = StopsAdapter;
            // The empty placeholder starts hidden so that it does not flash before the first
            // reply.
            StopsListView.EmptyView.Visibility = ViewStates.Gone;
            StopsListView.ItemClick += StopsListView_ItemClick;
            // Scrolling back toward the top minimises the header and scrolling down makes the list
            // fullscreen; going from first visible row 5 to 3 calls Minimalize.
            StopsListView.ScrollStateChanged += (s, e) =>
            {
                if (e.ScrollState == Android.Widget.ScrollState.TouchScroll)
                {
                    if (LastVisiblePosition > StopsListView.FirstVisiblePosition)
                    {
                        (Activity as MainActivity).Minimalize(null);
                    }
                    else if (StopsListView.FirstVisiblePosition > LastVisiblePosition)
                    {
                        (Activity as MainActivity).Fullscreen(null);
                    }
                }
                // Updated on every scroll-state change, including when scrolling stops.
                LastVisiblePosition = StopsListView.FirstVisiblePosition;
            };

            BtnWhere = (TextView)v.FindViewById(Resource.Id.btn_sort_where);
            BtnWhen = (TextView)v.FindViewById(Resource.Id.btn_sort_where_time);

            BtnWhere.Click += SortByWhere;
            BtnWhen.Click += SortyByWhen;

            BtnEdit.Click += delegate
            {
                // A person with only an RFID gets a chooser: item 0 opens the editor for a new
                // person and item 1 opens the assign dialog.
                if (Person.IdPerson <= 0 && Person.RFID > 0)
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                    string[] items = { "Dodaj jako nowa osoba", "Przypisz do istniejącej osoby" };
                    builder.SetItems(items, (EventHandler<DialogClickEventArgs>)delegate (object s, DialogClickEventArgs args)
                    {
                        switch (args.Which)
                        {
                            case 0:
                                (Activity as MainActivity).ReplaceFragment(new FragmentPersonEdit(Person), true, false);
                                break;
                            case 1:
                                BtnPersonClick();
                                break;
                        }
                    });
                    builder.Create();

                    builder.Show();

                }
                else
                {
                    (Activity as MainActivity).ReplaceFragment(new FragmentPersonEdit(Person), true, false);
                }
            };

            // Opens the route report for the same person.
            BtnRoutes.Click += (sender, e) =>
            {
                (Activity as MainActivity).ReplaceFragment(new FragmentRouteReport(Person), true, false);
            };

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Every return to this screen refreshes the details and fetches the stops again.
            UpdateUI();
        }
    }
}
