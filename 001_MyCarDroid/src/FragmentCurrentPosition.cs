/*
 * Shows vehicles on a Google map, either as a fleet of labelled markers or as one vehicle with its
 * current position, its route and an info window. OnCreateView adds an overlay whose controls and
 * 10-second timer are wired in SetContent. OnResume asks for the map, and OnMapReady creates the
 * hidden start marker, position marker and route polyline before initializing the vehicle
 * selector. Choosing an entry with id -2 loads the status list for all vehicles into
 * SetVehiclesStatus. Any other entry goes through GetStatus, GetRoute and UpdateRoute. Every cache
 * callback moves to the UI thread, and the timer repeats the matching request until OnPause stops
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Java.Lang;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Widget;
using Android.Gms.Maps;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Gms.Maps.Model;
using Android.Gms.Common;
using Autolog.Requests;
using AppsLibrary;
using DataObjects;
using Alfa.DataTypes;
using AppsLibrary.Cache;
using AndroidX.Core.Content;
using Android.Graphics;
using AndroidX.AppCompat.App;
using Android.Text.Style;
using Android.Text;
using Android.Graphics.Drawables;
using AppsLibrary.Communication.MyCarWebService;
using Android.Runtime;

namespace MyCar.Droid
{
    /// <summary>
    /// Map fragment that implements IOnMapReadyCallback, so GetMapAsync(this) in OnResume delivers
    /// the map to OnMapReady.
    /// </summary>
    public class FragmentCurrentPosition : BaseMapFragment, IOnMapReadyCallback
    {
        #region //*** FIELDS ***
        /// <summary>
        /// Route points in map degrees for the single vehicle. GetRoutePointsComplete clears and
        /// refills this list, UpdateRoute appends to it, and AddPolyline and UpdatePolyline hand it
        /// to the polyline.
        /// </summary>
        private List<LatLng> _CurrentRoutePointsList = new();
        /// <summary>
        /// SetContent makes the vehicle selection layout visible only when this is false; it starts
        /// true.
        /// </summary>
        private bool _IsCurrentRoute = true;
        /// <summary>
        /// Gates the one-time camera fit. ItemSelected sets it back to true, and it is cleared only
        /// after a camera move succeeds.
        /// </summary>
        private bool _IsFirstStatus = true;
        /// <summary>
        /// Kept in step by ShowInfoWindow and HideInfoWindow, so map and marker clicks know whether
        /// to open or close the panel.
        /// </summary>
        private bool _IsinfoWindowExpanded;
        /// <summary>
        /// Updated in place by the MyLocationChange handler. Until the first fix it stays at (0,0),
        /// which the location button then animates to.
        /// </summary>
        private LatLng _MyLocation = new(0, 0);
        private Marker _MarkerCurrentPosition;
        private Marker _MarkerStartRoute;
        private Marker _SelectedMarker;
        private bool _MyLocationEnabled = true;
        private Polyline _CurrentRoutePolyline;
        /// <summary>
        /// Stays -2 unless the single-vehicle constructor sets it. Values above 0 hide the hints
        /// checkbox and the selector, and GetStatus uses it when the selector has no selection.
        /// </summary>
        private int _SingleVehicleId = -2;
        /// <summary>
        /// Time of the last sample in the loaded route. UpdateRoute compares the status time
        /// against it to decide whether the current position is a new point.
        /// </summary>
        private int TimeOfLastPoint;
        /// <summary>
        /// Created in SetContent with a 10000 ms interval. OnResume and the route callbacks enable
        /// it, and OnPause disables it. Elapsed is raised off the UI thread.
        /// </summary>
        private System.Timers.Timer UpdateTimer;
        /// <summary>
        /// Fleet markers keyed by vehicle id, reused on every refresh so markers are moved rather
        /// than added again.
        /// </summary>
        private Dictionary<int, Marker> _VehicleMarkers = new();
        /// <summary>
        /// Latest fleet status keyed by marker id, read by the marker click handler to fill the
        /// info window.
        /// </summary>
        private Dictionary<string, VehicleStatusInfo> _VehicleStates = new();

        private ImageView _AvatarControl;
        private ImageView _AvatarFrame;

        private CheckBox _CheckboxHintsVisibility, _CheckboxTrack;
        private CurrentPositionSearchBar _VehicleSelector;

        private GoogleMap _GoogleMapControl;
        /// <summary>
        /// Latest status of the single vehicle. It is null until GetStatusComplette stores a reply,
        /// and GetRoute, UpdateRoute and the parameterless UpdateInfoWindow all read it.
        /// </summary>
        private ShortStatus _CurrentSingleVehicleStatus;

        private TextView _LBLVehicle, _LblAddress, _LblDriverName, _LblRegNum, _LblSpeed;

        private View mapView;
        private LinearLayout _InfoWindowLayout;
        private ProgressBar _PBarSpeed;

        private View btnCurrentLocation;

        public override string Name { get; set; } = "Pozycja pojazdów";
        #endregion

        #region //*** COSTRUCTORS ***

        /// <summary>
        /// Leaves _SingleVehicleId at -2 and _IsSingleVehicle false.
        /// </summary>
        public FragmentCurrentPosition()
        {
        }

        /// <summary>
        /// Locks the fragment to one vehicle. SetContent then hides the selector and the hints
        /// checkbox because the id is above 0.
        /// </summary>
        public FragmentCurrentPosition(int vehicleId)
        {
            _SingleVehicleId = vehicleId;
            _IsSingleVehicle = true;
        }
        #endregion

        #region EVENT METHODS
        /// <summary>
        /// Subscribed in OnMapReady only when location permission is held. It writes into the
        /// existing _MyLocation object instead of replacing it.
        /// </summary>
        private void _GoogleMapControl_MyLocationChange(object sender, GoogleMap.MyLocationChangeEventArgs e)
        {
            if (_MyLocationEnabled)
            {
                _MyLocation.Latitude = e.Location.Latitude;
                _MyLocation.Longitude = e.Location.Longitude;
            }
        }
        #endregion

        #region //*** METHODS ***

        /// <summary>
        /// Set to true only by the single-vehicle constructor.
        /// </summary>
        public bool _IsSingleVehicle;

        /// <summary>
        /// Builds a hidden marker centred on the position, titled with the info text and stored in
        /// _MarkerStartRoute.
        /// </summary>
        private void AddAlertMarker(LatLng position, string info)
        {
            MarkerOptions marker = new();
            marker.Visible(false);
            marker.SetPosition(position);
            marker.Anchor(0.5f, 0.5f);
            marker.SetTitle(info);
            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.markUmiesz6));

            _MarkerStartRoute = _GoogleMapControl.AddMarker(marker);
            _GoogleMapControl.AddMarker(marker);
        }

        /// <summary>
        /// Position marker anchored at its bottom centre, so the tip of the icon sits on the point.
        /// It stays hidden until UpdateRoute shows it.
        /// </summary>
        private void AddEndMarker(LatLng position, bool isParking)
        {
            MarkerOptions marker = new();

            marker.Visible(false);
            marker.SetPosition(position);
            marker.Anchor(0.5f, 1f);
            if (isParking)
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.park_marker2));
            else
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.map_vehicle_top_locked));

            _MarkerCurrentPosition = _GoogleMapControl.AddMarker(marker);
        }
        /// <summary>
        /// The polyline is created hidden and bound to the shared point list. UpdatePolyline
        /// assigns the list again and shows the line once points exist.
        /// </summary>
        private void AddPolyline()
        {
            PolylineOptions polylineOptions = new();
            polylineOptions.Visible(false);

            _CurrentRoutePolyline = _GoogleMapControl.AddPolyline(polylineOptions);
            _CurrentRoutePolyline.Color = Resources.GetColor(Resource.Color.map_route_mycar_blue);
            _CurrentRoutePolyline.Width = DisplayDimens.Stroke;
            _CurrentRoutePolyline.Points = _CurrentRoutePointsList;
        }
        /// <summary>
        /// Start-of-route marker anchored at its top centre. Making it the selected marker gives
        /// the Street View and navigation buttons a target before any tap.
        /// </summary>
        private void AddStartMarker(LatLng position)
        {
            MarkerOptions marker = new();
            marker.Visible(false);
            marker.SetPosition(position);
            marker.Anchor(0.5f, 0f);
            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.map_vehicle_top_locked));

            _MarkerStartRoute = _GoogleMapControl.AddMarker(marker);
            _SelectedMarker = _MarkerStartRoute;
        }

        /// <summary>
        /// Builds a fleet marker icon: a white rounded box holding the wrapped name and the speed,
        /// with the pin icon drawn below it. For example, with padding 15, a 200 px name, a 1080 px
        /// screen (cap 360) and icon height I, the label bitmap is 200 × (nameHeight + speedHeight
        /// + 7), and the result is 230 × (that + I + 30).
        /// </summary>
        private Bitmap GetMarkerBitmap(bool moving, string vehicleName, string speed)
        {
            try
            {
                // With hints unchecked, only the plain running or parked pin is returned, without
                // a label.
                if (!_CheckboxHintsVisibility.Checked)
                    return BitmapFactory.DecodeResource(Resources, moving ? Resource.Drawable.map_pin_running : Resource.Drawable.park_marker2);

                Drawable marker = ContextCompat.GetDrawable(Activity, moving ? Resource.Drawable.map_pin_running : Resource.Drawable.park_marker2);
                Paint paintBack = new() { Color = Color.White, AntiAlias = true };
                paintBack.SetStyle(Paint.Style.Fill);

                float normalFontSize = Resources.GetDimensionPixelSize(Resource.Dimension.vehicle_label_text_size);
                float smallFontSize = normalFontSize * 0.75f;

                TextPaint paint = new() { Color = Color.Gray, AntiAlias = true, TextAlign = Paint.Align.Left };
                paint.TextSize = normalFontSize;
                paint.SetStyle(Paint.Style.Fill);

                int padding = 15;
                int textWidth = DisplayDimens.ScreenWidth / 3;

                Rect vehicleNameBounds = new();
                paint.GetTextBounds(vehicleName, 0, vehicleName.Length, vehicleNameBounds);

                paint.TextSize = smallFontSize;

                Rect speedBounds = new();
                paint.GetTextBounds(speed, 0, speed.Length, speedBounds);

                // Caps the label at a third of the screen width; the StaticLayout wraps longer
                // names onto extra lines.
                int finalTextWidth = vehicleNameBounds.Width() > textWidth ? textWidth : vehicleNameBounds.Width();
                paint.TextSize = normalFontSize;

                StaticLayout vehicleNameLayout = new(vehicleName, paint, finalTextWidth, Android.Text.Layout.Alignment.AlignNormal, 1, 0, false);
                // Height leaves room for the wrapped name, one line of speed text and half the
                // padding (15 / 2 = 7 with integer division).
                Bitmap markerInfo = Bitmap.CreateBitmap(finalTextWidth, vehicleNameLayout.Height + speedBounds.Height() + padding / 2, Bitmap.Config.Argb8888);

                Canvas canvas = new(markerInfo);
                paint.TextSize = normalFontSize;
                vehicleNameLayout.Draw(canvas);
                int tnNameHeight = vehicleNameLayout.Height;
                paint.TextSize = smallFontSize;
                // The speed baseline sits below the name block, measured with the smaller font
                // that speedBounds was taken with.
                canvas.DrawText(speed, 0, tnNameHeight + speedBounds.Height() + padding / 2, paint);

                Bitmap returnedBitmap = Bitmap.CreateBitmap(markerInfo.Width + padding * 2, markerInfo.Height + marker.IntrinsicHeight + padding * 2, Bitmap.Config.Argb8888);

                Canvas returnedCanvas = new(returnedBitmap);
                // The rounded box covers only the label area plus padding. It is filled white
                // first, then outlined with a 1 px gray stroke using the same paint.
                RectF rectige = new(0, 0, returnedCanvas.Width, markerInfo.Height + padding * 2);

                returnedCanvas.DrawRoundRect(rectige, 10, 10, paintBack);
                paintBack.SetStyle(Paint.Style.Stroke);
                paintBack.Color = Color.Gray;
                paintBack.StrokeWidth = 1;
                returnedCanvas.DrawRoundRect(rectige, 10, 10, paintBack);

                // Centres the pin horizontally and places it directly under the box; canvas.Height
                // equals the label height, so the pin starts at label height + 30.
                marker.SetBounds(returnedCanvas.Width / 2 - marker.IntrinsicWidth / 2, canvas.Height + padding * 2, returnedCanvas.Width / 2 + marker.IntrinsicWidth / 2, marker.IntrinsicHeight + canvas.Height + padding * 2);
                marker.Draw(returnedCanvas);

                // The label bitmap is drawn last, inset by the padding, so it sits on top of the
                // filled box.
                returnedCanvas.DrawBitmap(markerInfo, padding, padding, paint);
                return returnedBitmap;
            }
            catch (System.Exception ex)
            {
                TTools.Log.Logs.Log(TTools.Log.Logs.LogLevel.E, ex);
                return BitmapFactory.DecodeResource(Resources, moving ? Resource.Drawable.map_pin_running : Resource.Drawable.park_marker2);
            }
        }

        #region DATA METHODS
        /// <summary>
        /// Reactivates the fleet status cache before requesting, and shows the indicator that
        /// GetVehiclesStatusListComplete hides.
        /// </summary>
        private void GetNewStatus()
        {
            (Activity as MainActivity).ShowIndicator();
            CacheMgr.ActivateVehiclesStatus();
            CacheMgr.GetStatusVehiclesAsync(GetVehiclesStatusListComplete);
        
        }
        /// <summary>Pobiera trasę pojazdu</summary>
        private void GetRoute()
        {
            // A vehicle that is not running needs no route. The start marker is hidden, the
            // position is refreshed and polling resumes.
            if (_CurrentSingleVehicleStatus.State != VehicleState.Run)
            {
                _MarkerStartRoute.Visible = false;
                UpdateRoute();
                UpdateTimer.Enabled = true;
                (Activity as MainActivity).HideIndicator();
                return;
            }

            // The route is fetched only while the list is empty. After that, UpdateRoute extends
            // it, and a vehicle change clears it to force a new fetch.
            if (_CurrentRoutePointsList.Count == 0)
            {
                ParamsValuesRequest paramsValuesRequest = new();
                paramsValuesRequest.From = _CurrentSingleVehicleStatus.IgnChTime;
                paramsValuesRequest.To = _CurrentSingleVehicleStatus.Time;

                // Limits the requested window to 43200 before To. For example, From 50000 and To
                // 100000 differ by 50000, so From becomes 56800.
                if ((paramsValuesRequest.To - paramsValuesRequest.From) > 43200)
                {
                    paramsValuesRequest.From = paramsValuesRequest.To - 43200;
                }

                paramsValuesRequest.IdVehicle = _CurrentSingleVehicleStatus.IdVehicle;
                CObjParams vehicleParams = CacheMgr.GetParams(_CurrentSingleVehicleStatus.IdVehicle);
                Parameter param = vehicleParams.GetParameter(ParamTypes.Location);

                // Without a location parameter no request is made and the timer is left as it was.
                if (vehicleParams.Params.Count == 0 || param == null)
                {
                    return;
                }
                paramsValuesRequest.IdParams.Add(param.IdParam);

                (Activity as MainActivity).ShowIndicator();
                CacheMgr.GetParamsValuesAsync(paramsValuesRequest, GetRoutePointsComplete);
            }
        }

        /// <summary>
        /// Fills the route from the parameter values reply and then redraws it on the UI thread.
        /// </summary>
        private void GetRoutePointsComplete(AppsLibrary.Request request)
        {
            CacheRequest cRequest = request as CacheRequest;
            Activity.RunSafeOnUiThread(() =>
            {
                // After a timeout the user is offered a retry that calls GetRoute; execution still
                // goes on to the result code check.
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout");
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetRoute, null);
                }
                else if (cRequest.RequestProgress == ReqProgress.InProgress)
                {
                    return;
                }

                if (request.ResultCode == ResultCodes.OK)
                {
                    CObjParamsValues cParams = (CObjParamsValues)cRequest.RequestReply;
                    List<ValuesOfParam> values = cParams.Values; //*** LocationValuesOfParam ***
                    // Becomes 0 when no times came back, so any status time counts as newer in
                    // UpdateRoute.
                    TimeOfLastPoint = cParams.Times.Count > 0 ? cParams.Times.Last() : 0;

                    _CurrentRoutePointsList.Clear();
                    if (values.Count > 0)
                    {
                        LocationValuesOfParam loc = (LocationValuesOfParam)values[0];
                        // Raw coordinates are integers scaled by the location precision. Pairs
                        // with either value above 180000000 are skipped, the same limit
                        // UpdateRoute treats as no position.
                        double latLongCoef = Parameter.GetPrecision(ParamTypes.Location);
                        for (int i = 0; i < loc.Latitude.Count; i++)
                        {
                            if (loc.Latitude[i] <= 180000000 && loc.Longitude[i] <= 180000000)
                            {
                                _CurrentRoutePointsList.Add(new(loc.Latitude[i] * latLongCoef, loc.Longitude[i] * latLongCoef));
                            }
                        }
                    }

                    UpdateRoute();
                    UpdateTimer.Enabled = true;
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Uses the selector's vehicle if one is chosen, otherwise the id given to the constructor.
        /// </summary>
        private void GetStatus()
        {
            if (_VehicleSelector.SelectedVehicle == null)
            {
                CacheMgr.GetShortStatusAsync(_SingleVehicleId, GetStatusComplette);
                return;
            }
            CacheMgr.GetShortStatusAsync(_VehicleSelector.SelectedVehicle.IdMeasureObject, GetStatusComplette);
        }

        /// <summary>
        /// Acts only when the status time differs from the stored one (or nothing is stored yet),
        /// so repeated polls with the same data change nothing.
        /// </summary>
        private void GetStatusComplette(AppsLibrary.Request request)
        {
            CacheRequest cRequest = request as CacheRequest;
            Activity.RunSafeOnUiThread(() =>
            {
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout");
                }
                else if (request.ResultCode == ResultCodes.OK)
                {
                    ShortStatus status = (ShortStatus)cRequest.RequestReply;

                    if (_CurrentSingleVehicleStatus == null || status.Time != _CurrentSingleVehicleStatus.Time)
                    {
                        _CurrentSingleVehicleStatus = status;

                        UpdateInfoWindow();
                        // For a running vehicle with no route, GetRoute starts the async fetch
                        // while UpdateRoute places the marker at the status position right away;
                        // the route callback then runs UpdateRoute again.
                        GetRoute();
                        UpdateRoute();
                    }
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Handles the fleet status list. An error message is shown only before the first
        /// successful status, so failed periodic refreshes stay silent.
        /// </summary>
        private void GetVehiclesStatusListComplete(AppsLibrary.Request request)
        {
            CacheRequest cRequest = request as CacheRequest;
            Activity.RunSafeOnUiThread(() =>
            {
                if (request.ResultCode == ResultCodes.OK)
                {
                    CObjStatusVehicles statusVehicles = (CObjStatusVehicles)cRequest.RequestReply;
                    SetVehiclesStatus(statusVehicles);
                }
                else if (_IsFirstStatus)
                {
                    MessageCenter.ShowMessage(Activity, request.ResultCode);
                }

                (Activity as MainActivity).HideIndicator();
            });
        }
        #endregion

        /// <summary>
        /// Plays the close animation and then hides the panel, and records the state for later
        /// clicks.
        /// </summary>
        private void HideInfoWindow()
        {
            MobileMeasurement.MapHidePopup();
            _InfoWindowLayout.StartAnimation(AnimationUtils.LoadAnimation(Activity, Resource.Animation.side_close_right));
            _InfoWindowLayout.Visibility = ViewStates.Gone;
            _IsinfoWindowExpanded = false;
        }

        private void OnLandscape()
        {
        }

        /// <summary>
        /// Wires the overlay's controls and builds the timer. It must run before OnMapReady, which
        /// uses btnCurrentLocation and _VehicleSelector.
        /// </summary>
        private void SetContent(View fragmentLayout)
        {
            _CheckboxTrack = (CheckBox)fragmentLayout.FindViewById(Resource.Id.checkbox_track);
            _CheckboxTrack.Click += delegate { };
            _LblDriverName = (TextView)fragmentLayout.FindViewById(Resource.Id.lblVehicleData);
            _LblAddress = (TextView)fragmentLayout.FindViewById(Resource.Id.lblDriverName);
            _LblRegNum = (TextView)fragmentLayout.FindViewById(Resource.Id.lblVehicleNumber);
            _LBLVehicle = (TextView)fragmentLayout.FindViewById(Resource.Id.lblVehicle);
            _LblSpeed = (TextView)fragmentLayout.FindViewById(Resource.Id.lblSpeed);

            _AvatarControl = (ImageView)fragmentLayout.FindViewById(Resource.Id.avatarControl);
            _AvatarFrame = (ImageView)fragmentLayout.FindViewById(Resource.Id.avatarFrame);

            _InfoWindowLayout = (LinearLayout)fragmentLayout.FindViewById(Resource.Id.infoWindow);
            _PBarSpeed = fragmentLayout.FindViewById<ProgressBar>(Resource.Id.pBarSpeed);

            var infoWindowCollapsedButton = fragmentLayout.FindViewById(Resource.Id.infoWindowCollapsedLayout);
            infoWindowCollapsedButton.Click += delegate { HideInfoWindow(); };

            btnCurrentLocation = fragmentLayout.FindViewById(Resource.Id.locationCurrentButton);

            _CheckboxHintsVisibility = (CheckBox)fragmentLayout.FindViewById(Resource.Id.checkbox_hints);
            // In single-vehicle mode there is no fleet, so the label toggle is hidden.
            _CheckboxHintsVisibility.Visibility = _SingleVehicleId > 0 ? ViewStates.Gone : ViewStates.Visible;

            _CheckboxHintsVisibility.CheckedChange += delegate
            {
                try
                {
                    // Only in fleet mode does toggling reload the status, so GetMarkerBitmap
                    // redraws every marker with or without labels. An exception, such as when
                    // nothing is selected yet, is only logged.
                    if (_VehicleSelector.SelectedVehicle.IdMeasureObject == -2)
                    {
                        if (_CheckboxHintsVisibility.Checked)
                            MobileMeasurement.MapShowPopups();
                        else
                            MobileMeasurement.MapHidePopups();

                        GetNewStatus();
                    }
                }
                catch (System.Exception)
                {
                    TTools.Log.Logs.Log(TTools.Log.Logs.LogLevel.E, "CheckboxHintsVisibility.CheckedChange");
                }
            };

            var streetViewButton = fragmentLayout.FindViewById(Resource.Id.streetViewButton);
            // Opens Street View at the selected marker, which AddStartMarker makes sure is set.
            streetViewButton.Click += delegate
            {
                MobileMeasurement.MapStreetViewClick();
                (Activity as MainActivity).ReplaceFragment(new FragmentStreetView(_SelectedMarker.Position));
            };

            var navigationButton = fragmentLayout.FindViewById(Resource.Id.navigationButton);
            navigationButton.Click += delegate
            {
                MobileMeasurement.MapNavigationClick();
                Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
                // The coordinates replace ',' with '.' because the current culture may write
                // decimals with a comma, which the navigation URI would not parse.
                if (_SelectedMarker != null)
                {
                    Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse("google.navigation:q=" + _SelectedMarker.Position.Latitude.ToString().Replace(',', '.') + "," + _SelectedMarker.Position.Longitude.ToString().Replace(',', '.'));
                    Intent mapIntent = new(Intent.ActionView, gmmIntentUri);
                    mapIntent.SetPackage("com.google.android.apps.maps");
                    StartActivity(mapIntent);
                }
            };

            if (!_IsCurrentRoute)
            {
                View selectVehicleLayout = fragmentLayout.FindViewById(Resource.Id.selectVehicleLayout);
                selectVehicleLayout.Visibility = ViewStates.Visible;
            }

            _VehicleSelector = (CurrentPositionSearchBar)fragmentLayout.FindViewById(Resource.Id.svCurrentPositions);
            // Resets _IsFirstStatus so the next status for the new choice fits the camera again.
            _VehicleSelector.ItemSelected += delegate
            {
                MobileMeasurement.MapVehicleChange();

                (Activity as MainActivity).ShowIndicator();
                _IsFirstStatus = true;
                // Fleet mode: closes the panel and hides the single-vehicle overlays, then
                // requests the list for all vehicles.
                if (_VehicleSelector.SelectedVehicle.IdMeasureObject == -2)
                {
                    if (_IsinfoWindowExpanded)
                    {
                        HideInfoWindow();
                    }

                    _MarkerStartRoute.Visible = false;
                    _MarkerCurrentPosition.Visible = false;
                    _CurrentRoutePolyline.Visible = false;

                    CacheMgr.GetStatusVehiclesAsync(GetVehiclesStatusListComplete);
                    return;
                }

                // Single mode: hides every fleet marker, selects the position marker and clears
                // the route so GetRoute fetches the new vehicle's route.
                _MarkerCurrentPosition.Visible = true;
                foreach (Marker marker in _VehicleMarkers.Values.ToList())
                {
                    marker.Visible = false;
                }

                _SelectedMarker = _MarkerCurrentPosition;
                _CurrentRoutePointsList.Clear();
                GetStatus();
            };
            // Invisible hides the selector but keeps its layout space, unlike Gone.
            _VehicleSelector.Visibility = _SingleVehicleId > 0 ? ViewStates.Invisible : ViewStates.Visible;

            RadioGroup radioMaptype = fragmentLayout.FindViewById<RadioGroup>(Resource.Id.mapTypeGroup);
            radioMaptype.CheckedChange += (object sender, RadioGroup.CheckedChangeEventArgs e) =>
            {
                try
                {
                    switch (e.CheckedId)
                    {
                        case Resource.Id.mapTypeButtonMap:
                            MobileMeasurement.MapMapView();
                            _GoogleMapControl.MapType = GoogleMap.MapTypeNormal;
                            break;
                        case Resource.Id.mapTypeButtonSatelite:
                            MobileMeasurement.MapStaeliteView();
                            _GoogleMapControl.MapType = GoogleMap.MapTypeSatellite;
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    TTools.Log.Logs.Log(TTools.Log.Logs.LogLevel.E, ex, "radioMaptype.CheckedChange");
                }
            };

            // Polls every 10000 ms. UpdateTimerMethod picks a fleet or single refresh from the
            // current selection.
            UpdateTimer = new(10000);
            UpdateTimer.Elapsed += UpdateTimerMethod;

            // Without the operative monitoring permission, the hints toggle layout is removed.
            if (!MyCarWebService.Instance.IsPermitted(EMyCarPermission.Operative_monitoring))
            {
                View selectVehicleLayout = fragmentLayout.FindViewById(Resource.Id.layoutCheckboxHints);
                selectVehicleLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Animates the speed bar over 1000 ms from its current progress to the new value.
        /// </summary>
        private void SetSpeed(int speed)
        {
            ProgressBarAnimation anim = new(_PBarSpeed, _PBarSpeed.Progress, speed);

            anim.Duration = 1000;
            _PBarSpeed.StartAnimation(anim);
        }
        /// <summary>Tworzy markery pojazdów</summary>
        private void SetVehiclesStatus(CObjStatusVehicles statusVehicles)
        {
            LatLng minPosition = new LatLng(-90d, -180d);
            LatLng maxPosition = new LatLng(90d, 170d);

            foreach (VehicleStatusInfo vehState in statusVehicles.Vehicles)
            {
                double latitude = vehState.Latitude / 1_000_000d;
                double longitude = vehState.Longitude / 1_000_000d;

                if (latitude > 90d
                    ||
                    longitude >= 361d
                )
                    continue;

                // maxPosition shrinks to the smallest latitude and longitude seen and minPosition
                // grows to the largest. They become the south-west and north-east corners passed
                // to LatLngBounds below.
                if (latitude < maxPosition.Latitude)
                    maxPosition.Latitude = latitude;
                if (latitude > minPosition.Latitude)
                    minPosition.Latitude = latitude;

                if (longitude < maxPosition.Longitude)
                    maxPosition.Longitude = longitude;
                if (longitude > minPosition.Longitude)
                    minPosition.Longitude = longitude;

                // A vehicle that is not running shows "0 km/h". A running one shows speed / 10, so
                // 523 gives "52.3 km/h", and -1 gives the translated no-info text.
                string speed = (vehState.State != VehicleState.Run ? 0.ToString("F0") : (vehState.Speed != -1 ? (vehState.Speed / 10d).ToString() : LocalizationExtensions.Translate("noInfo", Activity))) + " km/h";
                Vehicle vehicle = _VehicleSelector.GetVehicle(vehState.IdVehicle);

                // Avoids repeating the registration. With registration "WX 1234" and name "Van",
                // the title is "WX 1234 Van".
                string vehicleName = vehicle.UniqName.Contains(vehicle.RegistrationNr.Trim()) ?
                                     vehicle.UniqName :
                                     $"{vehicle.RegistrationNr} {vehicle.UniqName}";

                // An existing marker is moved and re-iconed in place. Its title stays as set at
                // creation, and the info window is refreshed if it is the selected marker.
                if (_VehicleMarkers.ContainsKey(vehState.IdVehicle))
                {
                    Marker marker = _VehicleMarkers[vehState.IdVehicle];
                    _VehicleStates[marker.Id] = vehState;

                    bool isSelected = _SelectedMarker != null && _SelectedMarker.Id == marker.Id;
                    if (!marker.Visible)
                        marker.Visible = true;

                    marker.Position = (new(latitude, longitude));
                    marker.SetIcon(BitmapDescriptorFactory.FromBitmap(GetMarkerBitmap(vehState.State == VehicleState.Run, marker.Title, speed)));

                    if (isSelected)
                        UpdateInfoWindow(vehState, marker.Title, marker.Snippet);
                }
                else
                {
                    MarkerOptions marker = new();
                    marker.SetPosition(new(latitude, longitude));
                    marker.SetTitle(vehicleName);
                    marker.SetSnippet(vehicle.RegistrationNr);
                    marker.SetIcon(BitmapDescriptorFactory.FromBitmap(GetMarkerBitmap(vehState.State == VehicleState.Run, vehicleName, speed)));

                    var markerNative = _GoogleMapControl.AddMarker(marker);
                    _VehicleStates.Add(markerNative.Id, vehState);
                    _VehicleMarkers.Add(vehState.IdVehicle, markerNative);
                }
            }

            // On the first status the camera fits all vehicles, and the zoom is then capped at 12
            // so a single vehicle is not shown too close. If the bounds or the camera call throws
            // IllegalArgumentException, _IsFirstStatus stays true and the next refresh tries
            // again.
            if (_IsFirstStatus)
            {
                try
                {
                    LatLngBounds bounds = new(maxPosition, minPosition);

                    if (bounds != null)
                    {
                        _GoogleMapControl.MoveCamera(CameraUpdateFactory.NewLatLngBounds(bounds, DisplayDimens.ScreenWidth, DisplayDimens.ScreenWidth, (int)(DisplayDimens.ScreenWidth * 0.2)));
                        if (_GoogleMapControl.CameraPosition.Zoom > 12)
                            _GoogleMapControl.AnimateCamera(CameraUpdateFactory.ZoomTo(12));
                    }

                    _IsFirstStatus = false;
                }
                catch (Java.Lang.IllegalArgumentException)
                {
                }
            }
        }
        /// <summary>
        /// Shows the panel before animating it in, and records the state.
        /// </summary>
        private void ShowInfoWindow()
        {
            MobileMeasurement.MapShowPopup();
            _InfoWindowLayout.Visibility = ViewStates.Visible;
            _InfoWindowLayout.StartAnimation(AnimationUtils.LoadAnimation(Activity, Resource.Animation.side_open_right));
            _IsinfoWindowExpanded = true;
        }

        /// <summary>
        /// Fills the panel from _CurrentSingleVehicleStatus with the speed used as is. A vehicle
        /// that is not running shows "P", the parking text and no avatar.
        /// </summary>
        private void UpdateInfoWindow()
        {
            Vehicle vehicleObject = CacheMgr.GetVehicle(_CurrentSingleVehicleStatus.IdVehicle);
            _LBLVehicle.Text = vehicleObject != null ? vehicleObject.UniqName : "-";
            _LblRegNum.Text = vehicleObject != null ? vehicleObject.RegistrationNr : "-";

            _LblSpeed.Text = _CurrentSingleVehicleStatus.State != VehicleState.Run ? "P" : (_CurrentSingleVehicleStatus.Speed == -1 ? LocalizationExtensions.Translate("noInfo", Activity) : _CurrentSingleVehicleStatus.Speed.ToString("F0"));
            _LblAddress.Text = _CurrentSingleVehicleStatus.Address;
            SetSpeed(_CurrentSingleVehicleStatus.Speed);

            Person person = CacheMgr.GetPerson(_CurrentSingleVehicleStatus.IdDriver, -1);
            if (_CurrentSingleVehicleStatus.State != VehicleState.Run)
            {
                _LblDriverName.SetText(Resource.String.parking);
                _AvatarControl.SetImageBitmap(null);

                return;
            }

            _AvatarControl.Visibility = ViewStates.Visible;

            // With no driver id (-1), an RFID above 0 shows "ID:<rfid>", otherwise the no-driver
            // text. With a driver id, the person's name is shown if the cache has that person.
            _LblDriverName.Text = _CurrentSingleVehicleStatus.IdDriver == -1 ? (_CurrentSingleVehicleStatus.RFID > 0 ? "ID:" + _CurrentSingleVehicleStatus.RFID.ToString() : GetString(Resource.String.noDriver)) : (person != null ? person.GetFullName() : GetString(Resource.String.noDriver));

            if (person == null)
            {
                if (_CurrentSingleVehicleStatus.RFID > 0)
                {
                    _AvatarControl.SetImageBitmap(BitmapFactory.DecodeResource(Activity.Resources, Resource.Drawable.avatar_id));
                    return;
                }
                _AvatarControl.SetImageBitmap(BitmapFactory.DecodeResource(Activity.Resources, Resource.Drawable.ic_avatar));
                return;
            }

            _AvatarControl.SetImageBitmap(person.GetPhoto(Activity));
        }

        /// <summary>
        /// Fleet version of the panel. The status speed is divided by 10 for both the label and the
        /// bar, and the driver is looked up by RFID only.
        /// </summary>
        private void UpdateInfoWindow(VehicleStatusInfo vehState, string vehicleName, string regNum)
        {
            _LblSpeed.Text = vehState.State != VehicleState.Run ? "P" : (vehState.Speed == -1 ? LocalizationExtensions.Translate("noInfo", Activity) : (vehState.Speed / 10d).ToString("F0"));
            _LblAddress.Text = vehState.Address;
            _LBLVehicle.Text = vehicleName;
            _LblRegNum.Text = regNum;

            SetSpeed(vehState.Speed / 10);

            Person person = CacheMgr.GetPerson(-1, vehState.RFID);
            if (vehState.State != VehicleState.Run)
            {
                _LblDriverName.SetText(Resource.String.parking);
                _AvatarControl.SetImageBitmap(null);

                return;
            }

            if (person == null)
            {
                if (vehState.RFID > 0)
                {
                    _LblDriverName.Text = "ID:" + vehState.RFID.ToString();
                    _AvatarControl.SetImageBitmap(BitmapFactory.DecodeResource(Activity.Resources, Resource.Drawable.avatar_id));
                    return;
                }
                _LblDriverName.Text = GetString(Resource.String.noDriver);
                _AvatarControl.SetImageBitmap(BitmapFactory.DecodeResource(Activity.Resources, Resource.Drawable.ic_avatar));
                return;
            }

            _LblDriverName.Text = person.GetFullName();
            _AvatarControl.SetImageBitmap(person.GetPhoto(Activity));
        }

        /// <summary>
        /// Does nothing until there is at least one point, so an empty route never makes the line
        /// visible.
        /// </summary>
        private void UpdatePolyline()
        {
            if (_CurrentRoutePolyline != null && _CurrentRoutePointsList != null && _CurrentRoutePointsList.Count > 0)
            {
                _CurrentRoutePolyline.Points = _CurrentRoutePointsList;
                _CurrentRoutePolyline.Visible = true;
            }
        }

        /// <summary>
        /// Positions the single vehicle's markers and route. It needs _CurrentSingleVehicleStatus
        /// and the overlays created in OnMapReady.
        /// </summary>
        private void UpdateRoute()
        {
            _MarkerCurrentPosition.Visible = true;
            // Raw coordinates above 180000000 mean there is no position. The panel and marker are
            // hidden and the map zooms out fully over (0,0).
            if (
                _CurrentSingleVehicleStatus.Latitude > 180000000
                ||
                _CurrentSingleVehicleStatus.Longitude > 180000000
               )
            {
                HideInfoWindow();
                _MarkerCurrentPosition.Visible = false;
                _GoogleMapControl.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new(0, 0), _GoogleMapControl.MinZoomLevel));
                return;
            }

            // Running states show the running pin, start marker and line. Stopped states show the
            // parked pin and hide both. Any other state leaves them as they were.
            switch (_CurrentSingleVehicleStatus.State)
            {
                case VehicleState.Run:
                case VehicleState.ObdRun:
                    _MarkerCurrentPosition.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.map_pin_running));
                    _MarkerStartRoute.Visible = true;
                    _CurrentRoutePolyline.Visible = true;
                    break;

                case VehicleState.ShortRun:
                case VehicleState.LongRun:
                case VehicleState.MeasurementStop:
                    _MarkerCurrentPosition.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.park_marker2));
                    _MarkerStartRoute.Visible = false;
                    _CurrentRoutePolyline.Visible = false;
                    break;
            }

            // Without a route, the marker goes to the status position. The first time, the map
            // zooms to 15 there and opens the panel.
            if (_CurrentRoutePointsList.Count == 0)
            {
                _MarkerStartRoute.Visible = false;
                _MarkerCurrentPosition.Position = new(_CurrentSingleVehicleStatus.Latitude / 1_000_000d, _CurrentSingleVehicleStatus.Longitude / 1_000_000d);

                if (_IsFirstStatus)
                {
                    _GoogleMapControl.MoveCamera(CameraUpdateFactory.NewLatLngZoom(_MarkerCurrentPosition.Position, 15));
                    ShowInfoWindow();
                    _IsFirstStatus = false;
                }
                return;
            }

            LatLng nextPoint;
            // Only a status newer than the last route sample adds a point; otherwise the marker
            // stays on the last route point.
            if (_CurrentSingleVehicleStatus.Time > TimeOfLastPoint)
            {
                nextPoint = new(_CurrentSingleVehicleStatus.Latitude / 1_000_000d, _CurrentSingleVehicleStatus.Longitude / 1_000_000d);
                _CurrentRoutePointsList.Add(nextPoint);
            }
            else
            {
                nextPoint = _CurrentRoutePointsList[^1];
            }

            _MarkerCurrentPosition.Position = nextPoint;

            _CurrentRoutePointsList.Add(nextPoint);
            UpdatePolyline();

            // The start marker follows the first route point but is hidden unless the state is
            // exactly Run. For ObdRun, the switch above shows it and this line hides it again.
            _MarkerStartRoute.Position = _CurrentRoutePointsList[0];
            if (_CurrentSingleVehicleStatus.State != VehicleState.Run)
                _MarkerStartRoute.Visible = false;

            // The first time, the map fits the route into a box of 80% × 50% of the screen width,
            // then scrolls so the marker lands at 75% of the width and 60% of the fragment height.
            // For example, with a 1080 px width the target x is 810; a marker at x 540 gives an
            // offset of 270 and a scroll of -270.
            if (_IsFirstStatus)
            {
                LatLngBounds routeBounds = _CurrentRoutePointsList.GetRegion();
                _GoogleMapControl.MoveCamera(CameraUpdateFactory.NewLatLng(_MarkerCurrentPosition.Position));
                _GoogleMapControl.MoveCamera(CameraUpdateFactory.NewLatLngBounds(routeBounds, (int)(DisplayDimens.ScreenWidth * 0.8), (int)(DisplayDimens.ScreenWidth * 0.5), 0));

                Android.Graphics.Point markerPositionPixels = _GoogleMapControl.Projection.ToScreenLocation(_MarkerCurrentPosition.Position);

                float xCenter = DisplayDimens.ScreenWidth * 0.75f;
                float yCenter = DisplayDimens.FragmentHeight * 0.6f;

                float offsetX = xCenter - markerPositionPixels.X;
                float offsetY = yCenter - markerPositionPixels.Y;

                _GoogleMapControl.AnimateCamera(CameraUpdateFactory.ScrollBy(offsetX * -1, offsetY * -1), 500, null);

                if (!_IsinfoWindowExpanded)
                {
                    ShowInfoWindow();
                }
                _IsFirstStatus = false;
            }
        }

        /// <summary>
        /// Runs on a timer thread. The fleet request goes straight to the cache because its
        /// callback moves to the UI thread, while GetStatus reads the selector and so is moved to
        /// the UI thread.
        /// </summary>
        private void UpdateTimerMethod(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_VehicleSelector.SelectedVehicle != null && _VehicleSelector.SelectedVehicle.IdMeasureObject == -2)
            {
                CacheMgr.GetStatusVehiclesAsync(GetVehiclesStatusListComplete);
                return;
            }

            Activity.RunSafeOnUiThread(() =>
            {
                GetStatus();
            });
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeps the fragment instance across configuration changes, so the map, markers and
            // route survive a rotation; OnResume allows sensor-driven orientation.
            RetainInstance = true;
        }

        /// <summary>
        /// Without Play Services an error dialog is shown and no view is returned. OnPause and
        /// OnResume then return early because View is null.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            int status = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Activity);
            if (status == ConnectionResult.Success)
            {
                mapView = base.OnCreateView(inflater, container, savedInstanceState);
                ViewGroup.MarginLayoutParams margins = new(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                mapView.LayoutParameters = margins;

                // The overlay is added to the parent of the map's child view with id 1, and only
                // when currentPositionOverlay isn't already there, so a recreated view gets one
                // overlay.
                RelativeLayout mapViewParent = (RelativeLayout)mapView.FindViewById(1).Parent;
                if (mapViewParent.FindViewById(Resource.Id.currentPositionOverlay) == null)
                {
                    View layout = inflater.Inflate(Resource.Layout.fragment_current_position_map_overlay, container, false);
                    SetContent(layout);
                    mapViewParent.AddView(layout);
                }

                return mapView;
            }
            else
            {
                GoogleApiAvailability.Instance.GetErrorDialog(Activity, status, 0)
                       .Show();

                return null;
            }
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            _GoogleMapControl = googleMap;
            if (_GoogleMapControl == null)
                return;

            // From API 23, location needs both fine and coarse permission at runtime. Below that,
            // _MyLocationEnabled keeps its initial true.
            if ((int)(Android.OS.Build.VERSION.SdkInt) >= 23)
            {
                _MyLocationEnabled = ContextCompat.CheckSelfPermission(this.Activity, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted
                                        &&
                                     ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted;
            }

            if (_MyLocationEnabled)
            {
                btnCurrentLocation.Click += delegate
                {
                    MobileMeasurement.MapMyLocationClick();
                    _GoogleMapControl.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(_MyLocation, 15));
                };
            }
            else
            {
                btnCurrentLocation.Visibility = ViewStates.Invisible;
            }

            if (_MyLocationEnabled)
            {
                _GoogleMapControl.MyLocationEnabled = true;
            }
            // The built-in location button is disabled because the overlay's own button is used.
            _GoogleMapControl.UiSettings.MyLocationButtonEnabled = false;

            // A tapped marker becomes the selection. The position marker fills the panel from the
            // single status, and fleet markers fill it from _VehicleStates. Setting Handled stops
            // the map's default marker behavior, leaving only this camera move.
            _GoogleMapControl.MarkerClick += delegate (object sender, GoogleMap.MarkerClickEventArgs e)
            {
                MobileMeasurement.MapMarkerClick();
                _SelectedMarker = e.Marker;

                if (!_IsinfoWindowExpanded)
                {
                    ShowInfoWindow();
                }

                if (e.Marker.Equals(_MarkerCurrentPosition))
                {
                    UpdateInfoWindow();
                }
                else if (_VehicleStates.ContainsKey(e.Marker.Id))
                {
                    UpdateInfoWindow(_VehicleStates[e.Marker.Id], e.Marker.Title, e.Marker.Snippet);
                }

                _GoogleMapControl.AnimateCamera(CameraUpdateFactory.NewLatLng(e.Marker.Position));
                e.Handled = true;
            };

            // Tapping empty map closes an open panel.
            _GoogleMapControl.MapClick += delegate (object sender, GoogleMap.MapClickEventArgs e)
            {
                if (_IsinfoWindowExpanded)
                {
                    HideInfoWindow();
                }
            };

            if (_MyLocationEnabled)
            {
                _GoogleMapControl.MyLocationChange += _GoogleMapControl_MyLocationChange;
            }

            // The three overlays are created hidden at (0,0) before the selector is initialized,
            // so later selection handlers and UpdateRoute find them non-null.
            AddStartMarker(new(0, 0));
            AddEndMarker(new(0, 0), false);
            AddPolyline();
            _VehicleSelector.Initialize(_SingleVehicleId);
        }

        /// <summary>
        /// Stops polling and deactivates the fleet status cache. The early return covers the case
        /// where OnCreateView returned no view.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            if (View == null)
            {
                return;
            }

            UpdateTimer.Enabled = false;
            CacheMgr.DeactivateVehiclesStatus();
        }

        /// <summary>
        /// The map is requested only while no map is held, so a retained instance resumes with its
        /// existing map, markers and route.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Sensor;
            OnLandscape();
            if (View == null)
            {
                return;
            }

            if (_GoogleMapControl == null)
            {
                GetMapAsync(this);
            }
            CacheMgr.ActivateVehiclesStatus();
            UpdateTimer.Enabled = true;
        }
        #endregion //*** METHODS ***

        #region CLASSES

        /// <summary>
        /// Animates a progress bar linearly between two values. From 20 to 60 at time 0.25 gives 20
        /// + 40 × 0.25 = 30.
        /// </summary>
        public class ProgressBarAnimation : Animation
        {
            private float from;
            private ProgressBar progressBar;
            private float to;

            public ProgressBarAnimation(ProgressBar progressBar, float from, float to)
            {
                this.progressBar = progressBar;
                this.from = from;
                this.to = to;
            }

            protected override void ApplyTransformation(float interpolatedTime, Transformation t)
            {
                base.ApplyTransformation(interpolatedTime, t);
                float value = from + (to - from) * interpolatedTime;
                progressBar.Progress = (int)value;
            }
        }

        /// <summary>
        /// Text span that draws a light gray rounded rectangle behind white text.
        /// </summary>
        public class RoundedBackgroundSpan : ReplacementSpan
        {
            private float padding;

            public RoundedBackgroundSpan()
            {
            }

            /// <summary>
            /// Measured text width plus the padding on both sides.
            /// </summary>
            private float measureText(Paint paint, ICharSequence text, int start, int end)
            {
                var measured = paint.MeasureText(text, start, end);

                return measured + padding + padding;
            }

            public override void Draw(Canvas canvas, ICharSequence text, int start, int end, float x, int top, int y, int bottom, Paint paint)
            {

                // The rectangle runs from half the line height above top down to bottom plus the
                // padding.
                var middle = (bottom - top) / 2f;

                var width = measureText(paint, text, start, end);

                RectF r = new RectF(x, top - middle, x + width, bottom + padding);

                paint.Color = Color.LightGray;

                canvas.DrawRoundRect(r, 5, 5, paint);

                paint.Color = Color.White;

                canvas.DrawText(text, start, end, x + padding, y, paint);
            }

            /// <summary>
            /// Enlarges the text size of the paint it receives by 1.5 before measuring, so the
            /// reported width matches the larger text.
            /// </summary>
            public override int GetSize(Paint paint, ICharSequence text, int start, int end, Paint.FontMetricsInt fm)
            {
                paint.TextSize = paint.TextSize * 1.5f;
                return (int)System.Math.Round(measureText(paint, text, start, end));
            }
        }
        #endregion CLASSES
    }

}
