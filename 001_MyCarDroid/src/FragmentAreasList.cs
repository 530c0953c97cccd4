/*
 * Shows a searchable list of areas fetched asynchronously from the cache manager, with a radio
 * filter for monitored areas. Tapping an item opens a details fragment and the add button opens an
 * edit fragment. OnCreateView builds the views and the adapter through SetContent before
 * OnActivityCreated starts the fetch, so the adapter already exists when the reply arrives. The
 * completion callback moves to the UI thread, replaces the list and reapplies the current search
 * text; timeouts and non-OK result codes offer a retry that repeats the whole fetch. Flings shrink
 * or restore the host activity depending on scroll direction.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using AppsLibrary.Settings;
using DataObjects;
using MyCar.Fragments;
using MyCar.Shared;
using TTools.Log;

namespace MyCar.Droid
{
    public class FragmentAreasList : BaseFragment, IComparer<Area>
    {        
        public override string Name { get; set; } = "Miejsca";

        private ListView AreasListView;
        private ListAdapterAreas AreasListViewAdapter;
        private SearchBar SBar;
        private List<Area> AreasList = new List<Area>();
        /// <summary>
        /// First visible row recorded at each scroll-state change; a fling compares the current
        /// first row with it to tell the scroll direction.
        /// </summary>
        private int LastVisiblePosition;

        public FragmentAreasList() { }

        /// <summary>
        /// Also used as the retry action in GetAreasComplete, so each retry shows the indicator
        /// again and issues a new request.
        /// </summary>
        private void GetAreas()
        {
            (Activity as MainActivity).ShowIndicator();
            MainActivity.Log("Call", Logs.LogLevel.DEBUG);
            CacheMgr.GetAreasAsync(GetAreasComplete);
        }

        private void GetAreasComplete(Request request)
        {
            // Hiding the indicator comes first, so every outcome below, whether success, timeout
            // or error code, clears it.
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();

                CacheRequest req = (CacheRequest) request;

                // Timeout is checked on the base request before ResultCode, so a timed-out request
                // shows the result name rather than a code.
                if (request.RequestResult == ReqResult.TIMEOUT)
                {
                    MainActivity.Log("Timeout", Logs.LogLevel.ERROR);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetAreas);
                    return;
                }

                if (req.ResultCode == Autolog.Requests.ResultCodes.RESULT_CODE_OK)
                {
                    CObjAreas reply = (CObjAreas) req.RequestReply;
                    // AreasList now refers to the reply's own list, so the in-place Reverse below
                    // also reverses reply.Areas.
                    AreasList = reply.Areas;
                    MainActivity.Log($"Ilosc pobranych obszarow - {AreasList.Count}", Logs.LogLevel.DEBUG);
                   AreasList.Reverse();
                   
                   // Update swaps the adapter's source list and refilters with the text already
                   // typed, so a search entered during loading is kept.
                   AreasListViewAdapter.Update(AreasList, SBar.SearchText);
                
                    return;
                }

                MainActivity.Log(req.ResultCode.ToString(), Logs.LogLevel.DEBUG);
                MessageCenter.ShowTryAgainMessage(Activity, req.ResultCode.ToString(), GetAreas);
            });
        }

        private void SetContent(View fragmentLayout)
        {
            SBar = fragmentLayout.FindViewById<SearchBar>(Resource.Id.SearchBarForAreadList);
            SBar.Title = "Obszary";
            // Each keystroke refilters the full source list, and the radio filter setting stays
            // applied.
            SBar.TextChanged += (sender, e) =>
            {
                AreasListViewAdapter.PerformSearch(e.Text.ToString());
            };

            SBar.BtnAddVisible = true;
            SBar.RightBtnClick += (s, e) =>
            {
                (Activity as MainActivity).ReplaceFragment(new FragmentAreaInfoEdit(), true, false);
            };
            
            AreasListViewAdapter = new ListAdapterAreas(Activity, AreasList);
            AreasListView = (ListView) fragmentLayout.FindViewById(Resource.Id.ListOfAreas);
            AreasListView.Adapter = AreasListViewAdapter;

            AreasListView.ItemClick += (sender, e) =>
            {
               (Activity as MainActivity).ReplaceFragment(new FragmentAreaDetails(AreasListViewAdapter[e.Position]), true);
                 
            };
            AreasListView.ScrollStateChanged += (s, e) =>
            {
                if (e.ScrollState == ScrollState.Fling)
                {
                    // A smaller first visible row means the list moved toward the top, which
                    // minimizes the host; a larger one restores full screen; equal positions do
                    // nothing. For example, a last row of 10 and a current row of 4 call
                    // Minimalize.
                    if (LastVisiblePosition > AreasListView.FirstVisiblePosition)
                    {
                        (Activity as MainActivity).Minimalize();
                    }
                    else if (AreasListView.FirstVisiblePosition > LastVisiblePosition)
                    {
                        (Activity as MainActivity).Fullscreen();
                    }
                }
                // Updated on every state change, not only on flings, so the next fling compares
                // against the position at the previous state change.
                LastVisiblePosition = AreasListView.FirstVisiblePosition;
            };

            var groupFilter = fragmentLayout.FindViewById<RadioGroup>(Resource.Id.areas_group_filter);
            groupFilter.CheckedChange += (sender, e) =>
            {
                switch (e.CheckedId)
                {
                    case Resource.Id.rb_all:
                        AreasListViewAdapter.OnlyMonitored = false;
                        break;
                    case Resource.Id.rb_monitored:
                        AreasListViewAdapter.OnlyMonitored = true;
                        break;
                }
                // Reapplies the current search text so the new monitored setting takes effect at
                // once.
                AreasListViewAdapter.PerformSearch(SBar.SearchText.ToString());
            };
        }

        /// <summary>
        /// Orders areas by Name with string.CompareTo; a null Name on x throws.
        /// </summary>
        public int Compare(Area x, Area y)
        {
            return x.Name.CompareTo(y.Name);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            GetAreas();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.FragmentAreaList, container, false);

            SetContent(v);

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();
        }
    }
}
