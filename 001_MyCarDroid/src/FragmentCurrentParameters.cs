/*
 * Shows the live state of the vehicle picked in a combo box: dashboard gauges, status and alarm
 * control, GPS and GSM signal, driver name and photo, address and the time of the last update.
 * OnCreateView inflates and wires the layout once. OnResume then either fills the combo box from
 * cached vehicles or starts the VehicleStateMgr, and OnPause stops it. Picking a vehicle sets the
 * fuel gauge maximum, taken from MaxFuels or from an async capacity request, and points the state
 * manager at that vehicle. The manager reports back through the IVehicleState methods, and each of
 * them moves its work onto the UI thread before it touches views.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using AppsLibrary.Communication.MyCarWebService;
using Autolog.Requests;
using DataObjects;
using Java.Util.Logging;
using MyCar.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using Environment = Android.OS.Environment;

namespace MyCar.Droid
{
    public class FragmentCurrentParameters : BaseFragment, VehicleStateMgr.IVehicleState
    {
        public override string Name { get; set; } = "Aktualne parametry";
        private CarStatus carstatus;
        private VehicleComboBox ComboBox;
        private DashBoard dashboard;
        private Android.Views.View fragmentLayout;
        private ImageView Frame;
        private GPSnGSMSignal GPSGSMSignal;
        private TextView log;
        /// <summary>
        /// Blue marks a recent update and Red a stale one. SetUpdateColors applies one of them to
        /// the update texts and icons.
        /// </summary>
        private readonly Android.Graphics.Color Blue = Android.Graphics.Color.Rgb(64, 191, 245);
        private readonly Android.Graphics.Color Red = Android.Graphics.Color.Rgb(250, 90, 90);
        private ImageView Photo;
        private VehicleStateMgr StateManager;
        private TextView TextAddress;
        private TextView TextDriverName;
        private TextView TextVoltage;
        private ImageView UpdateCalendar;
        private ImageView UpdateClock;
        private TextView UpdateDate;
        private TextView UpdateTime;
        private TextView UpdateDesc;
        /// <summary>
        /// Holds the fuel capacity for each IdMeasureObject, taken from capacity replies or set to
        /// 100 as a fallback, so selecting a vehicle again needs no new request. Network errors and
        /// non-Ok replies store nothing, so the next selection of that vehicle asks again.
        /// </summary>
        public Dictionary<int, float> MaxFuels = new Dictionary<int, float>();

        public FragmentCurrentParameters()
        {
        }

        /// <summary>
        /// The gauge changes only if the requested vehicle is still selected, but a valid value is
        /// cached either way. If the capacity for vehicle 7 arrives after the user switched to
        /// vehicle 9, the gauge keeps vehicle 9's maximum while MaxFuels[7] is stored.
        /// </summary>
        private void GetFuelCapacityComplete(AppsLibrary.Request request, int idMeasureObject)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest CachedRequest = (CacheRequest)request;
                bool isSelected = ComboBox.SelectedVehicle != null && ComboBox.SelectedVehicle.IdMeasureObject == idMeasureObject;
                // On a network error the gauge falls back to 100 and nothing is cached.
                if (request.RequestResult == ReqResult.NetErr)
                {
                    if (isSelected) dashboard.MaxFuel = 100;
                    return;
                }
                if (request.ResultCode == ResultCodes.Ok)
                {
                    GetFuelCapacityReply CurrentRequest = (GetFuelCapacityReply)CachedRequest.RequestReply;
                    // A zero or negative capacity counts as unknown and is replaced by 100, both
                    // on the gauge and in the cache.
                    if (CurrentRequest.Value > 0)
                    {
                        if (isSelected) dashboard.MaxFuel = (float)CurrentRequest.Value;
                        // This keys on the vehicle the request was made for, and the gauge is
                        // updated only while that vehicle is still selected.
                        MaxFuels[idMeasureObject] = (float)CurrentRequest.Value;
                    }
                    else
                    {
                        if (isSelected) dashboard.MaxFuel = 100;
                        MaxFuels[idMeasureObject] = 100;
                    }
                }
                else
                {
                    if (isSelected) dashboard.MaxFuel = 100;
                }
            }
            );
        }

        /// <summary>
        /// Shows the busy indicator and asks the cache for the vehicle list. GetVehiclesComplete
        /// passes this method as the retry action of its error messages.
        /// </summary>
        private void GetVehicles()
        {
            (Activity as MainActivity).ShowIndicator();
            CacheMgr.GetVehiclesAsync(GetVehiclesComplete);
        }

        /// <summary>
        /// On success the combo box is filled with the returned vehicles. On a network error or any
        /// other result code, the indicator is hidden and a retry message is shown. The Ok branch
        /// leaves the indicator as it is.
        /// </summary>
        private void GetVehiclesComplete(AppsLibrary.Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest CachedRequest = (CacheRequest)request;
                if (request.RequestResult == ReqResult.NetErr)
                {
                    (Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetVehicles, null);
                }
                else if (request.ResultCode == ResultCodes.Ok)
                {
                    CObjVehicles CurrentRequest = (CObjVehicles)CachedRequest.RequestReply;
                    ComboBox.Initialize(CurrentRequest.Vehicles, null);
                }
                else
                {
                    (Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetVehicles, null);
                }
            }
            );
        }

        /// <summary>
        /// In the pro version the dashboard gets Fuel through SetVoltageLevel and Rotation as
        /// engine speed, and the voltage text shows Voltage to one decimal place. Otherwise the
        /// engine-speed gauge is given Voltage.
        /// </summary>
        private void SetStatus(ShortStatus status)
        {
            carstatus.SetVehicleState(status.State);
            if (CacheMgr.IsProVersion)
            {
                dashboard.SetVoltageLevel((float)status.Fuel, false);
                dashboard.SetEngSpeed(status.Rotation);
                TextVoltage.Text = $"{status.Voltage:F1} V";
            }
            else
                dashboard.SetEngSpeed((float)status.Voltage);

            // The limit becomes -2 while the vehicle is Idle or NotCon. The speed reads 0 in every
            // state but Drive.
            dashboard.SetLimit(status.State == VehicleState.Idle || status.State == VehicleState.NotCon ? -2 : status.SpeedLimit);
            dashboard.SetSpeed(status.State == VehicleState.Drive ? status.Speed : 0);
            SetUpdateTime(status.Time);
            GPSGSMSignal.SetGSMSignalLevel(status.GSMLevel);
            GPSGSMSignal.SetGPSSignalLevel(status.Satellites);
            Person Driver = CacheMgr.GetPerson(status.IdDriver);
            // The default frame is set first so that an unknown-RFID frame chosen for an earlier
            // status does not stay after the driver changes.
            Frame.SetImageBitmap(BitmapFactory.DecodeResource(Activity.Resources, Resource.Drawable.frame));
            if (status.State != VehicleState.Drive)
            {
                TextDriverName.SetText(Resource.String.string_no_driver);
                Photo.SetImageBitmap(null);
            }
            else
            {

                // IdDriver -1 with RFID 1234 gives "ID:1234", and with no RFID the unidentified
                // text. Any other IdDriver shows the cached person's full name, or the
                // unidentified text when CacheMgr has no such person.
                TextDriverName.Text = status.IdDriver == -1 ? (status.RFID > 0 ? "ID:" + status.RFID.ToString() : GetString(Resource.String.string_unidentified_driver)) : (Driver != null ? Driver.GetFullName() : GetString(Resource.String.string_unidentified_driver));
                // With no cached person, the photo is the unknown-RFID icon with its own frame
                // when an RFID is known, and otherwise the plain unknown-driver icon.
                if (Driver == null)
                {
                    if (status.RFID > 0)
                    {
                        Photo.SetImageBitmap(BitmapFactory.DecodeResource(Activity.Resources, Resource.Drawable.icon_driver_unknown_rfid));
                        Frame.SetImageBitmap(BitmapFactory.DecodeResource(Activity.Resources, Resource.Drawable.icon_driver_unknown_frame));
                    }
                    else
                        Photo.SetImageBitmap(BitmapFactory.DecodeResource(Activity.Resources, Resource.Drawable.icon_driver_unknown));
                }
                else
                {
                    Photo.SetImageBitmap(Driver.GetPhoto(Activity));
                }
            }
            TextAddress.Text = status.Address;
        }

        /// <summary>
        /// SrcIn keeps the shape of the clock and calendar icons but paints them fully in the
        /// chosen color, so they match the text.
        /// </summary>
        private void SetUpdateColors(bool overtime)
        {
            Android.Graphics.Color TextColor = overtime ? Red : Blue;
            var filter = new Android.Graphics.PorterDuffColorFilter(TextColor, PorterDuff.Mode.SrcIn);
            UpdateDate.SetTextColor(TextColor);
            UpdateTime.SetTextColor(TextColor);
            UpdateDesc.SetTextColor(TextColor);
            UpdateClock.SetColorFilter(filter);
            UpdateCalendar.SetColorFilter(filter);
        }

        /// <summary>
        /// A time of 0 means no update is known, so both fields show "..." in red. Otherwise the
        /// time counts as stale after 300 seconds while the manager's current state is Drive, or
        /// after 750 seconds in any other state. An update 400 seconds old is red when driving and
        /// blue when parked. The check reads StateManager.VehState, so that must be set whenever
        /// the time is non-zero.
        /// </summary>
        private void SetUpdateTime(int time)
        {
            if (time == 0)
            {
                SetUpdateColors(true);
                UpdateDate.Text = "...";
                UpdateTime.Text = "...";
                return;
            }
            DateTime UpdateT = Tools.FromMyCarTime(time).ToLocalTime();
            TimeSpan SpanSinceUpdate = DateTime.Now - UpdateT;
            SetUpdateColors(SpanSinceUpdate.TotalSeconds > (StateManager.VehState.State == VehicleState.Drive ? 300 : 750));
            UpdateDate.Text = UpdateT.ToString("dd.MM.yyyy");
            UpdateTime.Text = UpdateT.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Each VehicleStateMgr callback posts its work through RunSafeOnUiThread, since Android
        /// views may only be changed on the UI thread.
        /// </summary>
        public void AlarmStateChanged(StartStopNotifyState newAlarmState)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                carstatus.SetAlarmState(newAlarmState);
            }
           );
        }

        public void ErrorMessageReceved(string message, System.Action lastAction)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                MessageCenter.ShowTryAgainMessage(Activity, message, lastAction);
            }
           );
        }

        public void HideIndicator()
        {
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();
            }
           );
        }

        public void MessageReceved(string message)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                MessageCenter.ShowMessage(Activity, message);
            }
           );
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// The layout is inflated and wired only on the first call, and later calls return the same
        /// cached view. As a result, click handlers are attached once and the widget fields keep
        /// pointing at the views that are shown.
        /// </summary>
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (fragmentLayout == null)
            {
                fragmentLayout = inflater.Inflate(Resource.Layout.current_parameters, container, false);
                log = (TextView)fragmentLayout.FindViewById(Resource.Id.TextLog);
                dashboard = (DashBoard)fragmentLayout.FindViewById(Resource.Id.dashBoard);
                carstatus = (CarStatus)fragmentLayout.FindViewById(Resource.Id.carStatus);
                carstatus.Click += (sender, e) =>
                {
                    MobileMeasurement.StatusAlarmClick();
                    StateManager.ChangeAlarmState();
                };

                GPSGSMSignal = (GPSnGSMSignal)fragmentLayout.FindViewById(Resource.Id.GPSGSM);
                TextDriverName = (TextView)fragmentLayout.FindViewById(Resource.Id.TextDriverName);
                TextAddress = (TextView)fragmentLayout.FindViewById(Resource.Id.TextAddress);
                TextVoltage = (TextView)fragmentLayout.FindViewById(Resource.Id.TextVoltage);
                // The voltage text is visible only in the pro version, the only case in which
                // SetStatus writes it.
                TextVoltage.Visibility = CacheMgr.IsProVersion ? ViewStates.Visible : ViewStates.Gone;
                TextAddress.Selected = true;
                Photo = (ImageView)fragmentLayout.FindViewById(Resource.Id.PhotoDriver);
                Frame = (ImageView)fragmentLayout.FindViewById(Resource.Id.FrameDriver);
                View FrameLayout = fragmentLayout.FindViewById(Resource.Id.FrameLayout);
                // Acts only with the ManagePerson permission. A known driver id opens that
                // person's details if CacheMgr has them. With no driver id but an RFID, it opens
                // details for a new Person carrying only that RFID and empty names.
                FrameLayout.Click += (sender, e) =>
                {
                    if (MyCarWebService.Instance.IsPermitted(EMyCarPermission.ManagePerson))
                    {
                        MobileMeasurement.StatusAvatarClick();
                        if (StateManager.VehState.IdDriver > 0)
                        {
                            var per = CacheMgr.GetPerson(StateManager.VehState.IdDriver);
                            if (per != null)
                            {
                                (Activity as MainActivity).ReplaceFragment(new FragmentPersonDetails(per));
                            }
                        }
                        else if (StateManager.VehState.RFID > 0)
                        {
                            (Activity as MainActivity).ReplaceFragment(new FragmentPersonDetails(new Person() { RFID = StateManager.VehState.RFID, Name = "", LastName = "" }));
                        }
                    }
                };
                View GPSLayout = fragmentLayout.FindViewById(Resource.Id.GPSLayout);
                GPSLayout.Click += (sender, e) =>
                {
                    MobileMeasurement.StatusMapClick();
                    // Opening the map needs Google Play services. If they are unavailable, their
                    // error dialog is shown instead. With no selected vehicle nothing happens.
                    var status = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Activity);
                    if (status == Android.Gms.Common.ConnectionResult.Success)
                    {
                        if (ComboBox.SelectedVehicle != null)
                            (Activity as MainActivity).ReplaceFragment(new FragmentCurrentPosition(ComboBox.SelectedVehicle.IdMeasureObject));
                    }
                    else
                        Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorDialog(Activity, status, 0).Show();
                };
                View Parameters = fragmentLayout.FindViewById(Resource.Id.ParametersLayout);
                Parameters.Click += (sender, e) =>
                {
                    MobileMeasurement.StatusParameterDetailsClick();
                    (Activity as MainActivity).ReplaceFragment(new FragmentExtendedParameters());
                };
                View TimeLayout = fragmentLayout.FindViewById(Resource.Id.TextAddress);

                UpdateDate = (TextView)fragmentLayout.FindViewById(Resource.Id.TextDate);
                UpdateTime = (TextView)fragmentLayout.FindViewById(Resource.Id.TextTime);
                UpdateDesc = (TextView)fragmentLayout.FindViewById(Resource.Id.TextSinceLast);
                UpdateClock = (ImageView)fragmentLayout.FindViewById(Resource.Id.imgClk);
                UpdateCalendar = (ImageView)fragmentLayout.FindViewById(Resource.Id.imgCal);
                ComboBox = (VehicleComboBox)fragmentLayout.FindViewById(Resource.Id.SpinnerObjects);
                // Ids of -3 or lower are ignored. For other ids the fuel maximum comes from
                // MaxFuels if it is there. Otherwise, a vehicle with a parameter of IdParamType 1
                // triggers an async capacity request, and one without gets 100 at once. Finally
                // the state manager is pointed at the vehicle.
                ComboBox.VehicleSelected += (sender, e) =>
                {
                    MobileMeasurement.StatusVehicleChanged();
                    if (ComboBox.SelectedVehicle.IdMeasureObject > -3)
                    {
                        if (MaxFuels.ContainsKey(ComboBox.SelectedVehicle.IdMeasureObject))
                            dashboard.MaxFuel = MaxFuels[ComboBox.SelectedVehicle.IdMeasureObject];
                        else
                        {
                            bool IsPaliwo = CacheMgr.GetParams(ComboBox.SelectedVehicle.IdMeasureObject).Params.Any(p => p.IdParamType == 1);
                            // The id is copied to a local so the reply is keyed to the vehicle
                            // selected when the request was made, even if the selection changes
                            // before the reply arrives.
                            int requestedId = ComboBox.SelectedVehicle.IdMeasureObject;
                            if (IsPaliwo)
                                CacheMgr.GetFuelCapacityAsync(requestedId, r => GetFuelCapacityComplete(r, requestedId));
                            else
                            {
                                MaxFuels[ComboBox.SelectedVehicle.IdMeasureObject] = 100;
                                dashboard.MaxFuel = 100;
                            }
                        }
                        StateManager.VehicleID = ComboBox.SelectedVehicle.IdMeasureObject;
                    }
                };
                // Starts with vehicle id 0 and this fragment as the callback target. The selection
                // handler later sets the real id.
                StateManager = new VehicleStateMgr(0, this);
                dashboard.PRO = CacheMgr.IsProVersion;
                // Without the GetDriverState permission, the driver name and its divider are
                // hidden.
                if (!MyCarWebService.Instance.IsPermitted(EMyCarPermission.GetDriverState))
                {
                    TextDriverName.Visibility = ViewStates.Gone;
                    View viewdiv = fragmentLayout.FindViewById(Resource.Id.fragmentDiv);
                    viewdiv.Visibility = ViewStates.Gone;
                }
            }
            return fragmentLayout;
        }


        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Stops the state manager while the fragment is paused. OnResume starts it again.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            StateManager.Stop();
        }

        /// <summary>
        /// On the first resume the combo box is filled from cached vehicles and Start is not
        /// called. Later resumes call Start. If the manager already holds a status, it is drawn at
        /// once together with the alarm state, without waiting for the next callback.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (!ComboBox.Initialized)
                ComboBox.Initialize(CacheMgr.GetVehicles().Vehicles, null);
            else
                StateManager.Start();
            if (StateManager.VehState != null)
            {
                SetStatus(StateManager.VehState);
                carstatus.SetAlarmState(StateManager.AlarmState);
            }
        }

        public void ShowIndicator()
        {
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).ShowIndicator();
            }
           );
        }

        public void VehicleStateChanged(DateTime updateTime, ShortStatus newStatus)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                SetStatus(newStatus);
            }
           );
        }

        public void VehicleStateTimerChanged(string formattedTimer)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                carstatus.SetTimer(formattedTimer);
            }
           );
        }
    }
}
