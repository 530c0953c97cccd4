// Stands in for Mono.Android's runtime, OS, content, package, preference, net, telephony and util classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Android.Phone;

namespace Android
{
	public sealed class Manifest
	{
		public sealed class Permission
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
	[AttributeUsage(AttributeTargets.All)]
	public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.OS
{
	public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29 }
	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// These are fixed, so every run reports release "10" at API level Q (29), whatever
			/// device Android would describe.
			/// </summary>
			public static string Release => "10";
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
		}
	}
	public class BaseBundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> map = new Dictionary<string, object>();
		public void PutBoolean(string key, bool value) => map[key] = value;
	}
	public sealed class Bundle : BaseBundle
	{
		public void PutParcelable(string key, IParcelable value) => map[key] = value;
		public Java.Lang.Object GetParcelable(string key) => map.GetValueOrDefault(key) as Java.Lang.Object;
	}
	public interface IBinder { }
	public static class Environment
	{
		public static string DirectoryPictures => "Pictures";
		/// <summary>
		/// Maps to a folder under Droid.DataDir rather than to the device's shared storage that
		/// Android returns.
		/// </summary>
		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Droid.DataDir, "sdcard", type));
	}
}

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string ConnectivityService = "connectivity", InputMethodService = "input_method", LayoutInflaterService = "layout_inflater",
			TelephonyService = "phone", WifiService = "wifi", NotificationService = "notification";
		public virtual Android.Content.Res.Resources Resources => Droid.Res;
		public virtual string PackageName => "mycar.droid";
		public virtual Java.IO.File FilesDir { get { var f = new Java.IO.File(Path.Combine(Droid.DataDir, "files")); f.Mkdirs(); return f; } }
		public virtual ContentResolver ContentResolver => new ContentResolver();
		public virtual Android.Content.PM.PackageManager PackageManager => new Android.Content.PM.PackageManager();
		public string GetString(int resId) => Resources.GetString(resId);
		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case LayoutInflaterService: return Android.Views.LayoutInflater.From(this);
				case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
				case ConnectivityService: return new Android.Net.ConnectivityManager();
				case WifiService: return new Android.Net.Wifi.WifiManager();
				case TelephonyService: return new Android.Telephony.TelephonyManager();
				case NotificationService: return new Android.App.NotificationManager();
			}
			return null;
		}
		public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) => new Android.Content.Res.TypedArray(set, attrs);
		public virtual void StartActivity(Intent intent) => Droid.StartActivity(this, intent, -1, null);
		/// <summary>
		/// Does nothing, whereas Android delivers the broadcast to registered receivers.
		/// </summary>
		public virtual void SendBroadcast(Intent intent) { }
	}
	public class ContextWrapper : Context { }
	public class ContentResolver : Java.Lang.Object { }
	public class ActivityNotFoundException : Java.Lang.RuntimeException { }
	public enum DialogButtonType { Negative = -2, Neutral = -3, Positive = -1 }
	public interface IDialogInterface
	{
		void Dismiss();
	}
	public interface IDialogInterfaceOnClickListener
	{
		void OnClick(IDialogInterface dialog, int which);
	}
	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}
	public class Intent : Java.Lang.Object
	{
		public const string ActionDial = "android.intent.action.DIAL", ActionGetContent = "android.intent.action.GET_CONTENT",
			ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE", ActionSend = "android.intent.action.SEND",
			ActionView = "android.intent.action.VIEW",
			ExtraEmail = "android.intent.extra.EMAIL", ExtraSubject = "android.intent.extra.SUBJECT", ExtraText = "android.intent.extra.TEXT";
		const string ActionChooser = "android.intent.action.CHOOSER", ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE";
		internal readonly Dictionary<string, object> extras = new Dictionary<string, object>();
		internal Type component;
		internal string type, package;
		public Intent() { }
		public Intent(Context packageContext, Type type) { component = type; }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetPackage(string packageName) { package = packageName; return this; }
		public Intent SetType(string type) { this.type = type; return this; }
		public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
		public Intent PutExtra(string name, string[] value) { extras[name] = value; return this; }
		public Intent PutExtra(string name, Android.OS.IParcelable value) { extras[name] = value; return this; }
		public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser) { extras = { [ExtraIntent] = target, [ExtraTitle] = title } };
		/// <summary>
		/// Gives a compact text rather than Android's "Intent { act=... }" form. For example, an
		/// ActionSend intent with type text/plain and ExtraSubject "Hi" prints
		/// "android.intent.action.SEND type=text/plain subject=Hi".
		/// </summary>
		public override string ToString()
		{
			var s = Action ?? component?.Name;
			if (type != null) s += " type=" + type;
			if (Data != null) s += " " + Data;
			foreach (var e in extras)
				s += " " + e.Key.Substring(e.Key.LastIndexOf('.') + 1).ToLowerInvariant() + "=" + (e.Value is string[] a ? string.Join(",", a) : e.Value is Intent i ? "(" + i + ")" : e.Value);
			return s;
		}
	}
	public interface ISharedPreferences
	{
		ISharedPreferencesEditor Edit();
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		string GetString(string key, string defValue);
	}
	public interface ISharedPreferencesEditor
	{
		bool Commit();
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutString(string key, string value);
	}
}

