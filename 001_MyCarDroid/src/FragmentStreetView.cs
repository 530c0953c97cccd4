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
        /// Only this constructor sets the position that OnStreetViewPanoramaReady needs; it is kept
        /// in the arguments too, which Android hands back when it recreates the fragment.
        /// </summary>
        public FragmentStreetView(Android.Gms.Maps.Model.LatLng position)
        {
            latlng = position;
            Bundle args = new Bundle();
            args.PutParcelable("latlng", position);
            Arguments = args;
        }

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
            // After the system recreates the fragment, latlng is read back from the arguments.
            // 100 is the search radius in metres for the nearest panorama.
            latlng ??= Arguments?.GetParcelable("latlng") as Android.Gms.Maps.Model.LatLng;
            streetPanorama.SetPosition((Android.Gms.Maps.Model.LatLng)latlng, 100);
        }
    }
}
