/*
 * Gives map fragments the same resume-time tracking as BaseFragment: the back-stack path, Name,
 * screen resolution and view size go to the page and screen trackers.
 */
using Android.App;
using Android.Gms.Maps;

namespace MyCar.Droid
{
    public abstract class BaseMapFragment: MapFragment
    {
        public override void OnResume()
        {
            base.OnResume();
            FragmentExtensions.TryGetScreenResolutionAndiewPort(this, out string screenRes, out string viewPort);

            var path = this.Activity.GetFragmentPath(this);
            TTools.Measurement.MyCarMeasurement.MyCarMeasurement.Page.PickPage(path, this.Name);
            TTools.Measurement.MyCarMeasurement.MyCarMeasurement.Screen.PickScreen(this.Name, screenRes, viewPort);
        }
        /// <summary>
        /// Subclasses supply the name that is reported as both the page name and the screen name.
        /// </summary>
        public abstract string Name { set; get; }
    }
}