namespace Android.OS
{
	public interface IParcelable { }
}

namespace Android.Content.PM
{
	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; set; } = "1.0";
	}
	[Flags] public enum PackageInfoFlags { MatchDefaultOnly = 0x10000 }
	public enum Permission { Denied = -1, Granted = 0 }
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4 }
	public class PackageManager : Java.Lang.Object
	{
		/// <summary>
		/// Ignores its arguments and always gives version "1.0", whereas Android throws
		/// NameNotFoundException for a package that is not installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo();
		/// <summary>
		/// Always empty, whereas Android lists the activities that can handle the intent.
		/// </summary>
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();
		public class NameNotFoundException : Java.Lang.Exception { }
	}
	public class ResolveInfo : Java.Lang.Object { }
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) => Prefs.Get("mycar.droid_preferences");
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string s;
		Uri(string s) { this.s = s; }
		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
		public override string ToString() => s;
	}
	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo => Android.Phone.Droid.Offline ? null : new NetworkInfo(); // none without a network, as on Android
	}
	public class NetworkInfo : Java.Lang.Object
	{
		/// <summary>
		/// Always true, so whenever a network is present it counts as connected.
		/// </summary>
		public bool IsConnectedOrConnecting => true;
	}
}

namespace Android.Net.Wifi
{
	public class WifiManager : Java.Lang.Object
	{
		public WifiInfo ConnectionInfo => new WifiInfo();
	}
	public class WifiInfo : Java.Lang.Object
	{
		public string MacAddress => "02:00:00:00:00:00";
	}
}

namespace Android.Telephony
{
	public class TelephonyManager : Java.Lang.Object
	{
		/// <summary>
		/// Always an empty string, whereas Android gives the line's number when it is known and
		/// null otherwise.
		/// </summary>
		public string Line1Number => "";
	}
}

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		/// <summary>
		/// Uses the haversine formula on a sphere of radius 6371008.8 m and fills only results[0].
		/// Android measures on the WGS84 ellipsoid and also writes bearings when the array is
		/// longer, so distances can differ slightly.
		/// </summary>
		public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
		{
			double r = Math.PI / 180, dLat = (endLatitude - startLatitude) * r, dLon = (endLongitude - startLongitude) * r;
			double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(startLatitude * r) * Math.Cos(endLatitude * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			results[0] = (float)(6371008.8 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
		}
	}
}

namespace Android.Util
{
	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }
	public class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>
		/// Fixed defaults (density 2, 720 by 1280 pixels) stand in for the real screen metrics.
		/// </summary>
		public float Density { get; set; } = 2f;
		public int WidthPixels { get; set; } = 720;
		public int HeightPixels { get; set; } = 1280;
		public float ScaledDensity { get; set; } = 2f;
	}
	public interface IAttributeSet
	{
		int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);
		string GetAttributeValue(string namespaceUri, string name);
	}
	public static class Patterns
	{
		public static readonly Java.Util.Regex.Pattern EmailAddress = new Java.Util.Regex.Pattern
		{
			re = new System.Text.RegularExpressions.Regex(@"[a-zA-Z0-9+._%\-]{1,256}\@[a-zA-Z0-9][a-zA-Z0-9\-]{0,64}(\.[a-zA-Z0-9][a-zA-Z0-9\-]{0,25})+")
		};
	}
	public class SparseBooleanArray : Java.Lang.Object
	{
		internal readonly Dictionary<int, bool> map = new Dictionary<int, bool>();
		public bool Get(int key) => map.TryGetValue(key, out var v) && v;
	}
	public class TypedValue : Java.Lang.Object
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
			unit == ComplexUnitType.Dip ? value * metrics.Density : unit == ComplexUnitType.Sp ? value * metrics.ScaledDensity : value;
	}
}
