/*
 * Shows one area's details: its name and address, a cached map image, a monitoring checkbox with a
 * nested SMS checkbox, and a sortable list of area entries from the past month. The checkboxes
 * mirror cached triggers rather than their own clicked state. Each trigger change is sent through
 * CacheMgr with a completion callback that moves to the UI thread, hides the indicator, offers a
 * retry on timeout or error and redraws the checkboxes from the cache. OnResume refreshes
 * triggers, the map image and the entry list.
 */
using System;
using System.Collections.Generic;
using Android.Gms.Common;
using Android.Graphics;
using Android.Helpers;
using Android.Views;
using Android.Widget;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;
using LogLevel = TTools.Log.Logs.LogLevel;

namespace MyCar.Droid
{
	public class FragmentAreaDetails : BaseFragment
	{
		public override string Name { get; set; } = "Szczegóły obszaru";

		private View areas_layout;
		private View fragmentLayout;

		private View AreasLayout;
		private TextView BtnWhere;
		private TextView BtnWhen;
		private CheckBox ChMonitored;
		private CheckBox ChSMS;
		bool IsFullScren;
		/// <summary>
		/// First visible list row recorded at the previous scroll state change, used to tell which
		/// way a fling went.
		/// </summary>
		private int LastVisiblePosition;
		private ImageView map;

		private Area mArea;
		/// <summary>
		/// Entries loaded for this area; the field outlives view recreation, so GetAreaStops
		/// requests them only while the list is empty.
		/// </summary>
		private List<AreaEnter> AreaEnters = new List<AreaEnter>();

		private ListAdapterAreaStops StopsAdapter;

		private ListView StopsListView;

		private ProgressBar StopsProgressBar;

		public FragmentAreaDetails() { }

		public FragmentAreaDetails(Area area)
		{
			// Every other member reads this area, so this constructor is the one that makes the
			// screen usable.
			mArea = area;
		}

