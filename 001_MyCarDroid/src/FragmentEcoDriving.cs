/*
 * Lists drivers or vehicles ranked by eco-driving ratings for a date range chosen in a picker. A
 * tab bar switches between the two lists, and two buttons switch the sort between the eco and the
 * safety rating. OnCreateView builds the view and wires the handlers once. OnResume, a tab change
 * and a date change all go through GetRepEco, which asks CacheMgr for a report unless the list for
 * the current type already has rows. GetRepEcoComplete then fills and sorts that list on the UI
 * thread, and tapping a row opens FragmentEcoDrivingDetails for the record and the current date
 * range.
 */
using Android.Graphics;
using Android.OS;
using Android.Text.Style;
using Android.Text;
using Android.Views;
using Android.Widget;
using AppsLibrary.Cache;
using Galtavan.Requests;
using AppsLibrary;
using System.Collections.Generic;
using System.Linq;
using DataObjects;

namespace MyCar.Droid {

    class FragmentEcoDriving : BaseFragment
    {
        /// <summary>
        /// Result code for a chosen period that is too long; it is answered with a plain message in
        /// place of a retry prompt.
        /// </summary>
        private const int ResultTooLongPeriodSelected = 40;

        public override string Name { get; set; } = "ECO driving";

        private MyCarDatePicker2 DatePicker = null;
        private ViewGroup fragment;
        private ImageView ImgEco;
        private ImageView ImgSafe;
        /// <summary>
        /// First visible row recorded at the previous scroll state change; it is used to tell which
        /// way the list moved.
        /// </summary>
        private int LastVisiblePosition = 0;
        private ListView List;
        private ListAdapterPersonEcoDriving PersonsAdapter;
        /// <summary>
        /// Both lists are handed to their adapters by reference, so they are edited in place and
        /// followed by NotifyDataSetChanged instead of being replaced.
        /// </summary>
        private List<EcoListObject> PersonsStatList = new () ;
        private EcoStatType StatType;
        private CustomTabBar TabBar;
        private ListAdapterVehicleEcoDriving VehiclesAdapter;
        private List<EcoListObject> VehiclesStatList = new() ;
        
        public FragmentEcoDriving() : base() { }

        private int EcoStatsCompare(EcoListObject obj1, EcoListObject obj2)
        {
            return obj2.EcoRating1.CompareTo(obj1.EcoRating1);
        }

        /// <summary>
        /// A non-empty list acts as a cache, so switching back to a tab does not fetch again. Date
        /// changes clear both lists first so that a fetch does happen.
        /// </summary>
        private void GetRepEco() {
            if (StatType == EcoStatType.StatsVehicles && VehiclesStatList.Count > 0)
                return;
            if (StatType == EcoStatType.StatsPersons && PersonsStatList.Count > 0)
                return;

            RepEcoRequest req = new RepEcoRequest();
            req.From = DatePicker.From.ToMyCarTime();
            req.To = DatePicker.To.ToMyCarTime();

            if (StatType == EcoStatType.StatsPersons)
            {
                // The current list is emptied and its adapter told before the request, so old rows
                // vanish while the busy indicator shows.
                PersonsStatList.Clear();
                PersonsAdapter.NotifyDataSetChanged();
                req.ReqType = RepEcoRequest.EcoRequestType.Persons;
                // The request covers every person, or in the else branch every vehicle, held in
                // the cache.
                req.PersonsIDs = AppsLibrary.Cache.CacheMgr.GetPersons().Persons.Select(v => v.IdPerson).ToList();
            }
            else
            {
                VehiclesStatList.Clear();
                VehiclesAdapter.NotifyDataSetChanged();
                req.ReqType = RepEcoRequest.EcoRequestType.Vehicles;
                req.VehiclesIDs = AppsLibrary.Cache.CacheMgr.GetVehicles().Vehicles.Select(v => v.IdMeasureObject).ToList();
            }

            // The indicator shown next is hidden in GetRepEcoComplete, which the cache calls back
            // when the request ends.
            CacheMgr.GetRepEcoAsync(req, GetRepEcoComplete);
            ((MainActivity)Activity).ShowIndicator();
        }

