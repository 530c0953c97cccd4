/*
 * Tracking helpers: one joins the back-stack entry names and the fragment's class name into a
 * path, the other reads display and view sizes as "WxH" strings.
 */
using System;
using Android.App;
using Android.Util;

namespace MyCar.Droid
{
	public static class FragmentExtensions
	{
		public static string GetFragmentPath(this Activity activity,Fragment fragment)	
		{
			string s = "";
			for (int i = 0; i < activity.FragmentManager.BackStackEntryCount; i++)
			{
				s += "/" + activity.FragmentManager.GetBackStackEntryAt(i).Name;
			}
			// With back-stack entries "A" and "B" and a fragment of type C, the result is
			// "/A/B/C".
			s += "/" + fragment.GetType().Name;
			return s;
		}

		public static bool TryGetScreenResolutionAndiewPort(this Fragment fragment, out string screenResolution, out string viewPortSize)
		{
			screenResolution = viewPortSize = "";
			try
			{
				DisplayMetrics displayMetrics = new DisplayMetrics();
				fragment.Activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
				screenResolution = $"{displayMetrics.WidthPixels:F0}x{displayMetrics.HeightPixels:F0}";
				viewPortSize = $"{fragment.View.Width:F0}x{fragment.View.Height:F0}";
				return true;
			}
			catch (Exception)
			{
				// Any exception, such as a fragment with no Activity or View yet, yields false
				// with both outputs left empty.
				return false;
			}

		}
	}
}
