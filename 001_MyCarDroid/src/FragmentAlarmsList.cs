/*
 * Shows one kind of alarm record (visits, alarms or notifications) fetched asynchronously from
 * CacheMgr, with ListAdapterAlarms drawing each row. OnResume starts a fetch only while no list is
 * held. The callback switches to the UI thread and either installs a new adapter or offers a retry
 * that calls GetAlertsList again. Tapping a row opens its details, and flinging the list minimises
 * or restores the host MainActivity. Each row pulls its map thumbnail, vehicle, person and trigger
 * name from the cache and is coloured by its read state.
 */
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using AppsLibrary.Communication.MyCarWebService;
using AppsLibrary.NotifyPropertyChanged;
using Autolog.Requests;
using DataObjects;
using System;
using System.Collections.Generic;

namespace MyCar.Droid
{
	public class FragmentAlarmsList : BaseFragment
	{
		ListView NoticeListView;
		ListAdapterAlarms ListAdapter;
		List<AlarmObj> AlarmsList;
		/// <summary>
		/// The parameterless constructor leaves this at the enum's default value, which decides the
		/// header and the fetch.
		/// </summary>
		public AlarmUserType AlertKind;

		public override string Name { get; set; } = "Alarmy";

		public FragmentAlarmsList() : base() { }
		public FragmentAlarmsList(AlarmUserType alertKind)
		{
			AlertKind = alertKind;
		}

		View fragmentLayout;
		HeaderView header;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Inflation and wiring happen only once, and the view is reused afterwards, so the
			// handlers in SetContent are never attached twice.
			if (fragmentLayout == null)
			{
				fragmentLayout = inflater.Inflate(Resource.Layout.frag_bi_list_ext, container, false);
				SetContent(fragmentLayout);
			}
			return fragmentLayout;
		}
		/// <summary>
		/// Holds the first visible row as of the previous scroll-state change, so a fling can be
		/// compared against it.
		/// </summary>
		int LastVisiblePosition = 0;

		public override void OnResume()
		{
			base.OnResume();
			// A null or empty list triggers a new fetch, so an empty result is requested again on
			// every resume. Otherwise the existing adapter just redraws its rows.
			if (AlarmsList == null || AlarmsList.Count == 0)
				GetAlertsList();
			else
				ListAdapter.NotifyDataSetChanged();

		}

		private void SetContent(View fragmentLayout)
		{
			NoticeListView = fragmentLayout.FindViewById<ListView>(Resource.Id.listView1);

			var emptyTextView = fragmentLayout.FindViewById<TextView>(Resource.Id.empty_text);
			NoticeListView.EmptyView = emptyTextView;
			// Stays hidden until an adapter is set, after which ListView itself shows or hides the
			// empty text.
			NoticeListView.EmptyView.Visibility = ViewStates.Gone;

			header = fragmentLayout.FindViewById<HeaderView>(Resource.Id.header_view);
			// A kind that matches no case keeps the header and empty text from the layout.
			switch (AlertKind)
			{
				case AlarmUserType.Visits:
					header.SetText(Resource.String.bi_item_visit);
					emptyTextView.Text = "Brak odwiedzin\nMiejsc Monitorowanych";
					break;
				case AlarmUserType.Alarms:
					header.SetText(Resource.String.title_alarms);
					emptyTextView.Text = "Brak Alarmów";
					break;
				case AlarmUserType.Notifications:
					header.SetText(Resource.String.title_notif);
					emptyTextView.Text = "Brak Powiadomień";
					break;
			}


			NoticeListView.ItemClick += (sender, e) =>
			{
				(this.Activity as MainActivity).ReplaceFragment(new FragmentAlarmDetails(ListAdapter[e.Position], AlertKind), true, false);
			};

			NoticeListView.ScrollStateChanged += (s, e) =>
			{
				if (e.ScrollState == ScrollState.Fling)
				{
					// For example, a previous value of 10 and a current value of 7 minimises the
					// host, while 12 makes it fullscreen. Equal positions do nothing.
					if (LastVisiblePosition > NoticeListView.FirstVisiblePosition)
						(this.Activity as MainActivity).Minimalize();
					else if (NoticeListView.FirstVisiblePosition > LastVisiblePosition)
						(this.Activity as MainActivity).Fullscreen();
				}
				// This is updated on every state change, not only on flings.
				LastVisiblePosition = NoticeListView.FirstVisiblePosition;

			};
		}


