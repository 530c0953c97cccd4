/*
 * Shows a searchable, filterable list of persons and refills it from the cache manager.
 * OnCreateView inflates the layout, and SetContent wires the search bar, list, tab bar and radio
 * group to one ListAdapterPersons. Each resume calls GetPersons. Its completion sorts the reply by
 * last name and gives it to the adapter with the current search text. It then chains into
 * UnknownPersons, which may append entries for unrecognised RFIDs and hides the progress indicator
 * shown at the start. The filter controls and the search bar only change adapter state and rerun
 * its search.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppsLibrary.Communication.MyCarWebService;
using AppsLibrary;
using AutologAPIRequests.Requests;
using DataObjects;

namespace MyCar.Droid
{
	public class FragmentPersonList : BaseFragment
	{
		public override string Name { get; set; } = "Osoby";

		/// <summary>
		/// Also the adapter's source list. Each persons reply replaces it, and unknown-person
		/// entries are then added to it in place.
		/// </summary>
		List<Person> PersonsList = new List<Person>();
		private ListAdapterPersons PersonListViewAdapter;
		private ListView PersonListView;
		private SearchBar SBar;
		private int scroll = 0;
		private int LastVisiblePosition = 0;

		private CustomTabBar TabBar;

		public FragmentPersonList()
		{
		}

		public bool IsFullScreen
		{
			get
			{
				// True when the list's layout weight is 83.5. The weight is a float, so it is
				// compared within 1e-05 rather than with equality.
				return Math.Abs(((LinearLayout.LayoutParams)PersonListView.LayoutParameters).Weight - 83.5f) < 1e-05f;
			}
		}

		void GetPersons()
		{
			(Activity as MainActivity).ShowIndicator();

			// GetPersonsComplete is the callback. It runs its body through RunSafeOnUiThread
			// before it touches any views.
			AppsLibrary.Cache.CacheMgr.GetPersonsAsync(GetPersonsComplete);
		}

		void GetPersonsComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var res = (AppsLibrary.Cache.CacheRequest)request;
				if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Warning);
					// Choosing again calls GetPersons, which repeats the whole fetch.
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetPersons);
					return;
				}
				if (request.ResultCode == Autolog.Requests.ResultCodes.Ok)
				{
					var reply = (AppsLibrary.CObjPersons)res.RequestReply;
					PersonsList = reply.Persons;
					// The adapter is the comparer, so the list is sorted by LastName. Unknown
					// entries are appended after this, so they stay at the end.
					PersonsList.Sort(PersonListViewAdapter);
					
					PersonListViewAdapter.Update(PersonsList, SBar.SearchText);
					
					// Runs only after a successful fetch, so unknown entries are added to the list
					// just delivered.
					UnknownPersons();
				}
				else
				{
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetPersons);
					return;
				}
			});
		}

		void SetContent(View fragmentLayout)
		{
			SBar = (SearchBar)fragmentLayout.FindViewById(Resource.Id.searchBar);
            SBar.Title = "Osoby";
			
			SBar.TextChanged += (sender, e) =>
			{		
				PersonListViewAdapter.PerformSearch(e.Text.ToString());
			};

			SBar.BtnAddVisible = true;
			SBar.RightBtnClick += (s, e) =>
			{
				((MainActivity)Activity).ReplaceFragment(new FragmentPersonEdit(), true);
			};

			PersonListViewAdapter = new ListAdapterPersons(Activity, PersonsList);
			PersonListView = (ListView)fragmentLayout.FindViewById(Resource.Id.personlist);
			PersonListView.Adapter = PersonListViewAdapter;

			PersonListView.ItemClick += (sender, e) =>
			{
				((MainActivity)Activity).ReplaceFragment(new FragmentPersonDetails(PersonListViewAdapter[e.Position]), true);
				System.Console.WriteLine("ItemCLick");
			};

			// Example: a fling that leaves the first visible row at 4 after it was 10 calls
			// Minimalize, and one from 4 to 10 calls Fullscreen. LastVisiblePosition is refreshed
			// on every scroll-state change, so each fling is compared with the position at the
			// last state change.
			PersonListView.ScrollStateChanged += (object s, AbsListView.ScrollStateChangedEventArgs e) =>
			{
				if (e.ScrollState == ScrollState.Fling)
				{
					if (LastVisiblePosition > PersonListView.FirstVisiblePosition)
					{
						(Activity as MainActivity).Minimalize();
					}
					else if (PersonListView.FirstVisiblePosition > LastVisiblePosition)
					{
						(Activity as MainActivity).Fullscreen();
					}
				}

				LastVisiblePosition = PersonListView.FirstVisiblePosition;
			};

			TabBar = (CustomTabBar)fragmentLayout.FindViewById(Resource.Id.personTabBar);
			TabBar.TabChanged += TabBar_TabChanged;
			TabBar.AddView(new CustomTab(Activity, GravityFlags.Center, 13) { Title = "Wszyscy" });
			TabBar.AddView(new CustomTab(Activity, GravityFlags.Center, 13) { Title = "Użytkownicy" });
			RadioGroup personRadio = (RadioGroup)fragmentLayout.FindViewById(Resource.Id.radio_person);
			personRadio.CheckedChange += (object sender, RadioGroup.CheckedChangeEventArgs e) =>
			{
				switch (e.CheckedId)
				{
					case Resource.Id.radio_all:
						PersonListViewAdapter.OnlyUsers = false;
						break;
					case Resource.Id.radio_users:
						PersonListViewAdapter.OnlyUsers = true;
						break;
				}
				PersonListViewAdapter.PerformSearch(SBar.SearchText.ToString());
			};
		}

		/// <summary>
		/// Index 0 shows everyone. Any other index limits the adapter to entries with IdUser above
		/// zero, and the current search is then applied again.
		/// </summary>
		void TabBar_TabChanged(object sender, EventArgs e)
		{
			if (TabBar.SelectedIndex == 0)
			{
				PersonListViewAdapter.OnlyUsers = false;
			}
			else
			{
				PersonListViewAdapter.OnlyUsers = true;
			}

			PersonListViewAdapter.PerformSearch(SBar.SearchText.ToString());
		}

		void UnknownPersons()
		{
			// Without the permission no second request runs, so the indicator from GetPersons is
			// hidden here.
			if (MyCarWebService.Instance.IsPermitted(EMyCarPermission.UnknownPersons))
			{
				var req = new Autolog.Requests.UnknownPersonsRequest();
				AppsLibrary.Cache.CacheMgr.UnknownPersonsAsync(req, UnknownPersonsComplete);
				(Activity as MainActivity).ShowIndicator();
			}
			else
			{
				(Activity as MainActivity).HideIndicator();
			}
		}

		void UnknownPersonsComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();
				var res = (AppsLibrary.Cache.CacheRequest)request;
				if (res.RequestResult == AppsLibrary.ReqResult.Timeout)
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), UnknownPersons);
					return;
				}
				if (res.ResultCode == Autolog.Requests.ResultCodes.Ok)
				{
					var reply = (Autolog.Requests.UnknownPersonsReply)res.RequestReply;

					foreach (var r in reply.UnknownIds)
					{
						// Placeholder with only an RFID and empty names. An empty search matches
						// it, while any non-empty text cannot match its empty Name or LastName.
						PersonsList.Add(new Person { RFID = r, Name = "", LastName = "" });
					}

					PersonListViewAdapter.Update(PersonsList, SBar.SearchText);
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), UnknownPersons);
					return;
				}
			});
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.FragmentPersonList, container, false);
			SetContent(view);
			return view;
		}

		public override void OnResume()
		{
			base.OnResume();

			// Refetches on every resume, so the list is rebuilt each time the fragment comes back
			// to the foreground.
			GetPersons();
		}

	}
}
