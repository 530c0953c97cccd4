/*
 * Shows eco and safety driving details for one person or one vehicle over a date range, refreshing
 * them from the server when the range changes. The constructor stores the list entry, the range
 * and the selected range option. OnCreateView builds the views and shows the entry's current
 * values. A date change calls GetRepEco, whose completion replaces the report figures and, when
 * the statistics tab is open, chains into GetRoutes. GetRoutes recomputes route totals into the
 * same shared Stat object, and the StatsLoaded flag stops repeat route fetches until the next
 * report request clears it.
 */
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;
using System;
using System.Collections.Generic;

namespace MyCar.Droid
{
	/// <summary>
	/// Implements the pager listener so that swiping pages moves the tab bar, while
	/// TabBar_TabChanged moves the pager the other way.
	/// </summary>
	internal class FragmentEcoDrivingDetails : BaseFragment, ViewPager.IOnPageChangeListener
	{
        #region fields

        /// <summary>
        /// Zero-based position of the third tab added in OnCreateView (Eco 0, Safe 1, Statystyki
        /// 2), the only tab that triggers a route download.
        /// </summary>
        private const int RoutesStatsTabIndex = 2;
        private CustomPagerAdapter adapter;
		private ImageView Avatar;
		private ImageView AvatarFrame;
		private View AvatarLayout;
		private MyCarDatePicker2 DatePicker;
		private EcoBar EcoBar;
		private ViewGroup fragment;
		private DateTime From;
		/// <summary>
		/// Resource id of the range option chosen in the date picker; compared with rbChooseOwn to
		/// set RangesOnly.
		/// </summary>
		private int IdChecked;
		private ViewPager pager;
		private TextView RegNum;
		private EcoBar SafeBar;
		/// <summary>
		/// Shared, mutable entry: both completions write into it, and UpdateStats hands it to the
		/// adapter.
		/// </summary>
		private EcoListObject Stat;
		private EcoStatType StatType;
		private CustomTabBar TabBar;
		private DateTime To;
		private TextView TVName;
		public override string Name { get; set; } = "Szczegóły ECO driving";

		#endregion fields

		#region main
		/// <summary>
		/// Only stores values; views do not exist yet, so no request is sent here.
		/// </summary>
		public FragmentEcoDrivingDetails(EcoListObject obj, DateTime from, DateTime to, int id, EcoStatType type) : base()
		{
			Stat = obj;
			From = from;
			To = to;
			StatType = type;
			IdChecked = id;
		}
		/// <summary>
		/// Reads the range from DatePicker rather than From/To, so it needs OnCreateView to have
		/// run. Exactly one id is sent, in the list that matches StatType.
		/// </summary>
		private void GetRepEco()
		{
			RepEcoRequest request = new RepEcoRequest();
			// The report range is converted directly, while GetRoutes converts to UTC before
			// ToMyCarTime.
			request.From = DatePicker.From.ToMyCarTime();
            request.To = DatePicker.To.ToMyCarTime();
			request.ReqType = (StatType == EcoStatType.Person ? RepEcoRequest.EcoRequestType.RepPersonEco : RepEcoRequest.EcoRequestType.RepVehicleEco);
			if(StatType == EcoStatType.Person)
            {
				request.ReqType = RepEcoRequest.EcoRequestType.RepPersonEco;
				request.PersonsIDs = new List<int>() { Stat.Id };
            }
			else
            {
				request.ReqType = RepEcoRequest.EcoRequestType.RepVehicleEco;
				request.VehiclesIDs = new List<int>() { Stat.Id };
			}
			// Cleared before the request so that the next GetRoutes downloads routes for the new
			// range.
			StatsLoaded = false;
            CacheMgr.GetRepEcoAsync(request, GetRepEcoComplete);
			(Activity as MainActivity).ShowIndicator();
		}

