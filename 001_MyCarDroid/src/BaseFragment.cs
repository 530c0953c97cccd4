/*
 * On every resume, sends the back-stack path, Name, screen resolution and view size to the
 * measurement page and screen trackers.
 */
using Android.OS;
using Android.App;
using Android.Gms.Maps;

namespace MyCar.Droid
{
	public abstract class BaseFragment : Fragment
	{
		public override void OnResume()
		{
			base.OnResume();
			// If the lookup fails, both strings stay empty and are still reported.
			FragmentExtensions.TryGetScreenResolutionAndiewPort(this, out string screenRes, out string viewPort);

			var path = this.Activity.GetFragmentPath(this);
			TTools.Measurement.MyCarMeasurement.MyCarMeasurement.Page.PickPage(path, this.Name);
			TTools.Measurement.MyCarMeasurement.MyCarMeasurement.Screen.PickScreen(this.Name, screenRes, viewPort);
		}
		public abstract string Name { set; get; }
	}
}
