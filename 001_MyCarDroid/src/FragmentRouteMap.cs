/*
 * Shows one recorded trip of a vehicle on a Google map and lets the user step through the other
 * trips in the same list. SetupRoutes stores the trips with one empty point list each. When the
 * map is ready, OnMapReady creates the start, end and length markers and the polyline at
 * placeholder positions and calls Update. Update either redraws the cached points or calls
 * GetRoute to fetch GPS records asynchronously. GetRoutePointsComplete turns the reply into
 * points, caches them under the selected index and moves markers, polyline and camera through
 * UpdateRoute. Tapping the start or end marker opens an overlay with address and driver, from
 * which the user can open Street View, start navigation or save the spot as an area.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;
using MyCar.Droid.Adapters;
using System;
using System.Collections.Generic;
using TTools.Log;

namespace MyCar.Droid
{
    /// <summary>
    /// Implements IOnMapReadyCallback so that GetMapAsync(this) in OnResume delivers the map to
    /// OnMapReady.
    /// </summary>
    public class FragmentRouteMap : BaseMapFragment, Android.Gms.Maps.IOnMapReadyCallback
    {
        public override string Name { get; set; } = "Trasa na mapie";

        #region Views

        TextView _LblRegNum;
        TextView _LBLVehicle;

        ImageView Avatar;
        ImageView AvatarFrame;
        ImageView btn_next_route;
        ImageView btn_previous_route;
        /// <summary>
        /// True while the info overlay is shown; every path that shows or hides mInfoLayout updates
        /// it, so the slide animations run only on a real change of state.
        /// </summary>
        bool IsinfoWindowExpanded;
        TextView label_address;
        TextView label_driver;
        TextView label_name;
        View label_save;
        TextView label_status;
        View mapView;
        LinearLayout mInfoLayout;
        GoogleMap mMap;
        Polyline mPolyline;
        /// <summary>
        /// The start or end marker tapped last; the overlay's Street View, navigation and save
        /// actions use its position and do nothing while it is null.
        /// </summary>
        Marker SelectedMarker;
        Marker StartMarker;
        Marker StopMarker;
        Marker RouteLenMarker;

        #endregion

        public string RegNumber;
        /// <summary>
        /// Index into both Routes and RoutesPoints, which share indices as built in SetupRoutes.
        /// </summary>
        public int SelectedIndex;
        public string VehicleName;

        private void AddAlertMarker(LatLng position, string info)
        {
            MarkerOptions AlertMarker = new MarkerOptions();
            AlertMarker.SetPosition(position);
            AlertMarker.Anchor(0.5f, 0.5f);
            AlertMarker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.ic_arrived));
            StartMarker = mMap.AddMarker(AlertMarker);
        }

        private void AddEndMarker(LatLng position, bool isMoving)
        {
            MarkerOptions EndMarker = new MarkerOptions();
            EndMarker.SetPosition(position);
            // The bottom-centre anchor puts the tip of the icon on the trip's last point.
            EndMarker.Anchor(0.5f, 1.0f);
            EndMarker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.ic_point_a));
            StopMarker = mMap.AddMarker(EndMarker);
        }

        private void AddPolyline()
        {
            PolylineOptions rectOptions = new PolylineOptions();
            // Created empty; UpdateRoute later replaces its Points with the selected trip's list.
            mPolyline = mMap.AddPolyline(rectOptions);
            mPolyline.Color = Resources.GetColor(Resource.Color.track_color);
            mPolyline.Width = (float)DisplayDimens.Stroke;
            mPolyline.Points = PointsList;
        }

        private void AddRouteLenMarker(LatLng position, string info)
        {
            MarkerOptions routelenMarker = new MarkerOptions();
            routelenMarker.SetPosition(position);
            // Anchors past 1 on both axes place the text bitmap slightly left of and above the
            // point it marks.
            routelenMarker.Anchor(1.1f, 1.1f);
            routelenMarker.SetIcon(BitmapDescriptorFactory.FromBitmap(textAsBitmap(info, Resources.GetColor(Resource.Color.track_color))));
            RouteLenMarker = mMap.AddMarker(routelenMarker);
        }

        private void AddStartMarker(LatLng position)
        {
            MarkerOptions StartMarker1 = new MarkerOptions();
            StartMarker1.SetPosition(position);
            // The top-centre anchor hangs the icon below the first point, while the end marker
            // sits above its point.
            StartMarker1.Anchor(0.5f, 0);
            StartMarker1.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.ic_point_b));
            StartMarker = mMap.AddMarker(StartMarker1);
        }

        private void BtnNextRouteClick(object sender, EventArgs e)
        {
            // Guards the upper end: with 4 trips and SelectedIndex 3, the test 3 + 1 < 4 fails and
            // nothing happens.
            if (SelectedIndex + 1 < RoutesPoints.Count)
            {
                SelectedIndex++;
                Update();
            }
        }

        private void BtnPrevRouteClick(object sender, EventArgs e)
        {
            if (SelectedIndex - 1 >= 0)
            {
                SelectedIndex--;
                Update();
            }
        }

        /// <summary>
        /// Returns on the first area that contains the point, showing its name in place of the
        /// address and hiding the save action; with no match, the address set by UpdateInfoWindow
        /// stays and the save action is offered.
        /// </summary>
        private void CheckArea(double lat, double lon)
        {
            var areas = CacheMgr.GetAreas();

            foreach (var area in areas.Areas)
            {
                if (AreaTester.InArea(area, lat, lon))
                {
                    label_address.Visibility = ViewStates.Visible;
                    label_save.Visibility = ViewStates.Gone;
                    label_address.Text = area.Name;
                    return;
                }
            }

            label_save.Visibility = ViewStates.Visible;
            label_address.Visibility = ViewStates.Visible;
        }

        private void GetRoute()
        {
            // Asks for the GPS record parameter of the selected trip's vehicle between the trip's
            // start and stop times.
            ParamsValuesRequest request = new ParamsValuesRequest();
            request.From = Routes[SelectedIndex].StartTime;
            request.To = Routes[SelectedIndex].StopTime;
            request.IdVehicle = Routes[SelectedIndex].IdVehicle;

            CObjParams pars = CacheMgr.GetParams(Routes[SelectedIndex].IdVehicle);
            Parameter p = pars.GetParameter(Alfa.DataTypes.ParamTypes.GPSRECORD);

            // If this vehicle has no GPS record parameter, nothing is requested and no busy
            // indicator is shown, so the trip stays blank.
            if (p != null)
            {
                request.IdParams.Add(p.IdParam);

                (Activity as MainActivity).ShowIndicator();

                int index = SelectedIndex;

                // A reply that arrives after the user has moved to another trip is not stored or
                // drawn, so it cannot fill the newly selected trip with another trip's points.
                CacheMgr.GetParamsValuesAsync(request, r => Activity.RunSafeOnUiThread(() =>
                {
                    if (index == SelectedIndex)
                        GetRoutePointsComplete(r);
                    else
                        (Activity as MainActivity).HideIndicator();
                }));
            }
        }

        private void GetRoutePointsComplete(AppsLibrary.Request request)
        {
            CacheRequest cRequest = ((CacheRequest)request);

            Activity.RunSafeOnUiThread(() =>
            {
                // On a timeout the code logs and offers a retry, which calls GetRoute for whatever
                // trip is selected at that moment.
                if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => GetRoute());
                }
                else if (cRequest.RequestProgress == AppsLibrary.ReqProgress.Start)
                {
                    // A progress notification carries no data yet; the return leaves the lambda
                    // before HideIndicator, so the indicator stays until the final reply.
                    return;
                }
                else if ((int)request.ResultCode == 0)
                {
                    CObjParamsValues reply = (CObjParamsValues)cRequest.RequestReply;
                    List<ValuesOfParam> values = reply.Values;

                    // Clearing first makes a repeated reply for the same trip replace its points
                    // instead of adding to them.
                    RoutesPoints[SelectedIndex].Clear();

                    // Only the first value list is read, and it is cast to location values,
                    // matching the single GPS parameter requested in GetRoute.
                    LocationValuesOfParam loc = (LocationValuesOfParam)values[0];
                    // Raw integer coordinates are multiplied by this precision to get the degrees
                    // passed to LatLng.
                    double factor = Parameter.GetPrecision(Alfa.DataTypes.ParamTypes.GPSRECORD);

                    for (int i = 0; i < loc.Latitude.Count; i++)
                    {
                        // Records where either coordinate equals this value are dropped. If every
                        // record is dropped the list stays empty, UpdateRoute leaves the map as it
                        // was, and the next Update fetches the trip again.
                        if (loc.Latitude[i] != 361000000 && loc.Longitude[i] != 361000000)
                        {
                            RoutesPoints[SelectedIndex].Add(new LatLng(loc.Latitude[i] * factor,
                                loc.Longitude[i] * factor));
                        }
                    }

                    // The cached points are drawn and the header is refreshed; the length label is
                    // the trip's Length followed by " km".
                    UpdateRoute(RoutesPoints[SelectedIndex], Routes[SelectedIndex].Length + " km");
                    UpdateContent();
                }
                else
                {
                    // Any other non-zero result code is shown to the user together with a retry.
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), () => GetRoute());
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        private void OnLandscape()
        {
        }

        private void SetContent(View fragmentLayout)
        {
            label_name = fragmentLayout.FindViewById(Resource.Id.LabelName) as TextView;
            btn_next_route = fragmentLayout.FindViewById(Resource.Id.btn_next_route) as ImageView;
            btn_previous_route = fragmentLayout.FindViewById(Resource.Id.btn_previous_route) as ImageView;
            // btn_next_route is bound to the handler that lowers SelectedIndex and
            // btn_previous_route to the one that raises it, matching UpdateContent, which hides
            // btn_next_route at index 0 and btn_previous_route at the last index.
            btn_next_route.Click += BtnPrevRouteClick;
            btn_previous_route.Click += BtnNextRouteClick;

            RadioGroup maptype = fragmentLayout.FindViewById<RadioGroup>(Resource.Id.radiogroup_maptype);
            maptype.CheckedChange += (sender, e) =>
            {
                switch (e.CheckedId)
                {
                    case Resource.Id.radio_map:
                        mMap.MapType = GoogleMap.MapTypeNormal;
                        break;
                    case Resource.Id.radio_satellite:
                        mMap.MapType = GoogleMap.MapTypeSatellite;
                        break;
                    default:
                        break;
                }
            };

            label_driver = fragmentLayout.FindViewById(Resource.Id.label_driver) as TextView;
            label_address = fragmentLayout.FindViewById(Resource.Id.label_address) as TextView;
            label_status = fragmentLayout.FindViewById(Resource.Id.label_status) as TextView;
            label_save = fragmentLayout.FindViewById(Resource.Id.label_save_area);

            // Opens the area editor seeded from the selected marker: the overlay is collapsed
            // first, then a new area gets two points, the marker itself and a point 0.001 degrees
            // further in longitude; AreaPointObj takes longitude before latitude.
            label_save.Click += (sender, e) =>
            {
                if (SelectedMarker != null)
                {
                    if (IsinfoWindowExpanded)
                    {
                        mInfoLayout.StartAnimation(Android.Views.Animations.AnimationUtils.LoadAnimation(Activity, Resource.Animation.slide_out_bottom));
                        mInfoLayout.Visibility = ViewStates.Gone;
                        IsinfoWindowExpanded = false;
                    }

                    FragmentAreaEdit f = new FragmentAreaEdit();
                    f.Area = new Area();
                    f.Area.IdAreaType = 3;
                    f.Area.Points.Add(new AreaPointObj(1, SelectedMarker.Position.Longitude, SelectedMarker.Position.Latitude));
                    f.Area.Points.Add(new AreaPointObj(2, SelectedMarker.Position.Longitude + 0.001, SelectedMarker.Position.Latitude));
                    f.FromStops = true;

                    // Portrait orientation is forced before the editor replaces this fragment.
                    Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
                    (Activity as MainActivity).ReplaceFragment(f, true, false);
                }
            };

            Avatar = fragmentLayout.FindViewById(Resource.Id.RouteAvatar) as ImageView;
            AvatarFrame = fragmentLayout.FindViewById(Resource.Id.RouteLayoutPhotoFrame) as ImageView;

            View layoutmap = fragmentLayout.FindViewById(Resource.Id.layout_streetview);

            layoutmap.Click += (sender, e) =>
            {
                if (SelectedMarker != null)
                {
                    (Activity as MainActivity).ReplaceFragment(new FragmentStreetView(SelectedMarker.Position), true, false);
                }
            };

            View layoutguide = fragmentLayout.FindViewById(Resource.Id.layout_guide);

            layoutguide.Click += (sender, e) =>
            {
                if (SelectedMarker != null)
                {
                    // ToString uses the current culture, which may write a comma as the decimal
                    // separator; the replacement gives the dot form, e.g. 52,23 becomes 52.23.
                    var gmmIntentUri = Android.Net.Uri.Parse("google.navigation:q=" +
                    SelectedMarker.Position.Latitude.ToString().Replace(',', '.') + "," +
                    SelectedMarker.Position.Longitude.ToString().Replace(',', '.'));

                    var mapIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, gmmIntentUri);
                    // SetPackage sends the intent to the Google Maps app only.
                    mapIntent.SetPackage("com.google.android.apps.maps");
                    StartActivity(mapIntent);
                }
            };

            mInfoLayout = fragmentLayout.FindViewById(Resource.Id.InfoWindow) as LinearLayout;
            mInfoLayout.Click += (sender, e) =>
            {
                mInfoLayout.StartAnimation(Android.Views.Animations.AnimationUtils.LoadAnimation(Activity, Resource.Animation.slide_out_bottom));
                mInfoLayout.Visibility = ViewStates.Gone;
                IsinfoWindowExpanded = false;
            };

            _LBLVehicle = fragmentLayout.FindViewById(Resource.Id.LBLVehicle) as TextView;
            _LBLVehicle.Text = VehicleName;

            _LblRegNum = fragmentLayout.FindViewById(Resource.Id.LblRegNum) as TextView;
            _LblRegNum.Text = RegNumber;

            // Reads Routes at SelectedIndex, so SetupRoutes must run before the view is created.
            UpdateContent();
        }

        private void Update()
        {
            // RoutesPoints works as a cache: an empty list starts a fetch, and a filled one is
            // redrawn without a request.
            if (RoutesPoints[SelectedIndex].Count == 0)
            {
                GetRoute();
            }
            else
            {
                UpdateRoute(RoutesPoints[SelectedIndex], Routes[SelectedIndex].Length + " km");
                UpdateContent();
            }

            // The overlay described the previous trip's markers, so it is collapsed on every
            // change of trip.
            if (IsinfoWindowExpanded)
            {
                mInfoLayout.StartAnimation(Android.Views.Animations.AnimationUtils.LoadAnimation(Activity, Resource.Animation.slide_out_bottom));
                mInfoLayout.Visibility = ViewStates.Gone;
                IsinfoWindowExpanded = false;
            }
        }

        private void UpdateContent()
        {
            // StartTime is converted by Tools.FromMyCarTime and shown in local time.
            DateTime dt = Tools.FromMyCarTime(Routes[SelectedIndex].StartTime);
            label_name.Text = dt.ToLocalTime().ToString(GetString(Resource.String.DateFormatWithoutSecnds));

            if (SelectedIndex != 0)
                btn_next_route.Visibility = ViewStates.Visible;
            else
                btn_next_route.Visibility = ViewStates.Invisible;

            if (SelectedIndex != RoutesPoints.Count - 1)
                btn_previous_route.Visibility = ViewStates.Visible;
            else
                btn_previous_route.Visibility = ViewStates.Invisible;
        }

        private void UpdateInfoWindow(string address, int idArea, int idPerson, long rfid, double lat, double lon)
        {
            label_address.Text = address;

            Person p = CacheMgr.GetPerson(idPerson, rfid);

            // With idPerson -1, a positive RFID is shown as "ID:" plus the number, otherwise the
            // no-driver text; with a known id, the cached person's full name is shown, or the
            // no-driver text if the cache returns no person.
            label_driver.Text = (idPerson == -1) ? (rfid > 0) ? "ID:" + rfid.ToString() : GetString(Resource.String.NoDriver) :
              (p != null) ? p.GetFullName() : GetString(Resource.String.NoDriver);

            // The avatar follows the same cases: the person's photo, a no-photo image for an
            // unknown RFID, or a placeholder image when neither is known.
            if (p == null)
            {
                if (rfid > 0)
                {
                    Avatar.SetImageBitmap(Android.Graphics.BitmapFactory.DecodeResource(Activity.Resources, Resource.Drawable.no_photo));
                }
                else
                {
                    Avatar.SetImageBitmap(Android.Graphics.BitmapFactory.DecodeResource(Activity.Resources, Resource.Drawable.mr_x));
                }
            }
            else
            {
                Avatar.SetImageBitmap(p.GetPhoto(Activity));
            }

            // Runs last because it may overwrite the address text with an area name.
            CheckArea(lat, lon);
        }

        #region IFragment

        /// <summary>
        /// The parameterless constructor lets Android recreate the fragment; such an instance has
        /// no trips until SetupRoutes is called.
        /// </summary>
        public FragmentRouteMap()
        {
        }

        public FragmentRouteMap(List<RouteSegment> routes, int index, string vehicleName, string regNumber)
        {
            SetupRoutes(routes, index, vehicleName, regNumber);
        }


        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Keeps this instance, with its trips, cached points and SelectedIndex, across
            // configuration changes such as rotation.
            RetainInstance = true;
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater,
            Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            mapView = base.OnCreateView(inflater, container, savedInstanceState);

            // The overlay is added to the parent layout of the base map view's child with id 1, so
            // it is drawn above the map.
            RelativeLayout p = (RelativeLayout)mapView.FindViewById(1).Parent;

            // The check keeps the overlay from being inflated and added a second time when that
            // layout already holds it.
            if (p.FindViewById(Resource.Id.InfoWindow) == null)
            {
                View Ctrl = inflater.Inflate(Resource.Layout.FragmentRouteMap, container, false);
                SetContent(Ctrl);
                p.AddView(Ctrl);
            }

            return mapView;
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            // GetMapAsync runs on every OnResume; this guard stops the marker handler, markers and
            // polyline from being created again.
            if (this.mMap == null)
            {
                mMap = googleMap;

                mMap.MarkerClick += (object sender, GoogleMap.MarkerClickEventArgs e) =>
                {
                    RouteSegment route = Routes[SelectedIndex];

                    // Only the start and end markers open the overlay; the length marker and any
                    // other marker are ignored.
                    if (e.Marker.Equals(StartMarker))
                    {
                        UpdateInfoWindow(route.AddressStart, route.IdArea, route.IdDriver, route.RFID, route.LatitudeStart, route.LongitudeStart);
                        SelectedMarker = StartMarker;
                    }
                    else if (e.Marker.Equals(StopMarker))
                    {
                        UpdateInfoWindow(route.AddressStop, route.IdArea, route.IdDriver, route.RFID, route.LatitudeStop, route.LongitudeStop);
                        SelectedMarker = StopMarker;
                    }
                    else
                    {
                        return;
                    }

                    // The overlay slides in only when it is closed; a tap on the other marker
                    // while it is open only refreshes its content and moves the camera.
                    if (!IsinfoWindowExpanded)
                    {
                        mInfoLayout.Visibility = ViewStates.Visible;
                        mInfoLayout.StartAnimation(Android.Views.Animations.AnimationUtils.LoadAnimation(Activity, Resource.Animation.slide_in_bottom));
                        IsinfoWindowExpanded = !IsinfoWindowExpanded;
                    }

                    mMap.AnimateCamera(CameraUpdateFactory.NewLatLng(e.Marker.Position));
                };

                // Markers and polyline are created at 0,0 before Update because UpdateRoute only
                // moves existing objects and dereferences them.
                AddStartMarker(new LatLng(0, 0));
                AddRouteLenMarker(new LatLng(0, 0), "0");
                AddEndMarker(new LatLng(0, 0), false);
                AddPolyline();
                Update();
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            GetMapAsync(this);
            OnLandscape();
        }

        public void SetupRoutes(List<RouteSegment> routes, int selectedRoute, string vehicleName, string regNumber)
        {
            Routes = routes;
            // One empty point list per trip keeps RoutesPoints aligned by index with Routes;
            // selectedRoute is not checked against the list.
            RoutesPoints.Clear();
            foreach (RouteSegment route in routes)
            {
                RoutesPoints.Add(new List<LatLng>());
            }
            SelectedIndex = selectedRoute;
            VehicleName = vehicleName;
            RegNumber = regNumber;
        }

        #endregion

        /// <summary>
        /// Empty list handed to the polyline when it is created; UpdateRoute's parameter of the
        /// same name hides this field inside that method.
        /// </summary>
        private List<LatLng> PointsList = new List<LatLng>();
        private List<RouteSegment> Routes = new List<RouteSegment>();
        private List<List<LatLng>> RoutesPoints = new List<List<LatLng>>();

        public Android.Graphics.Bitmap textAsBitmap(string text, Android.Graphics.Color textColor)
        {
            Android.Graphics.Paint paint = new Android.Graphics.Paint();
            paint.TextSize = (float)DisplayDimens.TextSize;
            paint.AntiAlias = true;
            paint.Color = textColor;
            paint.TextAlign = Android.Graphics.Paint.Align.Left;
            // Sizes are rounded to whole pixels; Ascent is negative, so its negation is the height
            // above the baseline. With ascent -30.2 and descent 7.9 the baseline is 30 and the
            // height is 38.
            int width = (int)(paint.MeasureText(text) + 0.5f);
            float baseline = (int)(-paint.Ascent() + 0.5f);
            int height = (int)(baseline + paint.Descent() + 0.5f);
            Android.Graphics.Bitmap image = Android.Graphics.Bitmap.CreateBitmap(width, height, Android.Graphics.Bitmap.Config.Argb8888);
            Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(image);
            canvas.DrawText(text, 0, baseline, paint);

            return image;
        }

        public void UpdateRoute(List<LatLng> PointsList, string routeLen)
        {
            // An empty trip leaves markers, polyline and camera where they were.
            if (PointsList.Count == 0)
                return;

            StartMarker.Position = PointsList[0];
            StopMarker.Position = PointsList[PointsList.Count - 1];

            // The length label sits on the middle point by index, e.g. index 3 of 7 points or
            // index 0 of 1.
            RouteLenMarker.Position = PointsList[PointsList.Count / 2];
            RouteLenMarker.SetIcon(Android.Gms.Maps.Model.BitmapDescriptorFactory.FromBitmap(textAsBitmap(routeLen, Resources.GetColor(Resource.Color.track_color))));

            mPolyline.Points = PointsList;

            LatLngBounds l = MapExtensions.GetRegion(PointsList);

            // Fits the trip into a box 80% of the screen width wide and 50% of it high, with no
            // padding; on a 1080 px wide screen that is 864 by 540.
            mMap.MoveCamera(CameraUpdateFactory.NewLatLngBounds(l, (int)(DisplayDimens.ScreenWidth * 0.8), (int)(DisplayDimens.ScreenWidth * 0.5), 0));
        }
    }
}