        /// <summary>
        /// Runs the handling on the UI thread because every branch touches views or dialogs. The
        /// timeout branch and the generic error branch offer a retry that calls GetRepEco again.
        /// </summary>
        void GetRepEcoComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var cr = (CacheRequest)request;
                if (cr.RequestResult == ReqResult.Timeout)
                {
					(Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetRepEco);
                    return;
                }
                else if (cr.ResultCode == ResultCodes.OK)
				{
					var reply = (RepEcoReply)cr.RequestReply;
					// Only the first record of the matching list is used.
					var repEco = StatType == EcoStatType.Person ? reply.PersonsRecords : reply.VehiclesRecords;
					// With no record, a placeholder with zero length and speed is applied so the
					// view still refreshes.
					if (repEco.Count > 0)
						Stat.ChangeStats(repEco[0]);
					else
						Stat.ChangeStats(new RepEcoRecord() { RoutesLen = 0, MaxSpeed = 0, RoutesTime = 1 });
					UpdateStats();
                    // On the statistics tab the indicator stays up, and GetRoutes or its
                    // completion hides it; otherwise it is hidden here.
                    if (TabBar.SelectedIndex == RoutesStatsTabIndex)
                        GetRoutes();
                    else
                        (Activity as MainActivity).HideIndicator();
                }
                else if (cr.ResultCode == ResultCodes.ParameterError)
                {
                    (Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowMessage(Activity, "Wybrano zbyt długi ores czasu. Maksymalny okres to 1 miesiąc.");
                }
                else
				{
					(Activity as MainActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetRepEco);
				}
			});
		}

		/// <summary>
		/// Hides the indicator even on the early return, because GetRepEcoComplete leaves it shown
		/// before calling this.
		/// </summary>
		private void GetRoutes()
		{
			if(StatsLoaded)
            {
                (Activity as MainActivity).HideIndicator();
                return;
            }
			if (StatType == EcoStatType.Person)
			{
				RoutesPersonRequest request = new RoutesPersonRequest();
				// Both range ends go to UTC first, then into the server time format.
				request.From = DatePicker.From.ToUniversalTime().ToMyCarTime();
                request.To = DatePicker.To.ToUniversalTime().ToMyCarTime();
                request.IdPerson = Stat.Id;
				(Activity as MainActivity).ShowIndicator();
                (Activity as MainActivity).UpdateIndicator(0);
                CacheMgr.GetRoutesPersonAsync(request, GetRoutesComplete);
			}
			else
			{
				RoutesRequest request = new RoutesRequest();
				request.From = DatePicker.From.ToUniversalTime().ToMyCarTime();
                request.To = DatePicker.To.ToUniversalTime().ToMyCarTime();
                request.VehicleId = Stat.Id;
				(Activity as MainActivity).ShowIndicator();
                (Activity as MainActivity).UpdateIndicator(0);
                CacheMgr.GetRoutesAsync(request, GetRoutesComplete);
			}
		}

		/// <summary>
		/// True once route totals are computed for the current range; set only by GetRoutesComplete
		/// and cleared only by GetRepEco.
		/// </summary>
		private bool StatsLoaded;
		/// <summary>
		/// Can be called several times for one request: unfinished progress calls update the
		/// indicator and return early, leaving it visible. Every other branch, including timeout,
		/// ends by hiding it.
		/// </summary>
		private void GetRoutesComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var cr = (CacheRequest)request;
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Warn);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetRoutes);
                }
				else if(cr.RequestProgress != ReqProgress.Finished)
				{
					MainActivity.Log("Progress - " + cr.ProgressInPercent.ToString("F2"), TTools.Log.Logs.LogLevel.Info);
					(Activity as MainActivity).UpdateIndicator(cr.ProgressInPercent);
					return;
				}
				else if (request.ResultCode == ResultCodes.OK)
				{
					(Activity as MainActivity).UpdateIndicator(100);
					var routes = (List<RouteSegment>)cr.RequestReply;
					// These fields are reset before summing, so the report values for them are
					// overwritten.
					Stat.RoutesLen = 0;
					Stat.RoutesCount = routes.Count;
					Stat.AvgSpeed = 0;
					Stat.MaxSpeed = 0;
					Stat.RoutesLenTo10Cnt = 0;
					Stat.RoutesLenTo100Cnt = 0;
					Stat.RoutesLenOver100Cnt = 0;
					// Buckets by length: above 100 goes to over-100, above 10 up to 100 goes to
					// to-100, and 10 or less goes to to-10. For lengths 5, 10, 50 and 150 the
					// counts are 2, 1 and 1.
					foreach (var r in routes)
					{
						Stat.RoutesLen += r.Length;
						// The sum of per-route averages becomes an unweighted mean below: routes
						// averaging 40 and 60 give 50, whatever their lengths.
						Stat.AvgSpeed += r.SpeedAvg;
						if (r.SpeedMax > Stat.MaxSpeed)
							Stat.MaxSpeed = r.SpeedMax;
						if(r.Length > 100)
                        {
							Stat.RoutesLenOver100Cnt++;
                        }
						else if(r.Length > 10)
                        {
							Stat.RoutesLenTo100Cnt++;
                        }
						else
                        {
							Stat.RoutesLenTo10Cnt++;
                        }
					}
					// Skips the division when there are no routes, leaving AvgSpeed at 0.
					if (routes.Count > 0)
						Stat.AvgSpeed = Stat.AvgSpeed / routes.Count;
					UpdateStats();
					StatsLoaded = true;
				}
				else
				{
					MainActivity.Log(request.ResultCode.ToString(), TTools.Log.Logs.LogLevel.Info);
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetRoutes);
				}
				(Activity as MainActivity).HideIndicator();
			});
		}

        private void TabBar_TabChanged(object sender, EventArgs e)
        {
            pager.CurrentItem = TabBar.SelectedIndex;
            if (TabBar.SelectedIndex == RoutesStatsTabIndex)
            {
                GetRoutes();
            }
        }

		/// <summary>
		/// For a person, the name and photo come from the cached person record; for a vehicle, they
		/// come from the entry itself.
		/// </summary>
		private void UpdateStats()
		{
			if (StatType == EcoStatType.Person)
			{
				var person = CacheMgr.GetPerson(Stat.Id);
				Avatar.GetPersonPhoto(person, Stat.Id);
				TVName.Text = person.GetFullName(Activity);
				RegNum.Text = "";
			}
			else
			{
				TVName.Text = Stat.VehName;
				RegNum.Text = Stat.RegNum;
			}
			adapter.Stat = Stat;
			// Adding 0.5 and truncating rounds non-negative ratings half up: 72.5 gives 73, and
			// 72.4 gives 72.
			SafeBar.BarValue = (int)(Stat.SafeRating + 0.5);
			EcoBar.BarValue = (int)(Stat.EcoRating1 + 0.5);
		}

        #endregion main

        #region UI
        /// <summary>
        /// SetDate runs before the DateChanged handler is attached, so it cannot start a report
        /// request from here.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            fragment = (ViewGroup)inflater.Inflate(Resource.Layout.FragmentEcoStatDetails, container, false);
            TabBar = fragment.FindViewById<CustomTabBar>(Resource.Id.tabBarEcoDriving);
            EcoBar = fragment.FindViewById<EcoBar>(Resource.Id.EcoBarEcoDriving);
			SafeBar = fragment.FindViewById<EcoBar>(Resource.Id.SafeBarEcoDriving);
			SafeBar.Title = "Safe";
			SafeBar.BarColor=Resource.Color.colorGreen;
			SafeBar.BarBackground=Resource.Drawable.CircleContainerGreen;
			// -1 marks the bars as having no value until UpdateStats sets real ratings.
			SafeBar.BarValue = -1;
			EcoBar.BarValue = -1;
			TVName = (TextView)fragment.FindViewById(Resource.Id.tvEcoDrivingPersonName);
            RegNum = (TextView)fragment.FindViewById(Resource.Id.tvEcoDrivingRegNum);
			Avatar = (ImageView)fragment.FindViewById(Resource.Id.ivEcoDrivingPersonAvatar);
			AvatarFrame = (ImageView)fragment.FindViewById(Resource.Id.ivEcoDrivingPersonAvatarFrame);
			AvatarLayout = fragment.FindViewById(Resource.Id.NameLayoutEcoDriving);
            View btnBack = fragment.FindViewById(Resource.Id.btnEcoDrivingMenuBack);
            btnBack.Click += (s, e) => Activity?.OnBackPressed();
            DatePicker = fragment.FindViewById<MyCarDatePicker2>(Resource.Id.DatePickerEcoDriving);
			DatePicker.SetDate(From, To, IdChecked);
			DatePicker.DateChanged += (s, args) =>
			{
				GetRepEco();
			};
			DatePicker.RangesOnlyChanged += (s, e) =>
			{
			};
			// Only the custom option lets the picker leave preset ranges.
			DatePicker.RangesOnly = IdChecked != Resource.Id.rbChooseOwn;
			// The tabs' order fixes their indices, which RoutesStatsTabIndex relies on.
			TabBar.AddView(new CustomTab(Activity, Android.Views.GravityFlags.Center, 13) { Title = "Eco", ImageRes = Resource.Drawable.EcoDrivingStat });
			TabBar.AddView(new CustomTab(Activity, Android.Views.GravityFlags.Center, 13) { Title = "Safe", ImageRes = Resource.Drawable.safe_icon });
            TabBar.AddView(new CustomTab(Activity, Android.Views.GravityFlags.Center, 13) { Title = "Statystyki", ImageRes = Resource.Drawable.selectedoptstats });
            TabBar.TabChanged += TabBar_TabChanged;
			pager = fragment.FindViewById<AndroidX.ViewPager.Widget.ViewPager>(Resource.Id.EcoDrivingviewPager);
			pager.AddOnPageChangeListener(this);
            adapter = new CustomPagerAdapter(Activity, Stat);
            pager.Adapter = adapter;
			if (StatType == EcoStatType.Person)
			{
				AvatarLayout.Visibility = ViewStates.Visible;
                Avatar.SetImageResource(Resource.Drawable.profile_picture);
            }
			// Fills the views from the entry passed to the constructor, without any request.
			UpdateStats();
			return fragment;
		}

		#endregion UI
		
		#region IOnPageChangeListener
		public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
		{
		}

		public void OnPageScrollStateChanged(int state)
		{
		}

		public void OnPageSelected(int position)
		{
			TabBar.ChangeTab(position);
		}
		#endregion
	}
}
