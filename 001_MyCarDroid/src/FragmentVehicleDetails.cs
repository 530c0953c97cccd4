/*
 * A vehicle details screen: name, registration number, odometer value and a list of the vehicle's
 * stops over the past month. OnResume starts two CacheMgr requests, one for the routes and one for
 * the counter. Their completion callbacks run on the UI thread, show a try-again prompt on a
 * runtime error or a non-Ok code, and the prompt reruns the request. The counter can be edited in
 * a dialog: the CounterSynchRequest is kept in EditedSync so retries resend the same request. The
 * stop list can be sorted by its two headers, a fling switches the activity between minimised and
 * full screen, and tapping a stop opens its area or starts a new area at that spot.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using DataObjects;
using AppsLibrary.Cache;
using AppsLibrary;
using Autolog.Requests;
using AlfaUtils;

namespace MyCar.Droid
{
    public class FragmentVehicleDetails : BaseFragment
    {
        //=========================================================================================//
        private View AreasLayout;
        private View BtnEdit;
        private TextView BtnWhere;
        private TextView BtnWhen;
        /// <summary>
        /// Last known counter value in km. ShowEditKM uses it as the starting text of the edit
        /// dialog.
        /// </summary>
        private float Counter;
        private TextView EditCounter;
        /// <summary>
        /// Pending counter edit. The same object is resent by every retry and set to null once the
        /// server returns Ok.
        /// </summary>
        private CounterSynchRequest EditedSync;
        private TextView EditRegNum;
        private TextView EditVehicleName;
        private ListAdapterPersonStops StopsAdapter;
        private ListView StopsListView;
        private ProgressBar StopsProgressBar;
        private Vehicle VehicleData;
        /// <summary>
        /// First visible row at the last scroll-state change. The fling handler compares against it
        /// to tell the direction.
        /// </summary>
        private int LastVisiblePosition;
		/// <summary>
		/// The same list instance is handed to the adapter in OnCreateView. GetRoutesComplete
		/// replaces it with the reply list and passes that to the adapter's Update.
		/// </summary>
		private List<RouteSegment> Routes = new List<RouteSegment>();
		//=========================================================================================//

		public override string Name { get; set; } = "Szczegóły pojazdu";

		//=========================================================================================//
		public FragmentVehicleDetails() : base() { }

		//=========================================================================================//
		public FragmentVehicleDetails(Vehicle vehicle) : base()
		{
			// Without a vehicle, OnResume skips both requests and the labels stay empty.
			this.VehicleData = vehicle;
		}

		//=========================================================================================//
		public bool IsFullScreen
        {
            // True when the weight of the area layout is 72, compared within 1e-05 rather than
            // with exact float equality.
            get => Math.Abs((AreasLayout.LayoutParameters as LinearLayout.LayoutParams).Weight - 72f) < 1e-05f;
        }

		//=========================================================================================//
		private void CounterSynchronizeComplete(Request request)
        {

            var cRequest = (CacheRequest)request;
            Activity.RunSafeOnUiThread(() =>
            {
                if (request.RequestResult == ReqResult.RuntimeError)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Warn);
                    // The retry resends EditedSync unchanged, with the same value and time.
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => { CacheMgr.CounterSynchronizeAsync(EditedSync, CounterSynchronizeComplete); });
                }
                else if (request.ResultCode == ResultCodes.Ok)
                {
                    // The shown value is the one sent, not one read from the reply.
                    EditCounter.Text = EditedSync.Value.ToString() + " km";
                    Counter = EditedSync.Value;
                    // Cleared only on success, so the retry prompts above still have the request
                    // to resend.
                    EditedSync = null;
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, cRequest.ResultCode.ToString(), () => { CacheMgr.CounterSynchronizeAsync(EditedSync, CounterSynchronizeComplete); });
                }
                (Activity as MainActivity).HideIndicator();
			});
		}

		//=========================================================================================//
		private void GetRoutes()
		{
			// Requests stops from one month before now up to now, both UTC, converted by
			// Tools.ToMyCarTime.
			var sendRequest = new RoutesRequest();
			sendRequest.VehicleId = this.VehicleData.IdMeasureObject;
			sendRequest.From = Tools.ToMyCarTime(DateTime.UtcNow.AddMonths(-1));
			sendRequest.To = Tools.ToMyCarTime(DateTime.UtcNow);
			// Shown here and hidden at the end of the callback, once a final result or an error
			// arrives.
			StopsProgressBar.Visibility = ViewStates.Visible;
			MainActivity.Log($"Call Vehicle Stops From {sendRequest.From} To {sendRequest.To}");
			CacheMgr.GetRoutesAsync(sendRequest, this.GetRoutesComplete);
		}
		//=========================================================================================//
		private void GetRoutesComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var cacheRequest = (CacheRequest)request;

				// A callback that arrives after the view is gone is dropped before touching any
				// widget.
				if (this.View == null)
					return;

				if (request.RequestResult == ReqResult.RuntimeError)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Warn);
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), this.GetRoutes);
				}
				else
				{
					// Progress reports arrive through the same callback and may come many times.
					// Each one only moves the indicator and returns, leaving the progress bar
					// visible.
					if (cacheRequest.RequestProgress == ReqProgress.Progress)
					{
						MainActivity.Log("Progress - " + cacheRequest.ProgressInPercent.ToString("F2"));
						(Activity as MainActivity).UpdateIndicator(cacheRequest.ProgressInPercent);
						return;
					}


					if (request.ResultCode == ResultCodes.Ok)
					{
						(Activity as MainActivity).UpdateIndicator(100);
						this.Routes = (List<RouteSegment>)cacheRequest.RequestReply;
						foreach(RouteSegment route in this.Routes)
						{
							// Tags each stop with the area containing its stop point.
							// StopsListView_ItemClick treats an id above 0 as a known area.
							route.IdArea = MapExtensions.InArea(route.LatitudeStop, route.LongitudeStop);
						}
						MainActivity.Log($"Ok Vehicle Stops Count - {this.Routes.Count}");
						this.StopsAdapter.Update(this.Routes);
					}
					else
					{
						MainActivity.Log(cacheRequest.ResultCode.ToString());
						MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), this.GetRoutes);
					}
				}

				// Reached after an error or a final result, but not after a progress report.
				StopsProgressBar.Visibility = ViewStates.Gone;
			});
		}
		private void ShowEditKM()
        {

         // The date picker is hidden and set to now, so the sync time is always today's date.
         LayoutInflater inflater = Activity.LayoutInflater;
            View view = inflater.Inflate(Resource.Layout.layout_message_box_number, null);
            TextView label_number = view.FindViewById<TextView>(Resource.Id.message_number);
            TextView label_title = view.FindViewById<TextView>(Resource.Id.message_title);
            var datePicker = view.FindViewById<DatePicker>(Resource.Id.dateTimeF);
            datePicker.Visibility = ViewStates.Gone;
            DateTime d = DateTime.Now;
            datePicker.DateTime = d;
            label_title.Text = string.Format("Stan licznika na dzień\n{0:yyyy-MM-dd HH:mm}", d);
            label_number.Text = Counter.ToString();
            label_number.Hint = "Stan licznika (km)";

       
            AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(Activity);

            dialogBuilder.SetTitle("Aktualizacja licznika");
            dialogBuilder.SetView(view);
            // The null listeners only create the buttons. The real OK handler is attached after
            // Show, because the buttons exist only then, and attaching it directly keeps the
            // dialog open until the code dismisses it.
            dialogBuilder.SetPositiveButton(Resource.String.ok, (IDialogInterfaceOnClickListener)null);
            dialogBuilder.SetNegativeButton(Resource.String.cancel, (IDialogInterfaceOnClickListener)null);
           
            AlertDialog dialog = dialogBuilder.Create();
            dialog.Show();
            dialog.GetButton((int)DialogButtonType.Positive).Click += (sender, e) => {

                EditedSync = new CounterSynchRequest();
                EditedSync.IdVehicle = VehicleData.IdMeasureObject;
                EditedSync.Now = true;
                // The local midnight of today is converted to UTC. At UTC+2, 00:00 local becomes
                // 22:00 UTC of the previous day. The title shows the current time, but only the
                // date is sent.
                EditedSync.SynchTime = Tools.ToMyCarTime(datePicker.DateTime.Date.ToUniversalTime());
                // Bad input shows a message and returns, so the dialog stays open to be corrected.
                if (!float.TryParse(label_number.Text, out EditedSync.Value))
                {
                    MessageCenter.ShowMessage(Activity, "Nieprawidłowy foramt liczbowy");
                    return;
                }
                CacheMgr.CounterSynchronizeAsync(EditedSync, CounterSynchronizeComplete);
                (Activity as MainActivity).ShowIndicator();
                // The dialog closes only once a valid value has been sent; the result is handled
                // in CounterSynchronizeComplete.
                dialog.Dismiss();
            };

        }

		//=========================================================================================//
		private void SortByWhere(object sender, EventArgs e)
		{
			// Cycles WhereAsc to WhereDesc and back. Coming from any other order, such as a time
			// sort, it starts at WhereDesc. A down arrow marks descending and an up arrow
			// ascending.
			switch (StopsAdapter.SortedBy)
			{
				case ListAdapterPersonStops.SortBY.WhereAsc:
					StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhereDesc;
					BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.bar_button_drop_down, 0);
					break;

				case ListAdapterPersonStops.SortBY.WhereDesc:
					StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhereAsc;
					BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.bar_button_drop_up, 0);
					break;

				default:
					StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhereDesc;
					BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.bar_button_drop_down, 0);
					break;
			}
			// Only the active header keeps an arrow; the other one is cleared.
			BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, 0, 0);
			StopsAdapter.Sort();
		}

		//=========================================================================================//
		private void SortyByWhen(object sender, EventArgs e)
		{
			// Same cycle as SortByWhere, for the WhenAsc and WhenDesc orders, with arrows on the
			// other header.
			switch (StopsAdapter.SortedBy)
			{
				case ListAdapterPersonStops.SortBY.WhenAsc:
					StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhenDesc;
					BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.bar_button_drop_down, 0);
					break;

				case ListAdapterPersonStops.SortBY.WhenDesc:
					StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhenAsc;
					BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.bar_button_drop_up, 0);
					break;

				default:
					StopsAdapter.SortedBy = ListAdapterPersonStops.SortBY.WhenDesc;
					BtnWhen.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.bar_button_drop_down, 0);
					break;
			}
			BtnWhere.SetCompoundDrawablesWithIntrinsicBounds(0, 0, 0, 0);
			StopsAdapter.Sort();
		}

		//=========================================================================================//
		private void StopsListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
			// A stop inside a known area opens that area's details. If the cache has no area for
			// the id, nothing happens.
			if (StopsAdapter[e.Position].IdArea > 0)
			{
				var area = CacheMgr.GetArea(StopsAdapter[e.Position].IdArea);
				if (area != null)
				{
					(this.Activity as MainActivity).ReplaceFragment(new FragmentAreaDetails(area), true, false);
				}
			}
			else
			{
				// Otherwise opens a new area editor seeded from the stop. Its first point is the
				// stop itself and its second is 0.001 further in longitude, with FromStops marking
				// where it came from.
				var newFragment = new FragmentAreaEdit();
				newFragment.Area = new Area()
				{
					IdAreaType = 3
				};
				newFragment.Area.Points.Add(new AreaPointObj(1, StopsAdapter[e.Position].LongitudeStop, StopsAdapter[e.Position].LatitudeStop));
				newFragment.Area.Points.Add(new AreaPointObj(2, StopsAdapter[e.Position].LongitudeStop + 0.001, StopsAdapter[e.Position].LatitudeStop));
				newFragment.FromStops = true;
				(this.Activity as MainActivity).ReplaceFragment(newFragment, true, false);
			}
		}
		//=========================================================================================//
		private void VehicleCounter()
		{
			// The indicator shown here is hidden at the start of VehicleCounterComplete, whatever
			// the result.
			var request = new VehicleCounterRequest();
			request.IdVehicle = VehicleData.IdMeasureObject;
			CacheMgr.GetVehicleCounterAsync(request, this.VehicleCounterComplete);
			(Activity as MainActivity).ShowIndicator();

		}
		//=========================================================================================//
		private void VehicleCounterComplete(Request request)
        {

            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();
				var cRequest = (CacheRequest)request;

				if (request.RequestResult == ReqResult.RuntimeError)
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), this.VehicleCounter);
					return;
				}
				if (cRequest.ResultCode == ResultCodes.Ok)
				{
					var response = (VehicleCounterReply)cRequest.RequestReply;
					Counter = response.Value;
					// N0 rounds and adds group separators: 123456.7 shows as "123,457 km" in an
					// English culture. The edit path in CounterSynchronizeComplete shows the plain
					// value instead.
					EditCounter.Text = response.Value.ToString("N0") + " km";
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), this.VehicleCounter);
				}

			});
		}
        //=========================================================================================//
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A new view is inflated on each call, unlike the cached layout of the VAT settings
            // screen.
            var rootView = inflater.Inflate(Resource.Layout.layout_details_vehicle, container, false);
         	this.AreasLayout = rootView.FindViewById(Resource.Id.small_layer_layout);
            this.StopsProgressBar = rootView.FindViewById<ProgressBar>(Resource.Id.progresbar);
            this.EditVehicleName = rootView.FindViewById<TextView>(Resource.Id.vehicle_name);
            this.EditRegNum = rootView.FindViewById<TextView>(Resource.Id.registration_number);
            this.EditCounter = rootView.FindViewById<TextView>(Resource.Id.vehicle_counter);
			// A screen that Android recreates comes without its vehicle; then the labels stay empty
			// and OnResume loads nothing.
			this.EditVehicleName.Text = this.VehicleData?.UniqName;
			this.EditRegNum.Text = this.VehicleData?.RegistrationNr;

            this.StopsListView = rootView.FindViewById<ListView>(Resource.Id.list_elements);
            this.StopsListView.EmptyView = rootView.FindViewById(Resource.Id.empty_list_element);
            // The adapter wraps Routes, which is empty until GetRoutesComplete delivers data.
            this.StopsAdapter = new ListAdapterPersonStops(base.Activity, this.Routes);
            this.StopsListView.Adapter = this.StopsAdapter;
            // The empty-list placeholder starts hidden.
            this.StopsListView.EmptyView.Visibility = ViewStates.Gone;
            this.StopsListView.ScrollStateChanged += (object s, AbsListView.ScrollStateChangedEventArgs e) =>
            {
                // A fling toward earlier rows (first visible row falls, say from 10 to 4)
                // minimises the activity; a fling toward later rows makes it full screen. Equal
                // positions do nothing.
                if (e.ScrollState == ScrollState.Fling)
                {
                    if (LastVisiblePosition > this.StopsListView.FirstVisiblePosition)
                    {
                        (Activity as MainActivity).Minimalize(() => { });
                    }
                    else if (this.StopsListView.FirstVisiblePosition > LastVisiblePosition)
                    {
                        (Activity as MainActivity).Fullscreen(() => { });
                    }
                }
                // Updated on every scroll-state change, not only flings, so the next fling
                // compares against the latest state change.
                LastVisiblePosition = StopsListView.FirstVisiblePosition;
            };
            this.StopsListView.ItemClick += StopsListView_ItemClick;

            this.BtnWhere = rootView.FindViewById<TextView>(Resource.Id.sort_dateo);
            this.BtnWhen = rootView.FindViewById<TextView>(Resource.Id.sort_date);
            this.BtnWhere.Click += SortByWhere;
            this.BtnWhen.Click += SortyByWhen;

            this.BtnEdit = rootView.FindViewById(Resource.Id.vehicle_edit_button);
			// Opens the vehicle editor for the same vehicle object.
			this.BtnEdit.Click += (object sender, EventArgs e) => {
				(this.Activity as MainActivity).ReplaceFragment(new FragmentVehicleEdit(this.VehicleData), true, false);
			};
            View btnCounterEdit = rootView.FindViewById(Resource.Id.vehicle_counter_edit_button);
            btnCounterEdit.Click += (object sender, EventArgs e) => {
                ShowEditKM();
            };



            return rootView;
		}
		//=========================================================================================//
		public override void OnResume()
		{
			// Both requests run on every resume, so the data reloads after returning from the edit
			// screens.
			base.OnResume();
			if (this.VehicleData == null)
				return;
			GetRoutes();
			VehicleCounter();
        }
	}
}
