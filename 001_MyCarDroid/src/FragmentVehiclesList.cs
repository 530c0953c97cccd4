/*
 * Shows the vehicle list screen as four tabs (all vehicles, tacho, e-TOLL, SENT) that share one
 * ListView by swapping its adapter. SetContent runs once, when the layout is first inflated, and
 * wires the search bar, filters, adapters, tabs and timers. While the fragment is resumed, a
 * 5-second timer asks CacheMgr for vehicle statuses. The completion callback merges cached
 * vehicles with those statuses, feeds three adapters, passes addresses to the tacho view model,
 * and refreshes tab counts and visibility. Tacho data is collected through a one-shot 100 ms timer
 * each time the tacho tab is selected. Per-tab click counts are kept in shared preferences and
 * decide whether empty e-TOLL and SENT tabs are hidden.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using DataObjects;
using Alfa.DataTypes;
using AppsLibrary.Cache;
using AppsLibrary;
using Autolog.Requests;
using MyCar.Droid.CustomViews;
using MyCar.ViewModels;
using static DataObjects.CommunicationObjectsExtensions;

namespace MyCar.Droid
{
    public partial class FragmentVehiclesList : BaseFragment
    {
        /// <summary>
        /// Shared-preference keys for how many times each tab was selected; SetContent reads them
        /// and TabBar_TabChanged increments them.
        /// </summary>
        private const string SentGeoTabClickCountPreferenceKey = "SentGeoTabClickCount1";
        private const string EtollTabClickCountPreferenceKey = "EtollTabClickCount1";

        SearchBar SearchBarView;
        CustomTabBar TabBarView;
        ListView VehiclesListView;
        View fragmentLayout;

        /// <summary>
        /// Polls vehicle statuses every 5 seconds; OnPause stops it and OnResume starts it again.
        /// </summary>
        System.Timers.Timer UpdateTimer;
        /// <summary>
        /// One-shot delay before tacho collection; its handler stops it, so each start gives
        /// exactly one collection.
        /// </summary>
        System.Timers.Timer TachoStartTimer;

        public override string Name { get; set; } = "Pojazdy";

        List<Vehicle> VehiclesList;
        List<VehicleStatusInfo> VehiclesStatusList;

        ListAdapterVehicles VehiclesListViewAdapter;
        ListAdapterTacho TachoListViewAdapter;
        ListAdapterEtoll EtollListViewAdapter;
        ListAdapterSentGeo SentGeoListViewAdapter;

        #region Filter

        Droid.CustomViews.FiltersView FiltersView;
        /// <summary>
        /// Built once in SetContent; FiltersView and the adapters hold the same filter objects, so
        /// toggling a filter in FiltersView changes what the adapters match.
        /// </summary>
        List<IFilter> _TachoFilters, _VehicleFilters, _EtollFilters, _SentGeoFilters;

        #endregion

        #region Tabs

        CustomTab _AllVehiclesTab, _TachoTab, _EtollTab, _SentTab;
        View EtollEmptyLayout;
        View SentGeoEmptyLayout;

        #endregion

        #region Etoll and SentGeo treatment

        /// <summary>
        /// Loaded from shared preferences; once a count reaches 10, UpdateTabs may hide that tab
        /// while it is empty.
        /// </summary>
        int _EtollTabClickCount;
        int _SentGeoTabClickCount;

        #endregion

        /// <summary>
        /// TachoVehicles backs TachoListViewAdapter, and AnyTachoVehicles decides whether the tacho
        /// tab is shown.
        /// </summary>
        TachoListViewModel ViewModel = new TachoListViewModel();

        int LastVisiblePosition = 0;

        /// <summary>
        /// Called once per fragment instance from OnCreateView, with the freshly inflated layout.
        /// </summary>
        void SetContent(View fragmentLayout)
        {
            SearchBarView = fragmentLayout.FindViewById<SearchBar>(Resource.Id.SearchBarView);
            SearchBarView.Title = "Pojazdy";
            // Re-runs the search on all four adapters, not only the visible one, so switching tabs
            // shows results for the current text; the lambda reads the adapters when it runs, so
            // they can be created further down.
            SearchBarView.TextChanged += (sender, e) => {
                VehiclesListViewAdapter.PerformSearch(e.Text.ToString());
                TachoListViewAdapter.PerformSearch(e.Text.ToString());
                EtollListViewAdapter.PerformSearch(e.Text.ToString());
                SentGeoListViewAdapter.PerformSearch(e.Text.ToString());
                FiltersView.RefreshFilters();
            };

            SearchBarView.LeftBtnClick += (sender, e) =>
            {
                Alfa.Zaldero.MobileMeasurement.VehicleSearchClick();
            };

            VehiclesListView = fragmentLayout.FindViewById<ListView>(Resource.Id.listView);
            VehiclesListView.ItemClick += VehiclesListView_ItemClick;
            
            // The add button and its handler exist only outside the pro version.
            if (!AppsLibrary.Cache.CacheMgr.IsProVersion)
            {
                SearchBarView.BtnAddVisible = true;
                SearchBarView.RightBtnClick += (s, e) =>
                {
                    Alfa.Zaldero.MobileMeasurement.VehicleAddClick();
                    ((MainActivity)Activity).ReplaceFragment(new FragmentVehicleEdit(), true);
                };
            }

            FiltersView = fragmentLayout.FindViewById<Droid.CustomViews.FiltersView>(Resource.Id.filtersView);
            // A filter toggle re-applies the current search text to every adapter, which
            // re-evaluates the filters.
            FiltersView.FiltersChanged += (sender, args) =>
            {
                VehiclesListViewAdapter.PerformSearch(SearchBarView.SearchText);
                TachoListViewAdapter.PerformSearch(SearchBarView.SearchText);
                EtollListViewAdapter.PerformSearch(SearchBarView.SearchText);
                SentGeoListViewAdapter.PerformSearch(SearchBarView.SearchText);
            };

            _VehicleFilters = new List<IFilter>
            {
                new VehicleStateFilter(VehicleState.InDrive),
                new VehicleStateFilter(VehicleState.ParkingWithoutUser),
                new VehicleStateFilter(VehicleState.NoData),
                new VehicleStateFilter(VehicleState.Service)
            };

            _TachoFilters = new List<IFilter>
            {
                new TachoStateFilter(TachoViewModel.ETachoStatus.Active),
                new TachoStateFilter(TachoViewModel.ETachoStatus.Deactivated),
                new TachoStateFilter(TachoViewModel.ETachoStatus.Unknown),
                new TachoStateFilter(TachoViewModel.ETachoStatus.NoData)
            };

            _EtollFilters = new List<IFilter>
            {
                new EtollStateFilter(ETollStatus.OK),
                new EtollStateFilter(ETollStatus.Unknown),
                new EtollStateFilter(ETollStatus.Deactivated)
            };

            _SentGeoFilters = new List<IFilter>
            {
                new SentGeoStateFilter(SentgeoState.Zero),
                new SentGeoStateFilter(SentgeoState.Unknown),
                new SentGeoStateFilter(SentgeoState.Formed)
            };

            // Cast keeps the same filter objects but views them through the typed interface each
            // adapter expects; a filter lacking that interface would throw InvalidCastException
            // here.
            VehiclesListViewAdapter = new ListAdapterVehicles(Activity, _VehicleFilters.Cast<Droid.CustomViews.IFilter<VehicleLisObject>>().ToList());
            TachoListViewAdapter = new ListAdapterTacho(Activity, ViewModel.TachoVehicles, _TachoFilters.Cast<Droid.CustomViews.IFilter<MyCar.ViewModels.TachoViewModel>>().ToList());
            EtollListViewAdapter = new ListAdapterEtoll(Activity, _EtollFilters.Cast<Droid.CustomViews.IFilter<VehicleLisObject>>().ToList());
            SentGeoListViewAdapter = new ListAdapterSentGeo(Activity, _SentGeoFilters.Cast<Droid.CustomViews.IFilter<VehicleLisObject>>().ToList());

            // Starts with the vehicle-state filters because tab 0 is the first one selected.
            FiltersView.SetFilters(_VehicleFilters);


            // The one ListView whose Adapter the tab handler swaps.
            VehiclesListView.Adapter = VehiclesListViewAdapter;
            VehiclesListView.ScrollStateChanged += VehiclesListView_ScrollStateChanged;

            TabBarView = fragmentLayout.FindViewById<CustomTabBar>(Resource.Id.tabbar);

            _AllVehiclesTab = new CustomTab(Activity, GravityFlags.Center, 13)
            {
                Title = "Wszystkie"
            };
            _TachoTab = new CustomTab(Activity, GravityFlags.Center, 13)
            {
                Title = "Tacho"
            };
            _EtollTab = new CustomTab(Activity, GravityFlags.Center, 13)
            {
                Title = "e-TOLL"
            };
            _SentTab = new CustomTab(Activity, GravityFlags.Center, 13)
            {
                Title = "SENT"
            };

            // Insertion order fixes the tab indices 0 to 3 that both switch statements use on
            // SelectedIndex.
            TabBarView.AddView(_AllVehiclesTab);
            TabBarView.AddView(_TachoTab);
            TabBarView.AddView(_EtollTab);
            TabBarView.AddView(_SentTab);
            TabBarView.TabChanged += TabBar_TabChanged;

            // Initial tacho tab visibility; UpdateTabs re-evaluates it after each status update
            // and tab change.
            if(!ViewModel.AnyTachoVehicles)
            {
                _TachoTab.Visibility = ViewStates.Gone;
            }


            //Update timer start
            UpdateTimer = new System.Timers.Timer();
            // 5000 ms between status requests.
            UpdateTimer.Interval = 5000;
            UpdateTimer.Elapsed += UpdateTimerMethod;
            UpdateTimer.Start();

            // Not started here; only selecting tab 1 starts it.
            TachoStartTimer = new System.Timers.Timer();
            TachoStartTimer.Interval = 100;
            TachoStartTimer.Elapsed += TachoStartTimer_Elapsed;

            EtollEmptyLayout = fragmentLayout.FindViewById(Resource.Id.EtollEmptyLayout);
            SentGeoEmptyLayout = fragmentLayout.FindViewById(Resource.Id.SentGeoEmptyLayout);

            // Missing keys default the counts to 0.
            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(Activity);
            _EtollTabClickCount = preferences.GetInt(EtollTabClickCountPreferenceKey, 0);
            _SentGeoTabClickCount = preferences.GetInt(SentGeoTabClickCountPreferenceKey, 0);
        }

        /// <summary>
        /// Elapsed fires on a timer thread, so the timer is stopped first and the work is posted to
        /// the UI thread; exceptions from the async lambda are caught and printed.
        /// </summary>
        void TachoStartTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TachoStartTimer.Stop();
            Activity.RunSafeOnUiThread(async () =>
            {
                try
                {
                    await StartCollectingTachoData();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            });
        }

        /// <summary>
        /// Only a TachoVehicles change re-applies the search and refreshes filter counts, posted to
        /// the UI thread before touching the adapter and views.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.TachoVehicles))
            {
                Activity.RunSafeOnUiThread(() =>
                {
                    TachoListViewAdapter.PerformSearch(SearchBarView.SearchText);
                    FiltersView.RefreshFilters();
                });
            }
        }

        /// <summary>
        /// Each case re-applies the search, swaps the filter set and adapter, and sets the empty
        /// layouts. For tabs 2 and 3, an adapter with TotalCount 0 hides the list and shows that
        /// tab's empty layout.
        /// </summary>
        void TabBar_TabChanged(object sender, System.EventArgs e)
        {
            switch (TabBarView.SelectedIndex)
            {
                case 0:
                    VehiclesListViewAdapter.PerformSearch(SearchBarView.SearchText);
                    FiltersView.SetFilters(_VehicleFilters);
                    VehiclesListView.Adapter = VehiclesListViewAdapter;
                    EtollEmptyLayout.Visibility = ViewStates.Gone;
                    SentGeoEmptyLayout.Visibility = ViewStates.Gone;
                    VehiclesListView.Visibility = ViewStates.Visible;
                    break;
                case 1:
                    TachoListViewAdapter.PerformSearch(SearchBarView.SearchText);
                    FiltersView.SetFilters(_TachoFilters);
                    VehiclesListView.Adapter = TachoListViewAdapter;
                    // Each selection of tab 1 schedules tacho collection 100 ms later.
                    TachoStartTimer.Start();
                    EtollEmptyLayout.Visibility = ViewStates.Gone;
                    SentGeoEmptyLayout.Visibility = ViewStates.Gone;
                    VehiclesListView.Visibility = ViewStates.Visible;
                    break;
                case 2:
                    EtollListViewAdapter.PerformSearch(SearchBarView.SearchText);
                    FiltersView.SetFilters(_EtollFilters);
                    VehiclesListView.Adapter = EtollListViewAdapter;
                    SentGeoEmptyLayout.Visibility = ViewStates.Gone;
                    if (EtollListViewAdapter.TotalCount == 0)
                    {
                        VehiclesListView.Visibility = ViewStates.Gone;
                        EtollEmptyLayout.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        EtollEmptyLayout.Visibility = ViewStates.Gone;
                        VehiclesListView.Visibility = ViewStates.Visible;
                    }

                    // Pre-increment stores the count including this click, committed
                    // synchronously; for example 9 becomes 10, after which an empty e-TOLL tab is
                    // hidden once another tab is selected.
                    PreferenceManager.GetDefaultSharedPreferences(Activity).Edit().PutInt(EtollTabClickCountPreferenceKey, ++_EtollTabClickCount).Commit();
                    break;
                case 3:
                    SentGeoListViewAdapter.PerformSearch(SearchBarView.SearchText);
                    FiltersView.SetFilters(_SentGeoFilters);
                    VehiclesListView.Adapter = SentGeoListViewAdapter;
                    EtollEmptyLayout.Visibility = ViewStates.Gone;
                    if (SentGeoListViewAdapter.TotalCount == 0)
                    {
                        SentGeoEmptyLayout.Visibility = ViewStates.Visible;
                        VehiclesListView.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        SentGeoEmptyLayout.Visibility = ViewStates.Gone;
                        VehiclesListView.Visibility = ViewStates.Visible;
                    }
                    
                    PreferenceManager.GetDefaultSharedPreferences(Activity).Edit().PutInt(SentGeoTabClickCountPreferenceKey, ++_SentGeoTabClickCount).Commit();
                    break;
            }

            // Runs after SelectedIndex has its new value, so the tab just selected stays visible
            // even when empty.
            UpdateTabs();
        }

        /// <summary>
        /// On failure, shows a try-again message whose action calls this method again, so retries
        /// go on only while the user chooses them.
        /// </summary>
        async System.Threading.Tasks.Task StartCollectingTachoData()
        {
            bool success = await ViewModel.Start();
            if (!success)
            {
                MessageCenter.ShowTryAgainMessage(Activity,
                    "Nie udało się pobrać danych z tachografów",
                     async () =>
                     {
                         await StartCollectingTachoData();
                     });
            }
        }

        /// <summary>
        /// Tab 0 has no detail screen; tabs 1 to 3 open details for the clicked item from the
        /// adapter currently shown.
        /// </summary>
        private void VehiclesListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            switch (TabBarView.SelectedIndex)
            {
                case 0:
                    break;
                case 1:
                    var viewModel = TachoListViewAdapter[e.Position];
                    // && binds tighter than ||, so details are refused when the model is not
                    // initialized, or when both slots are empty; the message then tells which of
                    // the two cases applies.
                    if (!viewModel.Initialized || viewModel.Slot1Model.IsEmpty && viewModel.Slot2Model.IsEmpty)
                    {
                        var message = viewModel.Initialized ? "Brak karty kierowcy w tachografie" : "Nie pobrano jeszcze danych z tachografu";
                        MessageCenter.ShowMessage(Activity, viewModel.VehicleName, message);
                    }
                    else
                    {
                        (Activity as MainActivity).ReplaceFragment(new FragmentTachoDetails(TachoListViewAdapter[e.Position]), true);
                    }
                    break;
                case 2:
                    (Activity as MainActivity).ReplaceFragment(new FragmentEtollDetails(EtollListViewAdapter[e.Position]), true);
                    break;
                case 3:
                    (Activity as MainActivity).ReplaceFragment(new FragmentSentGeoDetails(SentGeoListViewAdapter[e.Position]), true);
                    break;
            }
        }

        /// <summary>
        /// Runs on a timer thread and only issues the request; GetVehiclesStatusListComplete does
        /// the UI work.
        /// </summary>
        private void UpdateTimerMethod(Object sender, System.Timers.ElapsedEventArgs e)
        {
            CacheMgr.GetStatusVehiclesAsync(GetVehiclesStatusListComplete);
        }

        /// <summary>
        /// The inflated layout is kept in fragmentLayout, so a later call returns the same view and
        /// SetContent does not wire a second set of handlers.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (fragmentLayout == null)
            {
                fragmentLayout = inflater.Inflate(Resource.Layout.FragmentVehiclesList, container, false);

                SetContent(fragmentLayout);
            }
            return fragmentLayout;
        }

        /// <summary>
        /// Undoes OnResume: status updates are deactivated, polling stops and the view model
        /// handler is removed, so no updates reach the UI while paused.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            CacheMgr.DeactivateVehiclesStatus();

            UpdateTimer.Stop();

            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        /// <summary>
        /// The indicator is hidden again in GetVehiclesStatusListComplete; the immediate request
        /// means data arrives without waiting for the first 5-second tick.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            (Activity as MainActivity).ShowIndicator();
            UpdateTimer.Start();

            CacheMgr.ActivateVehiclesStatus();
            CacheMgr.GetStatusVehiclesAsync(GetVehiclesStatusListComplete);

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Tab titles carry item counts; the tacho title uses the adapter's Count, while the others
        /// use TotalCount.
        /// </summary>
        void UpdateCounts()
        {
            _AllVehiclesTab.Title = $"Wszystkie ({VehiclesListViewAdapter.TotalCount})";
            _TachoTab.Title = $"Tacho ({TachoListViewAdapter.Count})";
            _EtollTab.Title = $"e-TOLL ({EtollListViewAdapter.TotalCount})";
            _SentTab.Title = $"SENT ({SentGeoListViewAdapter.TotalCount})";
            UpdateTabs();
        }

        /// <summary>
        /// A tab is hidden only when it has nothing to show and is not the selected tab. E-TOLL and
        /// SENT must also have been clicked at least 10 times, so an empty SENT tab with a count of
        /// 12 disappears while tab 0 is selected. When all three tabs are hidden, the whole bar
        /// goes, leaving only the all-vehicles list.
        /// </summary>
        void UpdateTabs()
        {
            if (EtollListViewAdapter.TotalCount == 0 && TabBarView.SelectedIndex != 2 && _EtollTabClickCount >= 10)
            {
                _EtollTab.Visibility = ViewStates.Gone;
            }
            else
            {
                _EtollTab.Visibility = ViewStates.Visible;
            }

            if (SentGeoListViewAdapter.TotalCount == 0 && TabBarView.SelectedIndex != 3 && _SentGeoTabClickCount >= 10)
            {
                _SentTab.Visibility = ViewStates.Gone;
            }
            else
            {
                _SentTab.Visibility = ViewStates.Visible;
            }

            _TachoTab.Visibility = (!ViewModel.AnyTachoVehicles && TabBarView.SelectedIndex != 1) ? ViewStates.Gone : ViewStates.Visible;

            if (_TachoTab.Visibility == ViewStates.Gone &&
                _EtollTab.Visibility == ViewStates.Gone &&
                _SentTab.Visibility == ViewStates.Gone)
            {
                TabBarView.Visibility = ViewStates.Gone;
            }
            else
            {
                TabBarView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Callback for the status request; all view work is posted to the UI thread. A timeout and
        /// a non-Ok result code are only logged, and the indicator is hidden in every branch.
        /// </summary>
        private void GetVehiclesStatusListComplete(BaseRequest request)
        {
            CacheRequest cRequest = (CacheRequest)request;

            Activity.RunSafeOnUiThread(() =>
            {
                if (request.RequestResult == ReqResult.Timeout)
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
                else if (request.ResultCode == ResultCodes.Ok)
                {
                    CObjStatusVehicles stateVehicles = (CObjStatusVehicles)cRequest.RequestReply;

                    MainActivity.Log("statusVehicles Count = " + stateVehicles.Vehicles.Count.ToString());
                    VehiclesStatusList = stateVehicles.Vehicles;
                    // Statuses come from the reply, while the vehicles themselves come from the
                    // cache; the two are joined in GetListViewObjects.
                    VehiclesList = AppsLibrary.Cache.CacheMgr.GetVehicles().Vehicles;

                    var _viewObjectList = GetListViewObjects(VehiclesList, VehiclesStatusList);
                    VehiclesListViewAdapter.Update(_viewObjectList, SearchBarView.SearchText);
                    EtollListViewAdapter.Update(_viewObjectList, SearchBarView.SearchText);
                    SentGeoListViewAdapter.Update(_viewObjectList, SearchBarView.SearchText);

                    // Addresses keyed by vehicle id; ToDictionary throws ArgumentException if two
                    // statuses share an IdVehicle.
                    Dictionary<int, string> adressesDict = VehiclesStatusList.ToDictionary(x => x.IdVehicle, x => x.Address);

                    ViewModel.UpdateAdresses(adressesDict);

                    FiltersView.RefreshFilters();
                    UpdateCounts();
                }
                else
                {
                    MainActivity.Log("statusVehicles result code - " + request.ResultCode.ToString());
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Builds one list object per cached vehicle and pairs it with the first status whose
        /// IdVehicle equals the vehicle's IdMeasureObject. The driver name is chosen in order: not
        /// in drive gives the missing text; a person found by RFID gives the full name; an RFID
        /// above 0 gives "ID:" plus the number; otherwise the not-logged text. The result is sorted
        /// with VehicleLisObject's default comparison.
        /// </summary>
        private List<VehicleLisObject> GetListViewObjects(List<Vehicle> vehicleList, List<VehicleStatusInfo> statusList)
        {
            List<VehicleLisObject> tmpList = new List<VehicleLisObject>();
            // Falls back to " - " when Context is null.
            string DriverNameMissing = this.Context?.GetString(Resource.String.item_statusVehicles_DriverNameMissing) ?? " - ";
            string driverNameNotLogged = Context.GetString(Resource.String.item_statusVehicles_DriverNameNotLogged);

			foreach (var vehicle in vehicleList)
            {
                // Linear search per vehicle; stat is null when no status matches.
                var stat = statusList.FirstOrDefault(v => v.IdVehicle == vehicle.IdMeasureObject);
                VehicleLisObject tmp = new VehicleLisObject(stat, vehicle);

                Person persons = AppsLibrary.Cache.CacheMgr.GetPerson(0, tmp.RFID);

                if (tmp.State != VehicleState.InDrive)
                {
                    tmp.DriverName = DriverNameMissing;
                }
                else if (persons != null)
                {
                    tmp.DriverName = persons.GetFullName(null);
                }
                else if (tmp.RFID > 0L)
                {
                    tmp.DriverName = "ID:" + tmp.RFID.ToString();
                }
                else
                {
                    tmp.DriverName = driverNameNotLogged;
                }

                tmpList.Add(tmp);
            }

            tmpList.Sort();

            return tmpList;
        }
    }
}
