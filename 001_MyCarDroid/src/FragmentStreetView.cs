using Android.Gms.Maps;
using Android.OS;
using Android.Views;
using TTools.Measurement.MyCarMeasurement;

namespace MyCar.Droid
{
    public class FragmentStreetView : StreetViewPanoramaFragment, IOnStreetViewPanoramaReadyCallback
    {
        private Android.Gms.Maps.Model.LatLng? latlng;
        private StreetViewPanorama? streetPanorama;
        View? streetView;

        public FragmentStreetView()
        {
        }

        /// <summary>
        /// Only this constructor sets the position that OnStreetViewPanoramaReady needs.
        /// </summary>
        public FragmentStreetView(Android.Gms.Maps.Model.LatLng position) => latlng = position;

        private void OnLandscape()
        {
        }

        public override View? OnCreateView(LayoutInflater? inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            streetView = base.OnCreateView(inflater, container, savedInstanceState);
            return streetView;
        }

        public override void OnResume()
        {
            base.OnResume();
            OnLandscape();
            // Runs on every resume, so the panorama settings and position are applied again each
            // time the fragment comes back into view.
            GetStreetViewPanoramaAsync(this);
            // Analytics are sent on every resume, not only the first appearance.
            FragmentExtensions.TryGetScreenResolutionAndiewPort(this, out string res, out string vp);
            string path = FragmentExtensions.GetFragmentPath(Activity, this);
            MyCarMeasurement.Page.PickPage(path, "Street View");
            MyCarMeasurement.Screen.PickScreen("Street View", res, vp);
        }

        public void OnStreetViewPanoramaReady(StreetViewPanorama panorama)
        {
            streetPanorama = panorama;
            streetPanorama.UserNavigationEnabled = true;
            streetPanorama.StreetNamesEnabled = true;
            streetPanorama.PanningGesturesEnabled = true;
            streetPanorama.ZoomGesturesEnabled = true;
            // The cast throws if the parameterless constructor was used, since latlng is then
            // null. 100 is the search radius in metres for the nearest panorama.
            streetPanorama.SetPosition((Android.Gms.Maps.Model.LatLng)latlng, 100);
        }
    }
}
