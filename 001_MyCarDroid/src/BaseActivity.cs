using Android.App;

namespace MyCar.Droid
{
	/// <summary>
	/// Base of the app's activities. Like BaseFragment it reports a page view each time the
	/// activity resumes, with the path and name taken from the activity class.
	/// </summary>
	public class BaseActivity : Activity
	{
		protected override void OnResume()
		{
			base.OnResume();
			TTools.Measurement.MyCarMeasurement.MyCarMeasurement.Page.PickPage("/" + GetType().Name, GetType().Name);
		}
	}
}
