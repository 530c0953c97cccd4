/*
 * Lists notification triggers as events that can be searched, added and edited. Each resume drops
 * the adapter and requests triggers from the cache. On completion, area-entry triggers flagged for
 * area monitoring are removed and the rest are converted to events. Events are sorted by IdEvent
 * and shown through a new adapter. The search bar and its add button work only through the adapter
 * and do nothing while it is null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;
using MyCar.Shared.Extensions;

namespace MyCar.Droid
{
    public class FragmentNotificationsSettings : BaseFragment
    {
        private int LastVisiblePosition;
        private SearchBar SBar;
        private ListAdapterEvents TriggerListAdapter;
        private ListView TriggerListView;
        private List<Trigger> TriggersList;
        public List<Event> Events;
        public override string Name { get; set; } = "Ustawienia powiadomień";

        public FragmentNotificationsSettings() { }

        public bool IsFullScreen
        {
            // The list counts as full screen when its layout weight is 90; a small tolerance is
            // used because the weight is a float.
            get { return Math.Abs(((LinearLayout.LayoutParams)TriggerListView.LayoutParameters).Weight - 90f) < 1e-5f; }
        }

        private void GetTriggersComplete(Request request)
        {
            this.Activity.RunSafeOnUiThread(() =>
            {
                (this.Activity as MainActivity).HideIndicator();
                CacheRequest r = (CacheRequest)request;
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Warning);
                    Activity.ShowTryAgainMessage(request.RequestResult.ToString(), () =>
                    {
                        ReloadTriggerList();

                    });
                    return;
                }
                if (request.ResultCode == ResultCodes.Success)
                {
                    CObjTriggers conv = (CObjTriggers)r.RequestReply;
                    TriggersList = conv.Trigers;
                    if (TriggersList == null)
                        return;

                    // After RemoveAt, i is stepped back so the element shifted into slot i is also
                    // checked. For example, in [monitoring A, B], A is removed, i goes to -1 and
                    // then 0, and B is checked.
                    for (int i = 0; i < TriggersList.Count; i++)
                    {
                        if (TriggersList[i] is TriggerEntryArea)
                        {
                            TriggerEntryArea tr = (TriggerEntryArea)TriggersList[i];
                            if (tr.Params.IsAreaMonitoring)
                            {
                                TriggersList.RemoveAt(i);
                                i--;
                            }
                        }
                    }

                    Events = new List<Event>();
                    foreach (Trigger t in TriggersList)
                    {
                        // Triggers for which the factory returns null get no row.
                        Event ev = EventFactory.CreateEvent(t);
                        if (ev != null)
                        {
                            Events.Add(ev);
                        }
                    }

                    Events.Sort((e1, e2) => e1.IdEvent.CompareTo(e2.IdEvent));
                    TriggerListAdapter = new ListAdapterEvents(Activity, Events);
                    TriggerListView.Adapter = TriggerListAdapter;
                    // On a fling, the list minimises the screen when the first visible row went
                    // down since the last state change and goes full screen when it went up.
                    // LastVisiblePosition is updated on every scroll state change, not only on
                    // flings.
                    TriggerListView.ScrollStateChanged += (s, e) =>
                    {
                        if (e.ScrollState == ScrollState.Fling)
                        {
                            var mainActivity = Activity as MainActivity;
                            if (LastVisiblePosition > TriggerListView.FirstVisiblePosition)
                            {
                                mainActivity.Minimalize();
                            }
                            else if (TriggerListView.FirstVisiblePosition > LastVisiblePosition)
                            {
                                mainActivity.Fullscreen();
                            }
                        }

                        LastVisiblePosition = TriggerListView.FirstVisiblePosition;
                    };
                }
                else
                {
                    Activity.ShowTryAgainMessage(request.ResultCode.ToString(), () =>
                    {
                        ReloadTriggerList();

                    });
                }
            });
        }

        private void SetAdapterOnSwitch()
        {
            if (TriggerListAdapter == null)
                return;
        }

        /// <summary>
        /// Reuses existing Events when present; otherwise it requests triggers and lets the
        /// completion build them.
        /// </summary>
        private void SetTriggerListIfNeeded()
        {
            if (Events == null)
            {
                CacheMgr.GetTriggersAsync(GetTriggersComplete);
            }
            else
            {
                if (TriggerListAdapter == null)
                {
                    TriggerListAdapter = new ListAdapterEvents(Activity, Events);
                    SetAdapterOnSwitch();
                }

                TriggerListView.Adapter = TriggerListAdapter;
            }
        }
        
        public void BtnAddClick()
        {
            TriggerListAdapter?.ShowAvailableEventsListDialog();
        }

        public override View OnCreateView(LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragment_alarms_settings, container, false);
            SBar = v.FindViewById<SearchBar>(Resource.Id.search_bar);
            SBar.Title = "Ustawienia powiadomień";
            SBar.BtnAddVisible = true;
            SBar.RightBtnClick += (s, e) =>
            {
                BtnAddClick();
            };
            SBar.TextChanged += (sender, e) =>
            {
                TriggerListAdapter?.PerformSearch(e.Text.ToString());
            };

            TriggerListView = (ListView)v.FindViewById(Resource.Id.triggerList);
            // The tapped row supplies its own edit fragment; rows that return null open nothing.
            TriggerListView.ItemClick += (sender, e) =>
            {
                if (TriggerListAdapter == null)
                    return;
                Android.App.Fragment fr = TriggerListAdapter[e.Position].GetEditFragment();
                if (fr != null)
                {
                    (Activity as MainActivity).ReplaceFragment(fr, addToBackStack: true, animate: true);
                }
            };

            return v;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// When Events is still null, both calls request triggers, so two completions can arrive,
        /// and each builds its own adapter.
        /// </summary>
        public override void OnResume()
        {
            SetTriggerListIfNeeded();
            ReloadTriggerList();

            base.OnResume();
        }

        /// <summary>
        /// Clearing the adapter first makes search, add and item taps no-ops until the reply sets a
        /// new one.
        /// </summary>
        public void ReloadTriggerList()
        {
            this.TriggerListAdapter = null;
            CacheMgr.GetTriggersAsync(GetTriggersComplete);
        }
    }
}