		/// <summary>
		/// Scans the cached triggers for the first active area-entry trigger with monitoring on for
		/// this area. As a side effect it copies that trigger's id into mArea.IdTrigger, which SMS,
		/// DelTrigger and ModTriggerNotify look up, so this must be read before them; when nothing
		/// matches, IdTrigger is left as it was.
		/// </summary>
		public bool Monitored
		{
			get
			{
				var triggers = AppsLibrary.Cache.CacheMgr.GetTriggers().Trigers;

				foreach (var trigger in triggers)
				{
					if (trigger.Active && trigger.Type == TriggerType.PersonAreaEntryEvent && (trigger as TriggerEntryArea).Params.IsAreaMonitoring && (trigger as TriggerEntryArea).Params.AreaID == mArea.IdArea)
					{
						mArea.IdTrigger = trigger.IdTrigger;
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// True only when the trigger at mArea.IdTrigger exists and has Notify off; AddTrigger
		/// creates triggers with Notify false, so a freshly monitored area shows SMS checked.
		/// </summary>
		public bool SMS 
		{
			get
			{
				var trigger = CacheMgr.GetTriggerByID(mArea.IdTrigger);
				return trigger != null && !trigger.Notify;
			}
		}


		private void AddTrigger()
		{
			var trigger = new TriggerEntryArea();
			trigger.Type = TriggerType.PersonAreaEntryEvent;
			trigger.Params.AreaID = mArea.IdArea;
			trigger.Params.PersonID = -1;
			trigger.Params.IsAreaMonitoring = true;
			trigger.Notify = false;

			CacheMgr.AddTriggerAsync(trigger, AddTriggerComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		private void AddTriggerComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();
				
				var cacheRequest = request as CacheRequest;
				if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", LogLevel.Error);
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), AddTrigger);
					return;
				}

				if (request.ResultCode == ResultCodes.OK)
				{
					// On success the reply holds the new trigger id, stored on the area and in the
					// cache so Monitored and SMS can find it.
					var triggerID = (int)cacheRequest.RequestReply;
					mArea.IdTrigger = triggerID;
					CacheMgr.SetAreaTrigger(mArea.IdArea, triggerID);
					UpdateCheckboxes();
				}
				else
				{
					// Redrawing from the cache undoes the checkbox's own toggle, since no trigger
					// was created.
					UpdateCheckboxes();
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), AddTrigger);
				}
			});
		}

		private void BtnAreaEditClick()
		{
			(Activity as MainActivity).ReplaceFragment(new FragmentAreaEdit(mArea));
		}

		private void BtnInfoEditClick()
		{
			(Activity as MainActivity).ReplaceFragment(new FragmentAreaInfoEdit(mArea));
		}

		private void BtnMonitored_TouchUpInside(object sender, EventArgs e)
		{
			// Decides from the cached triggers, not from the checkbox, which has already toggled
			// itself by the time Click fires.
			if (Monitored)
			{
				DelTrigger();
				return;
			}

			AddTrigger();
		}

		private void BtnSMS_TouchUpInside(object sender, EventArgs e)
		{
			ModTriggerNotify();
		}

		private void DelTrigger()
		{
			var trigger = CacheMgr.GetTriggerByID(mArea.IdTrigger);
			if (trigger != null)
			{
				trigger.Notify = !trigger.Notify;
				CacheMgr.DelTriggerAsync(trigger.IdTrigger, DelTriggerNotifyComplete);
				(Activity as MainActivity).ShowIndicator();
			}
		}

		private void DelTriggerNotifyComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();

				if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", LogLevel.Error);
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), DelTrigger);
				}
				else if (request.ResultCode == ResultCodes.OK)
				{
					// Zero clears the link between area and trigger, both on the area and in the
					// cache.
					mArea.IdTrigger = 0;
					CacheMgr.SetAreaTrigger(mArea.IdArea, 0);
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), DelTrigger);
				}
				// Runs for every outcome, so after a failure the checkbox returns to the cached
				// state.
				UpdateCheckboxes();
			});
		}

		private void GetAreaEntersComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var cacheRequest = request as CacheRequest;
				// The callback can arrive after the fragment has left the screen; then nothing is
				// touched.
				if (View == null || Activity == null)
				{
					return;
				}

				if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", LogLevel.Error);
					// A retry through GetAreaStops sends a new request, because AreaEnters is
					// still empty after a failure.
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetAreaStops);
				}
				else if (cacheRequest.RequestProgress == AppsLibrary.ReqProgress.Receiving)
				{
					MainActivity.Log("Progress - " + cacheRequest.ProgressInPercent.ToString("F2"));
					(Activity as MainActivity).UpdateIndicator(cacheRequest.ProgressInPercent);
					return;
				}
				else if (request.ResultCode == ResultCodes.OK)
				{
					(Activity as MainActivity).UpdateIndicator(100);
					var reply = (AreaEntersReply)cacheRequest.RequestReply;
					this.AreaEnters = reply.Enters;
					MainActivity.Log($"Ok Area Stops Count - {AreaEnters.Count}");
					StopsAdapter.Update(AreaEnters);
				}
				else
				{
					MainActivity.Log(request.ResultCode.ToString());
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetAreaStops);
				}

				StopsProgressBar.Visibility = ViewStates.Gone;
			});
		}

		private void GetAreaStops()
		{
			if (AreaEnters.Count == 0)
			{
				var request = new AreaEntersRequest();
				// Asks for entries starting one month before now, taken in UTC and converted with
				// ToMyCarTime.
				request.From = DateTime.UtcNow.AddMonths(-1).ToMyCarTime();
				request.IdArea = mArea.IdArea;
				StopsProgressBar.Visibility = ViewStates.Visible;
				MainActivity.Log($"Call Area Stops From {request.From}");
				CacheMgr.GetAreaEntersAsync(request, GetAreaEntersComplete);
			}
			else
			{
				StopsProgressBar.Visibility = ViewStates.Gone;
				StopsAdapter = new ListAdapterAreaStops(Activity, AreaEnters);
				StopsListView.Adapter = StopsAdapter;
			}

		}

		private void ModTriggerNotify()
		{
			var trigger = CacheMgr.GetTriggerByID(mArea.IdTrigger);
			if (trigger != null)
			{
				// The cached trigger is flipped before sending, so the request carries the new
				// value; the completion flips it back on failure.
				trigger.Notify = !trigger.Notify;
				CacheMgr.ModTriggerAsync(trigger, ModTriggerNotifyComplete);
				(Activity as MainActivity).ShowIndicator();
			}
		}

		private void ModTriggerNotifyComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();

				if (request.RequestResult == AppsLibrary.ReqResult.Timeout || request.ResultCode != ResultCodes.OK)
				{
					// Restore the cached value so that a retry sends the intended value again.
					var trigger = CacheMgr.GetTriggerByID(mArea.IdTrigger);
					if (trigger != null)
					{
						trigger.Notify = !trigger.Notify;
					}
				}

				if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", LogLevel.Error);
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), ModTriggerNotify);
				}
				else if (request.ResultCode == ResultCodes.OK)
				{
					UpdateCheckboxes();
				}
				else
				{
					UpdateCheckboxes();
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), ModTriggerNotify);
				}
			});
		}

		/// <summary>
		/// Runs from OnCreateView each time the view is created, binding views and attaching
		/// handlers.
		/// </summary>
		private void SetContent(View fragmentView)
		{
			AreasLayout = fragmentView.FindViewById(Resource.Id.areas_head);

			StopsProgressBar = fragmentView.FindViewById<ProgressBar>(Resource.Id.StopsProgressBar);
			areas_layout = fragmentView.FindViewById(Resource.Id.areas_head);

			map = (ImageView)fragmentView.FindViewById(Resource.Id.map);
			TextView areaName = (TextView)fragmentView.FindViewById(Resource.Id.area_name);
			if (mArea.Name != null)
			{
				areaName.Text = mArea.Name;
			}

			TextView areaInfo = (TextView)fragmentView.FindViewById(Resource.Id.area_info);
			areaInfo.Text = mArea.GetAddress();

			ChMonitored = (CheckBox)fragmentView.FindViewById(Resource.Id.monitored);
			ChMonitored.Click += BtnMonitored_TouchUpInside;
			// Whenever the monitored state changes, the SMS box is shown or hidden and forced
			// checked; UpdateCheckboxes sets ChMonitored before ChSMS, so the cached SMS value
			// wins.
			ChMonitored.CheckedChange += (sender, e) =>
			{
				if (e.IsChecked)
				{
					ChSMS.Visibility = ViewStates.Visible;
				}
				else
				{
					ChSMS.Visibility = ViewStates.Gone;
				}
				ChSMS.Checked = true;
			};

			ChSMS = (CheckBox)fragmentView.FindViewById(Resource.Id.notify_sms);
			ChSMS.Click += BtnSMS_TouchUpInside;

			// Needs both checkboxes bound, so it comes after ChSMS is found.
			UpdateCheckboxes();

			map.Click += (sender, e) => 
			{
				// The area editor needs Google Play services; without them the platform's error
				// dialog for the returned code is shown instead.
				int queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Activity);
				if (queryResult == ConnectionResult.Success)
				{
					BtnAreaEditClick();
				}
				else
				{
					GoogleApiAvailability.Instance.GetErrorDialog(Activity, queryResult, 0).Show();
				}
			};

			View R_header = fragmentView.FindViewById(Resource.Id.R_header);
			R_header.Click += (sender, e) =>
			{
				BtnInfoEditClick();
			};

			BtnWhere = (TextView)fragmentView.FindViewById(Resource.Id.sortWhere);
			BtnWhen = (TextView)fragmentView.FindViewById(Resource.Id.sortWhen);

			BtnWhere.Click += SortByWhere;
			BtnWhen.Click += SortyByWhen;

			StopsListView = (ListView)fragmentView.FindViewById(Resource.Id.scrollView);
			StopsListView.EmptyView = fragmentView.FindViewById(Resource.Id.emtytext);
			StopsAdapter = new ListAdapterAreaStops(Activity, AreaEnters);
			StopsListView.Adapter = StopsAdapter;

			StopsListView.EmptyView.Visibility = ViewStates.Gone;
			StopsListView.ItemClick += StopsListView_ItemClick;
			// On a fling the first visible row is compared with the one recorded last time: 5 then
			// 2 minimalizes the activity, 2 then 5 makes it fullscreen. The position is recorded
			// on every scroll state change, not only on flings.
			StopsListView.ScrollStateChanged += (s, e) =>
			{
				// Descide whether to go into fullscreen mode
				if (e.ScrollState == Android.Widget.ScrollState.Fling)
				{
					if (LastVisiblePosition > StopsListView.FirstVisiblePosition) // going up
					{
						(Activity as MainActivity).Minimalize(null);
					}
					else if (StopsListView.FirstVisiblePosition > LastVisiblePosition) // going down
					{
						(Activity as MainActivity).Fullscreen(null);
					}
				}
				LastVisiblePosition = StopsListView.FirstVisiblePosition;
			};
		}

		/// <summary>
		/// Cycles the place sort: ascending becomes descending and back, and any other sort,
		/// including a time sort, starts at descending. The arrow on this header shows the
		/// direction, the other header's arrow is cleared, and the adapter re-sorts.
		/// </summary>
		private void SortByWhere(object sender, EventArgs e)
		{
			switch (StopsAdapter.SortedBy)
			{
				case ListAdapterAreaStops.SortBY.WhereAsc:
					StopsAdapter.SortedBy = ListAdapterAreaStops.SortBY.WhereDesc;
					BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_keyboard_arrow_down, 0);
					break;
				case ListAdapterAreaStops.SortBY.WhereDesc:
					StopsAdapter.SortedBy = ListAdapterAreaStops.SortBY.WhereAsc;
					BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_keyboard_arrow_up, 0);
					break;
				default:
					StopsAdapter.SortedBy = ListAdapterAreaStops.SortBY.WhereDesc;
					BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_keyboard_arrow_down, 0);
					break;
			}
			BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, 0, 0);
			StopsAdapter.Sort();
		}

		/// <summary>
		/// Same cycle as SortByWhere, for the time column.
		/// </summary>
		private void SortyByWhen(object sender, EventArgs e)
		{
			switch (StopsAdapter.SortedBy)
			{
				case ListAdapterAreaStops.SortBY.WhenAsc:
					StopsAdapter.SortedBy = ListAdapterAreaStops.SortBY.WhenDesc;
					BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_keyboard_arrow_down, 0);
					break;
				case ListAdapterAreaStops.SortBY.WhenDesc:
					StopsAdapter.SortedBy = ListAdapterAreaStops.SortBY.WhenAsc;
					BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_keyboard_arrow_up, 0);
					break;
				default:
					StopsAdapter.SortedBy = ListAdapterAreaStops.SortBY.WhenDesc;
					BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_keyboard_arrow_down, 0);
					break;
			}
			BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, 0, 0);
			StopsAdapter.Sort();
		}

		private void StopsListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Opens the person only with the person configuration permission and a positive person
			// id on the entry, and only if the cache returns that person.
			if (AppsLibrary.Communication.MyCarWebService.MyCarWebService.Instance.IsPermitted(AppsLibrary.Communication.MyCarWebService.EMyCarPermission.PersonConfiguration) && StopsAdapter[e.Position].IdPerson > 0)
			{
				Person person = AppsLibrary.Cache.CacheMgr.GetPerson(StopsAdapter[e.Position].IdPerson, -1);

				if (person != null)
					(Activity as MainActivity).ReplaceFragment(new FragmentPersonDetails(person));
			}
		}

		private void UpdateCheckboxes()
		{
			if (Monitored)
			{
				ChSMS.Visibility = ViewStates.Visible;
				ChMonitored.Checked = true;
			}
			else
			{
				ChSMS.Visibility = ViewStates.Gone;
				ChMonitored.Checked = false;
			}

			// Setting ChMonitored above can fire its CheckedChange handler, which forces SMS
			// checked; this runs afterwards so the cached value replaces it.
			if (SMS)
			{
				ChSMS.Checked = true;
			}
			else
			{
				ChSMS.Checked = false;
			}
		}

		private void UpdateContent()
		{
			// Shows the area's map image from the cache, cast to a Bitmap.
			map.SetImageBitmap((Bitmap)CacheMgr.GetMap(mArea));
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_area_details, container, false);
			SetContent(view);
			return view;
		}

		public override void OnResume()
		{
			base.OnResume();

			// Refreshes cached triggers without a callback; the checkboxes use whatever the cache
			// holds when they are next drawn.
			CacheMgr.GetTriggersAsync();
			UpdateContent();
			GetAreaStops();
		}
	}


}
