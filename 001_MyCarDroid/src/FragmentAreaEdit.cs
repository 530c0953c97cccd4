/*
 * Lets the user view and edit an Area on a Google map. When the area's IdAreaType is 3 it is
 * edited as a circle: Points[0] is the centre and Points[1] a point on the edge. Dragging the map
 * markers moves or resizes that circle, and the save button writes both marker positions back into
 * the Area. The area is then modified or added through CacheMgr, or, when FromStops is set,
 * reverse-geocoded first and handed on to FragmentAreaInfoEdit. Any other area type is drawn as a
 * read-only polygon. OnResume asks for the map, OnMapReady builds the overlays and attaches the
 * drag handlers, and OnMapLoaded fits the camera.
 */
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AppsLibrary;
using AppsLibrary.Cache;
using static AppsLibrary.Request;
using Autolog.Requests;
using DataObjects;
using MyCar.Shared;
using MyCar.Shared.Extensions;
using MyCar.Shared.Interfaces;
using System;
using System.Collections.Generic;
using static AppsLibrary.Cache.CacheRequest;

using Location = Android.Locations.Location;

namespace MyCar.Droid
{
    /// <summary>
    /// Besides the map callbacks, the fragment relies on the MarkerDrag, MarkerDragStart and
    /// MarkerDragEnd events, which OnMapReady subscribes to for circle areas.
    /// </summary>
    public class FragmentAreaEdit : BaseMapFragment, IOnMapReadyCallback, Android.Gms.Maps.GoogleMap.IOnMapLoadedCallback
    {
        View BtnSave;
        bool OutOfRange;
        /// <summary>
        /// Set in OnMapReady before any overlay is drawn, because drawMarkerWithCircle uses it for
        /// both the circle and the polyline.
        /// </summary>
        int strokeColor;
        Android.Gms.Maps.Model.Circle mCircle;
        Android.Gms.Maps.GoogleMap mMap;
        Android.Gms.Maps.Model.Marker mMarkerCenter;
        /// <summary>
        /// Visible resize handle. It is created non-draggable and is repositioned by code so that
        /// it stays on the centre's latitude.
        /// </summary>
        Android.Gms.Maps.Model.Marker mMarkerResize;
        /// <summary>
        /// Invisible, draggable twin of mMarkerResize. It takes the user's drag and is snapped back
        /// onto mMarkerResize when each drag ends.
        /// </summary>
        Android.Gms.Maps.Model.Marker mMarkerResizeInv;
        Android.Gms.Maps.Model.Polyline mPolyline;
        /// <summary>
        /// Longitude offset of the centre from the resize handle, recorded when a centre drag
        /// starts. The handle then follows the centre at that fixed offset.
        /// </summary>
        double degreeRadius;
        public FragmentAreaEdit()
        {
        }

        public FragmentAreaEdit(Area area) : this()
        {
            Area = area;
        }

        /// <summary>
        /// For circle editing, Points must hold at least two entries by the time OnMapReady has
        /// run, because indices 0 and 1 are read directly.
        /// </summary>
        public Area Area;

        public bool FromStops; 

        public override string Name { get; set; } = "Edycja obszaru";

        /// <summary>
        /// The markers, not the circle, are the source of truth: the centre goes to Points[0] and
        /// the visible resize handle to Points[1]. The ModAreaComplete retry calls this method
        /// again, so a retry re-reads the current marker positions.
        /// </summary>
        private void BtnSaveClick(object sender, EventArgs e)
        {
            Area.Points[0].Latitude = mMarkerCenter.Position.Latitude;
            Area.Points[0].Longitude = mMarkerCenter.Position.Longitude;
            Area.Points[1].Latitude = mMarkerResize.Position.Latitude;
            Area.Points[1].Longitude = mMarkerResize.Position.Longitude;

            // An IdArea above zero is treated as an existing area to modify. Otherwise the area is
            // new and is either geocoded (FromStops) or added directly.
            if (Area.IdArea > 0)
            {
                (Activity as MainActivity).ShowIndicator();
                CacheMgr.ModAreasAsync(Area, new DResultFn(ModAreaComplete));
                return;
            }

            if (FromStops)
            {
                GetDegeocode();
                return;
            }

            CacheMgr.AddAreasAsync(Area, new DResultFn(ModAreaComplete));
        }

