/*
 * Map child fragment that shows one pin at the position given to its constructor and lets its
 * parent switch the map type. Position is a static field, so it is shared by every instance and is
 * also used by one built with the parameterless constructor. The map is requested in OnCreate and
 * the pin is placed in OnMapReady. SetMapType uses mMap, which is set only once OnMapReady has
 * run.
 */
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;

namespace MyCar.Droid
{
    public class FragmentAlarmDetailsMap : MapFragment, IOnMapReadyCallback
    {
        GoogleMap mMap;
        private static LatLng Position;

        public FragmentAlarmDetailsMap() { }
        public FragmentAlarmDetailsMap(LatLng position)
        {
            Position = position;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            GetMapAsync(this);
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            mMap = googleMap;
            mMap.UiSettings.MapToolbarEnabled = false;
            AddEndMarker(Position);
        }

        public override void OnResume()
        {
            base.OnResume();
            // When Google Play services are unavailable, an error dialog is shown with request
            // code 0 instead.
            int status = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Activity);
            if (status != ConnectionResult.Success)
            {
                GoogleApiAvailability.Instance.GetErrorDialog(Activity, status, 0).Show();
                return;
            }
        }

        private void AddEndMarker(LatLng position)
        {
            MarkerOptions markerOptions = new MarkerOptions();
            markerOptions.SetPosition(position);
            // Anchor at the bottom centre, so the tip of the pin image sits on the position.
            markerOptions.Anchor(0.5f, 1f);
            markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_rack));
            mMap.AddMarker(markerOptions);
            CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngZoom(position, 14.0f);
            mMap.MoveCamera(cameraUpdate);
            // After centring at zoom 14, the camera moves right by a quarter of the screen width
            // and up by a sixteenth of its height, so the pin appears left of and below the
            // centre. On a 1080x1920 screen that is 270 and -120 px.
            mMap.MoveCamera(CameraUpdateFactory.ScrollBy(DisplayDimens.ScreenWidth / 4, -DisplayDimens.ScreenHeight / 16));
        }

        public void SetMapType(int type)
        {
            mMap.MapType = type;
        }
    }
}