        private void GetRepEcoComplete(Request request) {
            // The work runs through RunSafeOnUiThread because it touches views. A timeout shows a
            // try-again prompt with GetRepEco as the retry action.
            Activity.RunSafeOnUiThread(() => {
                ((MainActivity)Activity).HideIndicator();
                var req = (CacheRequest)request;
                if (req.RequestResult == ReqResult.TimeOut) { MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetRepEco); return; }

                if (req.ResultCode == 0)
                {
                    var reply = (RepEcoReply)req.RequestReply;
                    // Only the list matching StatType at completion time is filled, and only if
                    // the reply carries records for it. A reply for the other type, arriving after
                    // a tab switch during loading, changes nothing.
                    if ( StatType == EcoStatType.StatsVehicles && reply.VehiclesRecords != null ) {
                        VehiclesStatList.Clear();
                        foreach ( var record in reply.VehiclesRecords ) {
                            VehiclesStatList.Add( new EcoListObject( record ) );
                        }
                        // Loaded lists are always ordered with Sort, whichever sort button was
                        // pressed last.
                        VehiclesStatList.Sort(Sort);
                        VehiclesAdapter.NotifyDataSetChanged();
                    }
                    if ( StatType == EcoStatType.StatsPersons && reply.PersonsRecords != null ) {
                        PersonsStatList.Clear();
                        foreach ( var record in reply.PersonsRecords ) {
                            PersonsStatList.Add( new EcoListObject( record ) );
                        }
                        PersonsStatList.Sort(Sort);
                        PersonsAdapter.NotifyDataSetChanged();
                    }
                }
                else if ((int)req.ResultCode == ResultTooLongPeriodSelected){
                    MessageCenter.ShowMessage(Activity, "Wybran zbyt długi okres czasu. Maksymalny okres to 1 miesiąc.");
                }
                else 
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetRepEco);
            });
        }

        /// <summary>
        /// e.Position indexes the list of the current StatType, which is the one behind the
        /// attached adapter. The details screen gets the record, the picker range and the picker's
        /// checked state.
        /// </summary>
        private void List_ItemClick(object sender, AdapterView.ItemClickEventArgs e) {
            ((MainActivity)Activity).ReplaceFragment(new FragmentEcoDrivingDetails( StatType == EcoStatType.StatsPersons ? PersonsStatList[e.Position] : VehiclesStatList[e.Position], DatePicker.From, DatePicker.To, DatePicker.GetChecked(), StatType ), true, false);
        }

        private int SafeStatsCompare(EcoListObject obj1, EcoListObject obj2) {
            return obj2.SafeRating.CompareTo(obj1.SafeRating);
        }

        /// <summary>
        /// Orders by EcoRating1, highest first, and by SafeRating only when both items have
        /// EcoRating1 of -1 or less. So eco 80 comes before eco 65. Two items at -1 with safe 90
        /// and 70 put 90 first. An item at -1 goes after one at 70.
        /// </summary>
        private int Sort( EcoListObject obj1, EcoListObject obj2 ) {
            if ( obj2.EcoRating1 <= -1 && obj1.EcoRating1 <= -1 ) {
                return obj2.SafeRating.CompareTo(obj1.SafeRating);
            }
            else
                return obj2.EcoRating1.CompareTo(obj1.EcoRating1);
        }

        /// <summary>
        /// Tab 0 means drivers and any other tab means vehicles. Adapter and StatType change before
        /// GetRepEco so it checks and fills the right list.
        /// </summary>
        private void TabBar_TabChanged(object sender, System.EventArgs e){
            if ( TabBar.SelectedIndex == 0 ) {
                List.Adapter = PersonsAdapter;
                StatType = EcoStatType.StatsPersons;
            } else {
                List.Adapter = VehiclesAdapter;
                StatType = EcoStatType.StatsVehicles;
            }
            GetRepEco();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
             // The view is built once and kept, so returning to this fragment reuses its rows and
             // handlers without attaching them twice.
             if (fragment == null)
            {
                fragment = (ViewGroup)inflater.Inflate(Resource.Layout.layout_fragment_eco_driving, container, false);

                List = fragment.FindViewById<ListView>(Resource.Id.list);
                List.ItemClick += List_ItemClick;
                // A fling that lowers the first visible position calls Minimalize and one that
                // raises it calls Fullscreen; the position is stored after every state change.
                List.ScrollStateChanged += (s,e) => {
                    if (e.ScrollState == ScrollState.Fling){
                        if (LastVisiblePosition > List.FirstVisiblePosition )
                            (Activity as MainActivity).Minimalize();
                        else if (List.FirstVisiblePosition > LastVisiblePosition)
                            (Activity as MainActivity).Fullscreen();
                    }
                    LastVisiblePosition = List.FirstVisiblePosition;
                };
                TabBar = fragment.FindViewById<CustomTabBar>(Resource.Id.tab_bar);
                ImgEco = fragment.FindViewById<ImageView>(Resource.Id.img_eco);
                ImgSafe = fragment.FindViewById<ImageView>(Resource.Id.img_safe);

                fragment.FindViewById(Resource.Id.btn_eco).Click += delegate {
                    ImgEco.SetImageResource(Resource.Drawable.ic_ico_eco_selected);
                    ImgSafe.SetImageResource(Resource.Drawable.ic_ico_safe_nonselected);
                    // Both lists are re-sorted in place by eco rating, highest first, so the
                    // hidden tab is already in order when shown.
                    PersonsStatList.Sort(EcoStatsCompare);
                    VehiclesStatList.Sort(EcoStatsCompare);
                    VehiclesAdapter.NotifyDataSetChanged();
                    PersonsAdapter.NotifyDataSetChanged();
                };

                fragment.FindViewById(Resource.Id.btn_safe).Click += delegate {
                    ImgEco.SetImageResource(Resource.Drawable.ic_ico_eco_nonselected);
                    ImgSafe.SetImageResource(Resource.Drawable.ic_ico_safe_selected);
                    PersonsStatList.Sort(SafeStatsCompare);
                    VehiclesStatList.Sort(SafeStatsCompare);
                    VehiclesAdapter.NotifyDataSetChanged();
                    PersonsAdapter.NotifyDataSetChanged();
                };

                
                DatePicker = fragment.FindViewById<MyCarDatePicker2>(Resource.Id.dp_date);
                // Emptying both lists stops GetRepEco's non-empty check from skipping the fetch,
                // and makes the other tab reload when it is next shown.
                DatePicker.DateChanged += (s, args) => { 
                    VehiclesStatList.Clear();
                    PersonsStatList.Clear();
                    GetRepEco();
                };

                TextView t1 = fragment.FindViewById<TextView>(Resource.Id.textView11);
                TextView t2 = fragment.FindViewById<TextView>(Resource.Id.textView14);
                SpannableString sp = new SpannableString(t1.Text);
                // Bolds the first three characters of t1 and the first four of t2; the layout
                // texts must be at least that long.
                sp.SetSpan(new StyleSpan(TypefaceStyle.Bold), 0, 3, 0);
                t1.TextFormatted = sp;
                sp = new SpannableString(t2.Text);
                sp.SetSpan(new StyleSpan(TypefaceStyle.Bold), 0, 4, 0);
                t2.TextFormatted = sp;

                // Tab order must match TabBar_TabChanged: index 0 is drivers and index 1 is
                // vehicles.
                TabBar.AddView(new CustomTab(Activity, GravityFlags.Center, 13) { Title = "Kierowcy", ImageRes = Resource.Drawable.ic_reports_tabbar_person });
                TabBar.AddView(new CustomTab(Activity, GravityFlags.Center, 13) { Title = "Pojazdy", ImageRes = Resource.Drawable.ic_reports_tabbar_vehicle });
                TabBar.TabChanged += TabBar_TabChanged;

                PersonsAdapter = new ListAdapterPersonEcoDriving(Activity, PersonsStatList);
                VehiclesAdapter = new ListAdapterVehicleEcoDriving(Activity, VehiclesStatList);
                // The drivers list shows first, matching tab 0.
                List.Adapter = PersonsAdapter;
            }
            return fragment;
        }

        public override void OnResume()
        {
            base.OnResume();
            DatePicker.Invalidate();
            // OnResume runs after OnCreateView, so DatePicker is already set; if the current list
            // already has rows, nothing is fetched.
            GetRepEco();
        }
    }
}