        /// <summary>
        /// Builds every circle-edit overlay: the centre marker, both resize markers at Points[1],
        /// the circle and the centre-to-edge polyline. It must run after mMap and strokeColor are
        /// set.
        /// </summary>
        void drawMarkerWithCircle(LatLng position, double radius)
        {
            // Marker
            var markerColor = (int)Resources.GetColor(Resource.Color.colorOrange20p);

            var markerOpt = new MarkerOptions();
            markerOpt.SetPosition(position);
            markerOpt.Draggable(true);
            markerOpt.Anchor(0.5f, 0.5f);
            markerOpt.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pilotbubble));
            mMarkerCenter = mMap.AddMarker(markerOpt);

            markerOpt = new MarkerOptions();
            markerOpt.SetPosition(new LatLng(Area.Points[1].Latitude, Area.Points[1].Longitude));
            markerOpt.Draggable(true);
            markerOpt.Anchor(0.5f, 0.5f);
            markerOpt.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pilotbubbleinvisible));
            mMarkerResizeInv = mMap.AddMarker(markerOpt);

            // The same options object is reused, so the visible handle starts at the same
            // Points[1] position as the invisible one.
            markerOpt.Draggable(false);
            markerOpt.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pilotbubble));
            mMarkerResize = mMap.AddMarker(markerOpt);

            // Reads the markers just added. The parameter values are not used by
            // GetDistanceBetween, so both markers must already exist here.
            var circleRadius = GetDistanceBetween(mMarkerCenter.Position, mMarkerResize.Position);

            // Circle
            CircleOptions circleOpt = new CircleOptions();
            circleOpt.InvokeCenter(position);
            circleOpt.InvokeRadius(circleRadius);
            circleOpt.InvokeFillColor(markerColor);
            circleOpt.InvokeStrokeColor(strokeColor);
            // Integer division, for example a 1080 px wide screen gives a 9 px stroke.
            circleOpt.InvokeStrokeWidth(DisplayDimens.ScreenWidth / 120);
            mCircle = mMap.AddCircle(circleOpt);

            // Correct circle after add
            mCircle.Radius = radius;
            mCircle.Center = position;

            // Polyline
            PolylineOptions polylineOpt = new PolylineOptions();
            polylineOpt.Add(mMarkerCenter.Position, mMarkerResize.Position);
            polylineOpt.InvokeColor(strokeColor);
            polylineOpt.InvokeWidth(DisplayDimens.ScreenWidth / 120);
            mPolyline = mMap.AddPolyline(polylineOpt);
        }

        /// <summary>
        /// Reverse-geocodes the current centre marker position. The reply arrives in
        /// GetDegeocodeComplete.
        /// </summary>
        void GetDegeocode()
        {
            Autolog.Requests.DegeocodeRequest request = new Autolog.Requests.DegeocodeRequest();
            request.Latitude = mMarkerCenter.Position.Latitude;
            request.Longitude = mMarkerCenter.Position.Longitude;
            CacheMgr.GetDegeocodeAsync(request, new DResultFn(GetDegeocodeComplete));
            (Activity as MainActivity).ShowIndicator();
        }

        void GetDegeocodeComplete(AppsLibrary.Request request)
        {
            // Request callbacks may arrive off the UI thread, so the indicator, dialogs and
            // fragment change are all marshalled onto it.
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();
                CacheRequest c_request = (CacheRequest)request;

                if (c_request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    // A timeout offers a retry that sends the geocode request again with the
                    // centre's current position.
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString().Translate(Activity),
                        () => {
                            GetDegeocode();
                        }, null);

                    return;
                }

                if (c_request.ResultCode == Autolog.Requests.ResultCodes.Success)
                {
                    DegeocodeReply degeocode = (DegeocodeReply)c_request.RequestReply;
                    // Stored pipe-joined in the fixed order Street|Zip|City. An empty part still
                    // leaves its separator in place.
                    Area.Info = $"{degeocode.Street}|{degeocode.Zip}|{degeocode.City}";
                    var fragment = new FragmentAreaInfoEdit();
                    fragment.Area = Area;
                    fragment.FromStops = true;
                    ((MainActivity)Activity).ReplaceFragment(fragment, true, false);
                    return;
                }

                // Any non-success result code is translated and shown with the same retry.
                MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString().Translate(Activity),
                    () => {
                        GetDegeocode();
                    }, null);
            });
        }

        /// <summary>
        /// Returns the straight-line distance in metres written by Location.DistanceBetween. It
        /// always measures between mMarkerCenter and mMarkerResize and does not read its
        /// parameters, so callers move the markers before calling it.
        /// </summary>
        private double GetDistanceBetween(LatLng startPosition, LatLng stopPosition)
        {
            var results = new float[1];
            Location.DistanceBetween(mMarkerCenter.Position.Latitude, mMarkerCenter.Position.Longitude,
                mMarkerResize.Position.Latitude, mMarkerResize.Position.Longitude, results);
            return results[0];
        }

        /// <summary>
        /// Same measurement as GetDistanceBetween, but between the two positions that are passed
        /// in.
        /// </summary>
        private double GetDistanceBetween2(LatLng startPosition, LatLng stopPosition)
        {
            var results = new float[1];
            Location.DistanceBetween(startPosition.Latitude, startPosition.Longitude,
                stopPosition.Latitude, stopPosition.Longitude, results);
            return results[0];
        }

        /// <summary>
        /// Completion handler shared by both the modify and the add request. Every failure path
        /// offers a retry that re-runs the whole save.
        /// </summary>
        void ModAreaComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();

                CacheRequest c_request = (CacheRequest)request;

                if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(),
                        () => {
                            this.BtnSaveClick(null, null);
                        }, null);

                    return;
                }

                if (request.ResultCode == Autolog.Requests.ResultCodes.Success)
                {
                    // After a successful add, two back-stack entries are popped, leaving both this
                    // editor and the screen beneath it. After a modify, the user stays here and
                    // only sees a confirmation.
                    if (c_request.RequestType == CacheRequestType.AddAreas)
                    {
                        Activity.FragmentManager.PopBackStack();
                        Activity.FragmentManager.PopBackStack();
                        return;
                    }

                    MessageCenter.ShowMessage(Activity, "Obszar zapisany");
                    return;
                }

                MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(),
                    () => {
                        this.BtnSaveClick(null, null);
                    }, null);
            });
        }

        /// <summary>
        /// Hooks up the save button from the inflated overlay layout. The polygon path in
        /// OnMapReady later hides this button.
        /// </summary>
        private void SetContent(View fragmentLayout)
        {
            BtnSave = fragmentLayout.FindViewById(Resource.Id.BtnSave);
            BtnSave.Click += BtnSaveClick;
        }

        /// <summary>
        /// Fits the camera to the two markers, widened so the centre sits in the horizontal middle.
        /// For example, with the centre at longitude 21.00 and the handle at 21.01 the span is
        /// 0.01, so the west edge moves to 20.99 and the view runs from 20.99 to 21.01.
        /// </summary>
        void UpdateBounds()
        {
            // Sentinels outside the valid range, replaced by the first marker compared.
            var swlat = 180.0;
            var swlong = 180.0;

            var nelat = -180.0;
            var nelong = -180.0;

            var latitude = mMarkerResize.Position.Latitude;
            var longitude = mMarkerResize.Position.Longitude;

            if (latitude < swlat)
                swlat = latitude;

            if (latitude > nelat)
                nelat = latitude;

            if (longitude < swlong)
                swlong = longitude;

            if (longitude > nelong)
                nelong = longitude;

            latitude = mMarkerCenter.Position.Latitude;
            longitude = mMarkerCenter.Position.Longitude;

            if (latitude < swlat)
                swlat = latitude;

            if (latitude > nelat)
                nelat = latitude;

            if (longitude < swlong)
                swlong = longitude;

            if (longitude > nelong)
                nelong = longitude;

            // calculate the distance between east and west
            var eastWestDistance = nelong - swlong;

            // widen to get a better bound
            if (mMarkerCenter.Position.Longitude < mMarkerResize.Position.Longitude)
            {
                swlong -= eastWestDistance;
            }
            else
            {
                nelong += eastWestDistance;
            }

            var bounds = new LatLngBounds(new LatLng(swlat, swlong), new LatLng(nelat, nelong));

            // Padding is a quarter of the screen width on every side.
            mMap.MoveCamera(CameraUpdateFactory.NewLatLngBounds(bounds, DisplayDimens.ScreenWidth / 4));
        }

        /// <summary>
        /// Resizes the circle and redraws the radius line. The circle's centre is left unchanged.
        /// </summary>
        void updateCircleRadius(double radius)
        {
            mCircle.Radius = radius;
            UpdatePolygon();
        }

        /// <summary>
        /// Only the fill changes. Drags pass 0 so the fill is transparent while moving, and the
        /// orange fill is restored when the drag ends.
        /// </summary>
        void UpdateColors(int color)
        {
            mCircle.FillColor = color;
        }

        /// <summary>
        /// Puts the handle due north of the centre at the circle's radius, converting metres to
        /// degrees of latitude. For example, 500 m gives about 0.0045 degrees.
        /// </summary>
        void updateMarkerWithCircle(LatLng position)
        {
            mCircle.Center = position;
            mMarkerCenter.Position = position;
            // Update resize position with converted meters
            // In the 111196.672 m latitude = 1 degreee
            var latitude = mCircle.Center.Latitude + mCircle.Radius / 111196.672;
            mMarkerResize.Position = new LatLng(latitude, position.Longitude);
            UpdatePolygon();
        }

        /// <summary>
        /// Keeps the handle at a fixed longitude offset, on the centre's latitude. For example,
        /// with the centre moved to 21.05 and degreeRadius 0.01, the handle lands at 21.04.
        /// </summary>
        void updateMarkerWithCircle(LatLng position, double degreeRadius)
        {
            mCircle.Center = position;
            mMarkerCenter.Position = position;
            mMarkerResize.Position = new LatLng(position.Latitude, position.Longitude - degreeRadius);
        }

        /// <summary>
        /// Despite its name, this redraws the polyline from the centre to the visible handle.
        /// </summary>
        void UpdatePolygon()
        {
            var circlePoints = new List<LatLng>();
            circlePoints.Add(mMarkerCenter.Position);
            circlePoints.Add(mMarkerResize.Position);
            mPolyline.Points = circlePoints;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base map view comes back, and the editing controls are laid over it.
            var fragment = base.OnCreateView(inflater, container, savedInstanceState);

            // The parent of the child with id 1 must be a RelativeLayout, or this cast throws.
            var relativeLayout = (Android.Widget.RelativeLayout)fragment.FindViewById(1).Parent;

            View fragmentView = inflater.Inflate(Resource.Layout.FragmentArealEditlayout, container, false);
            SetContent(fragmentView);

            relativeLayout.AddView(fragmentView);
            var layautParams = (Android.Widget.RelativeLayout.LayoutParams)fragmentView.LayoutParameters;
            // The four align-parent rules stretch the overlay over the whole map area.
            layautParams.AddRule(Android.Widget.LayoutRules.AlignParentRight);
            layautParams.AddRule(Android.Widget.LayoutRules.AlignParentTop);
            layautParams.AddRule(Android.Widget.LayoutRules.AlignParentLeft);
            layautParams.AddRule(Android.Widget.LayoutRules.AlignParentBottom);

            return fragment;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void OnMapLoaded()
        {
            UpdateBounds();
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            strokeColor = (int)Resources.GetColor(Resource.Color.colorOrange);

            mMap = googleMap;
            // Only type 3 is edited as a circle. Every other type falls through to the read-only
            // polygon branch.
            if (Area.IdAreaType == 3)     // Area of type circle
            {
                // Sample data
                if (Area.Points.Count == 0)
                {
                    Area.Points.Add(new AreaPointObj(1, 0, 0));
                    Area.Points.Add(new AreaPointObj(2, 0.001, 0.001));
                }

                var mapPoint = new LatLng(Area.Points[0].Latitude, Area.Points[0].Longitude);

                // The overlays are built on the first call. If they already exist, only their
                // positions are refreshed from Points.
                if (mCircle == null || mMarkerCenter == null)
                {
                    var results = new float[1];
                    // Distance in metres from Points[0] to Points[1], passed as the initial circle
                    // radius.
                    global::Android.Locations.Location.DistanceBetween(Area.Points[0].Latitude, Area.Points[0].Longitude,
                        Area.Points[1].Latitude, Area.Points[1].Longitude, results);
                    try
                    {
                        // Any exception while drawing is discarded, and the method goes on to set
                        // the callbacks and camera.
                        drawMarkerWithCircle(mapPoint, results[0]);
                    }
                    catch (Exception)
                    {
                    }


                }
                else
                {
                    updateMarkerWithCircle(mapPoint);
                }


                // The camera set just below is provisional: once the map has loaded, OnMapLoaded
                // refits it with UpdateBounds.
                mMap.SetOnMapLoadedCallback(this);

                // At zoom 15 the camera is shifted slightly north, so the area's centre appears a
                // little below the middle of the screen.
                var CenterMapOnPilot = CameraUpdateFactory.NewLatLngZoom(new LatLng(mapPoint.Latitude + 0.0007, mapPoint.Longitude), 15);
                mMap.MoveCamera(CenterMapOnPilot);


                mMap.MarkerDrag += (sender, e) => {
                    // Dragging the centre carries the circle and the handle along at the offset
                    // recorded in DragStart. The radius itself does not change.
                    if (e.Marker.Equals(mMarkerCenter))
                    {
                        updateMarkerWithCircle(e.Marker.Position, degreeRadius);
                        UpdatePolygon();

                        return;
                    }

                    // The handle only follows the invisible marker's longitude and stays on the
                    // centre's latitude, so the radius is always measured east or west.
                    if (e.Marker.Equals(mMarkerResizeInv))
                    {
                        mMarkerResize.Position = new LatLng(mMarkerCenter.Position.Latitude, e.Marker.Position.Longitude);
                        updateCircleRadius(GetDistanceBetween(mMarkerCenter.Position, mMarkerResize.Position));
                    }


                };

                mMap.MarkerDragStart += (sender, e) => {
                    UpdateColors(0);

                    // While the centre moves, the handle and the radius line are hidden and
                    // degreeRadius is captured. This must happen before any Drag event reads the
                    // offset.
                    if (e.Marker.Equals(mMarkerCenter))
                    {
                        mMarkerResize.Visible = false;
                        mPolyline.Visible = false;

                        degreeRadius = mMarkerCenter.Position.Longitude - mMarkerResize.Position.Longitude;
                        updateMarkerWithCircle(e.Marker.Position, degreeRadius);
                    }
                    else
                    {
                        updateCircleRadius(GetDistanceBetween(mMarkerCenter.Position, mMarkerResize.Position));
                    }
                };

                mMap.MarkerDragEnd += (sender, e) =>
                {
                    UpdateColors((int)Resources.GetColor(Resource.Color.colorOrange20p));

                    // The handle and polyline are shown again, and the radius is re-measured from
                    // the final marker positions.
                    if (e.Marker.Equals(mMarkerCenter))
                    {
                        updateMarkerWithCircle(e.Marker.Position, degreeRadius);
                        UpdatePolygon();

                        mMarkerResize.Visible = true;
                        mPolyline.Visible = true;

                        updateCircleRadius(GetDistanceBetween(mMarkerCenter.Position, mMarkerResize.Position));
                    }

                    // Snaps the invisible drag target back onto the visible handle, so the next
                    // drag starts where the user sees it.
                    mMarkerResizeInv.Position = mMarkerResize.Position;

                    UpdateBounds();
                };
            }
            else    // Polygon
            {
                // Polygon areas are only displayed here, so the save button is hidden.
                BtnSave.Visibility = ViewStates.Gone;

                PolygonOptions circleOpt = new PolygonOptions();
                circleOpt.InvokeStrokeColor(strokeColor);
                circleOpt.InvokeStrokeWidth(DisplayDimens.ScreenWidth / 120);
                circleOpt.InvokeFillColor((int)Resources.GetColor(Resource.Color.colorOrange20p));

                var swlat = 180.0;
                var swlong = 180.0;

                var nelat = -180.0;
                var nelong = -180.0;

                var latLngs = new List<LatLng>();

                foreach (var areaPoint in Area.Points)
                {
                    if (areaPoint.Latitude < swlat)
                        swlat = areaPoint.Latitude;

                    if (areaPoint.Latitude > nelat)
                        nelat = areaPoint.Latitude;

                    if (areaPoint.Longitude < swlong)
                        swlong = areaPoint.Longitude;

                    if (areaPoint.Longitude > nelong)
                        nelong = areaPoint.Longitude;

                    var p_ = new LatLng(areaPoint.Latitude, areaPoint.Longitude);
                    circleOpt.Add(p_);

                    latLngs.Add(p_);
                }

                // The outline joins Area.Points in list order, so that order defines the polygon's
                // shape.
                mMap.AddPolygon(circleOpt);

                var region = latLngs.GetRegion();
                // The region is fitted into an area 80% of the screen width wide and half the
                // screen width tall, with no padding.
                mMap.MoveCamera(CameraUpdateFactory.NewLatLngBounds(region, (int)(DisplayDimens.ScreenWidth * 0.8), (int)(DisplayDimens.ScreenWidth * 0.5), 0));
            }
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();

            // The map is requested only while none is held, so OnMapReady, which builds the
            // overlays and drag handlers, is not triggered again on later resumes.
            if (mMap == null)
                GetMapAsync(this);
        }
    }
}