		private void GetAlertsList()
		{
			(this.Activity as MainActivity).ShowIndicator();
			// GetAlarmsListComplete receives the result.
			CacheMgr.GetAlarmsListAsync(AlertKind, GetAlarmsListComplete);
		}


		private void GetAlarmsListComplete(Request request)
		{
			var cRequest = (CacheRequest)request;
			// The callback may arrive off the UI thread, and the views below must be touched on
			// it.
			Activity.RunSafeOnUiThread(() =>
			{
				// Timeout is checked before the result code. Both failure branches offer a retry
				// that reruns GetAlertsList, and the indicator is hidden in every branch.
				if (request.RequestResult == ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Critical);

					MessageCenter.ShowTryAgainMessage(this.Activity, request.RequestResult.ToString(), GetAlertsList);
				}
				else if (request.ResultCode == ResultCodes.OK)
				{
					AlarmsList = (List<AlarmObj>)cRequest.RequestReply;
					// Each successful fetch replaces the adapter with a new one built over the
					// returned list.
					ListAdapter = new ListAdapterAlarms(this.Activity, AlarmsList);
					NoticeListView.Adapter = ListAdapter;
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(this.Activity, request.ResultCode.ToString(), GetAlertsList);
				}

				(this.Activity as MainActivity).HideIndicator();
			});
		}

	}

	/// <summary>
	/// Reads directly from the list it is given, so Count and the indexer reflect that list as it
	/// stands.
	/// </summary>
	public class ListAdapterAlarms : BaseAdapter<AlarmObj>
	{
		Android.Content.Context mContext;
		List<AlarmObj> Alarms = new List<AlarmObj>();


		public ListAdapterAlarms(Android.Content.Context ctx, List<AlarmObj> alarms)
		{
			mContext = ctx;
			Alarms = alarms;
		}

		public override int Count { get { return Alarms.Count; } }
		public override AlarmObj this[int index] { get { return Alarms[index]; } }


		public override long GetItemId(int position)
		{
			// Every row reports id 0, so rows are told apart by position only.
			return 0;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			ViewHolder holder;
			// A new row gets its holder built and stored in Tag, and a recycled row reuses that
			// holder.
			if (convertView == null)
			{
				LayoutInflater inflater = (LayoutInflater)mContext.GetSystemService(Android.Content.Context.LayoutInflaterService);
				convertView = inflater.Inflate(Resource.Layout.item_led, parent, false);

				holder = new ViewHolder();
				holder.Area = convertView.FindViewById<ImageView>(Resource.Id.ivAvatarArea);
				holder.Avatar = convertView.FindViewById<ImageView>(Resource.Id.ivAvatar);
				// This is attached once per inflated row. It reads SelectedPerson at click time,
				// so after recycling it opens the person bound last.
				holder.Avatar.Click += (sender, e) =>
				{
					(mContext as MainActivity).ReplaceFragment(new FragmentPersonDetails(holder.SelectedPerson), true, false);
				};

				holder.AreaFrame = convertView.FindViewById<ImageView>(Resource.Id.ivAvatarFrameArea);
				holder.AvatarFrame = convertView.FindViewById<ImageView>(Resource.Id.ivAvatarFrame);
				holder.Progress = convertView.FindViewById<ProgressBar>(Resource.Id.progressBar1);
				holder.Name = convertView.FindViewById<TextView>(Resource.Id.person_name);
				holder.VehicleName = convertView.FindViewById<TextView>(Resource.Id.vehicle_name);
				holder.Desc = convertView.FindViewById<TextView>(Resource.Id.date_text);

				convertView.Tag = holder;

				// The permission is checked only when a row is inflated, not on reuse.
				if (!MyCarWebService.Instance.IsPermitted(EMyCarPermission.posmap))
				{
					var frame = convertView.FindViewById<View>(Resource.Id.frame_avatar);
					frame.Visibility = ViewStates.Gone;
				}
			}
			else
			{
				holder = (ViewHolder)convertView.Tag;
			}

			holder.Progress.Visibility = ViewStates.Visible;

			AlarmObj Alarm = Alarms[position];

			// The coordinates are integers scaled by 1e6, so 52229676 becomes 52.229676. The
			// spinner stays visible while no bitmap is cached.
			var bmpArea = CacheMgr.GetSmallMap(Alarm.Latitude * 0.000001, Alarm.Longitude * 0.000001);
			holder.Area.SetImageBitmap(bmpArea);
			holder.Progress.Visibility = bmpArea != null ? ViewStates.Gone : ViewStates.Visible;


			var vh = CacheMgr.GetVehicle(Alarm.IdVehicle);
			if (vh != null)
				holder.VehicleName.Text = vh.UniqName;
			else
				holder.VehicleName.Text = "";

			// If the person is not cached, a stand-alone Person built from the alarm's id and RFID
			// is used for the photo and the click.
			var pr = CacheMgr.GetPerson(Alarm.IdPerson, -1);
			if (pr == null)
				pr = new Person() { IdPerson = Alarm.IdPerson, RFID = Alarm.RFID };

			holder.SelectedPerson = pr;
			holder.Avatar.GetPersonPhoto(pr, Alarm.IdPerson, Alarm.RFID);

			var trg = CacheMgr.GetTriggerByID(Alarm.IdTrigger);
			// The cached trigger's name is preferred. If none is cached, a trigger created from
			// the alarm type supplies it.
			holder.Name.SetText(trg != null ? trg.GetTriggerName() : TriggerFactory.CreateTrigger(Alarm.Type).GetTriggerName());

			var dateTime = DataObjects.Tools.FromMyCarTime(Alarm.Time).ToLocalTime();
			// The date is shown as day.month.year, then "godz." and the 24-hour time.
			holder.Desc.Text = dateTime.ToString("dd.MM.yyyy") + " godz. " + dateTime.ToString("HH:mm");

			// Both branches set the background and both frames, so a recycled row never keeps the
			// previous alarm's read styling.
			if (!Alarm.Readed)
			{
				convertView.SetBackgroundResource(Resource.Color.white);
				holder.AvatarFrame.SetImageResource(Resource.Drawable.alertframeunreaded);
				holder.AreaFrame.SetImageResource(Resource.Drawable.maparea_frame);
			}
			else
			{
				convertView.SetBackgroundResource(Resource.Color.light_gray);
				holder.AvatarFrame.SetImageResource(Resource.Drawable.alertframe);
				holder.AreaFrame.SetImageResource(Resource.Drawable.gray_map_frame);
			}

			return convertView;
		}

		/// <summary>
		/// This derives from Java.Lang.Object so it can be stored in View.Tag.
		/// </summary>
		private class ViewHolder : Java.Lang.Object
		{
			public ImageView Area;
			public ImageView AreaFrame;
			public ImageView Avatar;
			public ImageView AvatarFrame;
			public TextView Name;
			public TextView VehicleName;
			public ProgressBar Progress;
			public TextView Desc;
			public Person SelectedPerson;
		}



		private class ReadedEventArgs : EventArgs
		{
			public AlarmObj Alarm;

			public ReadedEventArgs(AlarmObj alarm)
			{
				Alarm = alarm;
			}
		}
	}
}
