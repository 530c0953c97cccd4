// Stands in for Google Play services maps, Firebase messaging, ZXing.Net.Mobile's scanner, the AndroidX helpers, Xamarin.Essentials' platform calls and the sliding-up panel library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Phone;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Common
{
	/// <summary>
	/// Fakes Play services maps, Firebase messaging, the scanner, notifications, browser and share
	/// by recording what they are given. Map objects land in lists on GoogleMap, camera updates
	/// apply at once to one CameraPosition, and ready callbacks are handed to Droid.Post.
	/// </summary>
	public class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
	}
	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
		/// <summary>
		/// Always reports success on any device, unlike Play services, which reports a missing or
		/// outdated install.
		/// </summary>
		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
		public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode) => new AlertDialog.Builder(activity).SetMessage("Google Play services: " + errorCode).Create();
	}
}

namespace Android.Gms.Tasks
{
	public abstract class Task : Java.Lang.Object
	{
		public abstract Java.Lang.Object Result { get; }
	}
	internal sealed class Done : Task
	{
		internal Java.Lang.Object value;
		public override Java.Lang.Object Result => value;
	}
	public static class TasksClass
	{
		/// <summary>
		/// Returns Result at once. Play services' Tasks.await blocks until the task completes and
		/// throws when called on the main thread.
		/// </summary>
		public static Java.Lang.Object Await(Task task) => task.Result;
	}
}

namespace Android.Gms.Maps.Model
{
	public sealed class LatLng : Java.Lang.Object, Android.OS.IParcelable
	{
		public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public override string ToString() => FormattableString.Invariant($"{Latitude:0.#####},{Longitude:0.#####}");
	}
	public sealed class LatLngBounds : Java.Lang.Object
	{
		internal readonly LatLng sw, ne;
		public LatLngBounds(LatLng southwest, LatLng northeast) { sw = southwest; ne = northeast; }
	}
	public sealed class BitmapDescriptor : Java.Lang.Object { internal string name; }
	public sealed class BitmapDescriptorFactory : Java.Lang.Object
	{
		public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor { name = "bitmap" };
		public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor { name = Droid.Res.Name(resourceId).name };
	}
	public sealed class CameraPosition : Java.Lang.Object
	{
		internal LatLng target;
		public float Zoom { get; internal set; }
	}
	public sealed class MarkerOptions : Java.Lang.Object
	{
		internal LatLng pos; internal string title, snippet, icon; internal bool visible = true, draggable;
		public MarkerOptions SetPosition(LatLng latlng) { pos = latlng; return this; }
		public MarkerOptions SetTitle(string title) { this.title = title; return this; }
		public MarkerOptions SetSnippet(string snippet) { this.snippet = snippet; return this; }
		public MarkerOptions SetIcon(BitmapDescriptor iconDescriptor) { icon = iconDescriptor?.name; return this; }
		/// <summary>
		/// The anchor is ignored in this stub.
		/// </summary>
		public MarkerOptions Anchor(float u, float v) => this;
		public MarkerOptions Draggable(bool draggable) { this.draggable = draggable; return this; }
		public MarkerOptions Visible(bool visible) { this.visible = visible; return this; }
	}
	public sealed class Marker : Java.Lang.Object
	{
		public string Id { get; internal set; }
		public LatLng Position { get; set; }
		public string Title { get; set; }
		public string Snippet { get; set; }
		public bool Visible { get; set; }
		internal bool draggable; internal string icon;
		public void SetIcon(BitmapDescriptor iconDescriptor) => icon = iconDescriptor?.name;
	}
	public sealed class PolylineOptions : Java.Lang.Object
	{
		internal readonly List<LatLng> points = new List<LatLng>(); internal int color; internal float width = 10; internal bool visible = true;
		public PolylineOptions Add(params LatLng[] points) { this.points.AddRange(points); return this; }
		public PolylineOptions InvokeColor(int color) { this.color = color; return this; }
		public PolylineOptions InvokeWidth(float width) { this.width = width; return this; }
		public PolylineOptions Visible(bool visible) { this.visible = visible; return this; }
	}
	public sealed class Polyline : Java.Lang.Object
	{
		public IList<LatLng> Points { get; set; }
		public int Color { get; set; }
		public float Width { get; set; }
		public bool Visible { get; set; }
	}
	public sealed class PolygonOptions : Java.Lang.Object
	{
		internal readonly List<LatLng> points = new List<LatLng>();
		public PolygonOptions Add(LatLng point) { points.Add(point); return this; }
		/// <summary>
		/// Fill and stroke settings are ignored; only the points are kept.
		/// </summary>
		public PolygonOptions InvokeFillColor(int color) => this;
		public PolygonOptions InvokeStrokeColor(int color) => this;
		public PolygonOptions InvokeStrokeWidth(float width) => this;
	}
	public sealed class Polygon : Java.Lang.Object
	{
		internal List<LatLng> points;
	}
	public sealed class CircleOptions : Java.Lang.Object
	{
		internal LatLng center; internal double radius; internal int fill;
		public CircleOptions InvokeCenter(LatLng center) { this.center = center; return this; }
		public CircleOptions InvokeRadius(double radius) { this.radius = radius; return this; }
		public CircleOptions InvokeFillColor(int color) { fill = color; return this; }
		/// <summary>
		/// Stroke settings are ignored in this stub.
		/// </summary>
		public CircleOptions InvokeStrokeColor(int color) => this;
		public CircleOptions InvokeStrokeWidth(float width) => this;
	}
	public sealed class Circle : Java.Lang.Object
	{
		public LatLng Center { get; set; }
		public double Radius { get; set; }
		public int FillColor { get; set; }
	}
}

namespace Android.Gms.Maps
{
	using Android.Gms.Maps.Model;
	public interface IOnMapReadyCallback { void OnMapReady(GoogleMap googleMap); }
	public interface IOnStreetViewPanoramaReadyCallback { void OnStreetViewPanoramaReady(StreetViewPanorama panorama); }
	public sealed class CameraUpdate : Java.Lang.Object
	{
		internal Action<CameraPosition> apply;
	}
	public sealed class CameraUpdateFactory : Java.Lang.Object
	{
		static CameraUpdate U(Action<CameraPosition> a) => new CameraUpdate { apply = a };
		public static CameraUpdate NewLatLng(LatLng latLng) => U(c => c.target = latLng);
		public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => U(c => { c.target = latLng; c.Zoom = zoom; });
		/// <summary>
		/// Only moves the target to the midpoint of the corners, leaving zoom unchanged and
		/// ignoring padding. Google Maps instead picks the zoom that fits the bounds.
		/// </summary>
		public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => U(c => c.target = new LatLng((bounds.sw.Latitude + bounds.ne.Latitude) / 2, (bounds.sw.Longitude + bounds.ne.Longitude) / 2));
		public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int width, int height, int padding) => NewLatLngBounds(bounds, padding);
		/// <summary>
		/// Does nothing in this stub.
		/// </summary>
		public static CameraUpdate ScrollBy(float xPixel, float yPixel) => U(c => { });
		public static CameraUpdate ZoomTo(float zoom) => U(c => c.Zoom = zoom);
	}
	public sealed class UiSettings : Java.Lang.Object
	{
		public bool MapToolbarEnabled { get; set; }
		public bool MyLocationButtonEnabled { get; set; }
	}
	public sealed class Projection : Java.Lang.Object
	{
		/// <summary>
		/// Always gives a new default Point, whatever the location.
		/// </summary>
		public Point ToScreenLocation(LatLng location) => new Point();
	}
	public sealed class GoogleMap : Java.Lang.Object
	{
		public const int MapTypeNormal = 1, MapTypeSatellite = 2;
		public interface IOnMapLoadedCallback { void OnMapLoaded(); }
		public interface ICancelableCallback { void OnCancel(); void OnFinish(); }
		public class MapClickEventArgs : EventArgs { public MapClickEventArgs(LatLng point) { Point = point; } public LatLng Point { get; } }
		public class MarkerClickEventArgs : EventArgs { public MarkerClickEventArgs(bool handled, Marker marker) { Handled = handled; Marker = marker; } public bool Handled { get; set; } public Marker Marker { get; } }
		public class MarkerDragEventArgs : EventArgs { public MarkerDragEventArgs(Marker marker) { Marker = marker; } public Marker Marker { get; } }
		public class MarkerDragStartEventArgs : EventArgs { public MarkerDragStartEventArgs(Marker marker) { Marker = marker; } public Marker Marker { get; } }
		public class MarkerDragEndEventArgs : EventArgs { public MarkerDragEndEventArgs(Marker marker) { Marker = marker; } public Marker Marker { get; } }
		public class MyLocationChangeEventArgs : EventArgs { public MyLocationChangeEventArgs(Android.Locations.Location location) { Location = location; } public Android.Locations.Location Location { get; } }
		internal readonly List<Marker> markers = new List<Marker>();
		internal readonly List<Polyline> lines = new List<Polyline>();
		internal readonly List<Polygon> polygons = new List<Polygon>();
		internal readonly List<Circle> circles = new List<Circle>();
		int ids;
		public event EventHandler<MapClickEventArgs> MapClick;
		public event EventHandler<MarkerClickEventArgs> MarkerClick;
		public event EventHandler<MarkerDragEventArgs> MarkerDrag;
		public event EventHandler<MarkerDragStartEventArgs> MarkerDragStart;
		public event EventHandler<MarkerDragEndEventArgs> MarkerDragEnd;
		public event EventHandler<MyLocationChangeEventArgs> MyLocationChange;
		public CameraPosition CameraPosition { get; } = new CameraPosition { Zoom = 2 };
		public int MapType { get; set; } = MapTypeNormal;
		public float MinZoomLevel => 2;
		public bool MyLocationEnabled { get; set; }
		public Projection Projection { get; } = new Projection();
		public UiSettings UiSettings { get; } = new UiSettings();
		public Marker AddMarker(MarkerOptions options)
		{
			var m = new Marker { Id = "m" + ids++, Position = options.pos, Title = options.title, Snippet = options.snippet, Visible = options.visible, draggable = options.draggable, icon = options.icon };
			markers.Add(m);
			return m;
		}
		public Polyline AddPolyline(PolylineOptions options)
		{
			var l = new Polyline { Points = options.points.ToList(), Color = options.color, Width = options.width, Visible = options.visible };
			lines.Add(l);
			return l;
		}
		public Polygon AddPolygon(PolygonOptions options)
		{
			var p = new Polygon { points = options.points.ToList() };
			polygons.Add(p);
			return p;
		}
		public Circle AddCircle(CircleOptions options)
		{
			var c = new Circle { Center = options.center, Radius = options.radius, FillColor = options.fill };
			circles.Add(c);
			return c;
		}
		public void MoveCamera(CameraUpdate update) => update.apply(CameraPosition);
		/// <summary>
		/// Applies the update at once, with no animation. The overload below calls OnFinish before
		/// returning, where Google Maps calls it when the animation ends.
		/// </summary>
		public void AnimateCamera(CameraUpdate update) => update.apply(CameraPosition);
		public void AnimateCamera(CameraUpdate update, int durationMs, ICancelableCallback callback) { update.apply(CameraPosition); callback?.OnFinish(); }
		public void SetOnMapLoadedCallback(IOnMapLoadedCallback callback) { if (callback != null) Droid.Post(callback.OnMapLoaded); }
		internal void Drag(Marker m, LatLng to)
		{
			MarkerDragStart?.Invoke(this, new MarkerDragStartEventArgs(m));
			m.Position = to;
			MarkerDrag?.Invoke(this, new MarkerDragEventArgs(m));
			MarkerDragEnd?.Invoke(this, new MarkerDragEndEventArgs(m));
		}
		internal bool Click(Marker m)
		{
			var a = new MarkerClickEventArgs(true, m);
			MarkerClick?.Invoke(this, a);
			return MarkerClick != null;
		}
	}
	// the map's own view: id 1 inside a RelativeLayout, as Google's map view is
	internal sealed class MapSurface : View
	{
		internal readonly GoogleMap map = new GoogleMap();
		internal MapSurface(Context context) : base(context) { Id = 1; }
	}
	public class MapFragment : Fragment
	{
		MapSurface surface;
		FrameLayout root;
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// a retained map fragment gives back its view as it was, with what was added to it
			if (RetainInstance && root != null) return root;
			root = new FrameLayout(Activity);
			var rl = new RelativeLayout(Activity);
			surface ??= new MapSurface(Activity);
			(surface.Parent as ViewGroup)?.RemoveView(surface);
			rl.AddView(surface);
			root.AddView(rl);
			return root;
		}
		public void GetMapAsync(IOnMapReadyCallback callback) => Droid.Post(() => callback.OnMapReady((surface ??= new MapSurface(Activity)).map));
	}
	public sealed class StreetViewPanorama : Java.Lang.Object
	{
		internal LatLng pos;
		public bool PanningGesturesEnabled { get; set; }
		public bool StreetNamesEnabled { get; set; }
		public bool UserNavigationEnabled { get; set; }
		public bool ZoomGesturesEnabled { get; set; }
		/// <summary>
		/// The radius is ignored in this stub.
		/// </summary>
		public void SetPosition(LatLng position, int radius) => pos = position;
	}
	internal sealed class PanoramaSurface : View
	{
		internal readonly StreetViewPanorama pano = new StreetViewPanorama();
		internal PanoramaSurface(Context context) : base(context) { }
	}
	public class StreetViewPanoramaFragment : Fragment
	{
		PanoramaSurface surface;
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => surface ??= new PanoramaSurface(Activity);
		public void GetStreetViewPanoramaAsync(IOnStreetViewPanoramaReadyCallback callback) => Droid.Post(() => callback.OnStreetViewPanoramaReady((surface ??= new PanoramaSurface(Activity)).pano));
	}
}

namespace Firebase.Messaging
{
	public sealed class FirebaseMessaging : Java.Lang.Object
	{
		public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
		/// <summary>
		/// Returns a fixed token at once, where Firebase issues a token per install.
		/// </summary>
		public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Done { value = new Java.Lang.String("phone-fcm-token") };
		/// <summary>
		/// Deletes nothing in this stub.
		/// </summary>
		public Android.Gms.Tasks.Task DeleteToken() => new Android.Gms.Tasks.Done();
	}
	public class FirebaseMessagingService : Service
	{
		public virtual void OnMessageReceived(RemoteMessage message) { }
		public virtual void OnNewToken(string token) { }
	}
	public sealed class RemoteMessage : Java.Lang.Object
	{
		public sealed class Notification : Java.Lang.Object
		{
			internal Notification(string title, string body) { Title = title; Body = body; }
			public string Title { get; }
			public string Body { get; }
		}
		readonly Notification n;
		/// <summary>
		/// Data also carries the body under the key "Notification". Firebase's data map holds only
		/// the sender's data payload.
		/// </summary>
		internal RemoteMessage(string title, string body) { n = new Notification(title, body); Data = new Dictionary<string, string> { ["Notification"] = body }; }
		public IDictionary<string, string> Data { get; }
		public Notification GetNotification() => n;
	}
}

namespace ZXing.Mobile
{
	public class MobileBarcodeScanner
	{
		internal Action<ZXing.Result> callback;
		public string TopText { get; set; }
		public static void Initialize(Application app) { }
		public void ScanContinuously(Action<ZXing.Result> scanHandler) { callback = scanHandler; Droid.Scanner = this; }
		public void Cancel() { if (Droid.Scanner == this) Droid.Scanner = null; }
	}
}

namespace AndroidX.Core.App
{
	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			/// <summary>
			/// The context and channelId are ignored here, as are auto-cancel and the small icon
			/// below.
			/// </summary>
			public Builder(Context context, string channelId) { }
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Builder SetContentIntent(PendingIntent intent) { n.open = intent?.intent; return this; }
			public Builder SetContentText(string text) { n.text = text; return this; }
			public Builder SetContentTitle(string title) { n.title = title; return this; }
			public Builder SetSmallIcon(int icon) => this;
			public Notification Build() => n;
		}
	}
	public class NotificationManagerCompat : Java.Lang.Object
	{
		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
		public void Notify(int id, Notification notification) => Droid.Notify(id, notification.title + ": " + notification.text, notification.open);
	}
	public class TaskStackBuilder : Java.Lang.Object
	{
		public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();
		/// <summary>
		/// Adds nothing; the builder keeps no intents.
		/// </summary>
		public TaskStackBuilder AddNextIntentWithParentStack(Intent nextIntent) => this;
	}
}

namespace AndroidX.Core.Content
{
	public class ContextCompat : Java.Lang.Object
	{
		/// <summary>
		/// Always reports Granted, whatever the permission.
		/// </summary>
		public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => Android.Content.PM.Permission.Granted;
		public static int GetColor(Context context, int id) => Droid.Res.GetColor(id);
		public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => Droid.Res.GetDrawable(id);
	}
}

// namespaces the part opens with a using but takes nothing from
namespace AndroidX.Fragment.App { public class FragmentActivity : Android.App.Activity { } }
namespace AndroidX.AppCompat.App { public class AppCompatActivity : Android.App.Activity { } }
namespace Android.InputMethodServices { public class KeyboardView : Android.Views.View { public KeyboardView(Context c, IAttributeSet a) : base(c, a) { } } }

namespace AndroidX.ViewPager.Widget
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		internal ViewPager pager;
		public abstract int Count { get; }
		public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;
		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
		public virtual void NotifyDataSetChanged() { if (pager != null) pager.dirty = true; }
	}
	public class ViewPager : ViewGroup
	{
		public interface IOnPageChangeListener
		{
			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
			void OnPageScrollStateChanged(int state);
			void OnPageSelected(int position);
		}
		readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
		internal readonly List<Java.Lang.Object> pages = new List<Java.Lang.Object>();
		internal bool dirty;
		PagerAdapter adapter;
		int current;
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public PagerAdapter Adapter
		{
			get => adapter;
			set { if (adapter != null) adapter.pager = null; adapter = value; current = 0; if (value != null) value.pager = this; dirty = true; }
		}
		public int CurrentItem
		{
			get => current;
			set
			{
				if (current == value) return;
				current = value;
				// Only OnPageSelected is ever called here; OnPageScrolled and
				// OnPageScrollStateChanged never fire.
				foreach (var l in listeners.ToList()) l.OnPageSelected(value);
			}
		}
		public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);
		// the pages are made through the adapter, as the pager does on layout
		internal void Fill()
		{
			// Destroys and remakes every page whenever the adapter changed. AndroidX's ViewPager
			// instead instantiates only the current page and its neighbours within the offscreen
			// limit.
			if (!dirty || adapter == null) return;
			dirty = false;
			for (int i = 0; i < pages.Count; i++) adapter.DestroyItem(this, i, pages[i]);
			pages.Clear();
			for (int i = 0; i < adapter.Count; i++) pages.Add(adapter.InstantiateItem(this, i));
		}
		internal View Page => current < pages.Count ? children.FirstOrDefault(c => adapter.IsViewFromObject(c, pages[current])) : null;
	}
}

namespace Xamarin.Essentials
{
	public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }
	public static class Browser
	{
		/// <summary>
		/// Opens nothing and reports success.
		/// </summary>
		public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode) { Droid.Note("Browser: " + uri); return Task.FromResult(true); }
		public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode) => OpenAsync(uri.ToString(), launchMode);
	}
	public class ShareTextRequest
	{
		public string Text { get; set; }
		public string Title { get; set; }
	}
	public static class Share
	{
		public static Task RequestAsync(ShareTextRequest request) { Droid.Note("Share: " + request.Title + " | " + request.Text); return Task.CompletedTask; }
	}
	public static class Platform
	{
		public static Context AppContext => Droid.Application;
	}
}

namespace AndroidTest
{
	// the sliding-up panel: a group of two children, the main content and the panel that slides over it
	public class SlidingUpPanelLayout : ViewGroup
	{
		enum State { Collapsed, Expanded, Anchored, Hidden }
		State state = State.Collapsed;
		public SlidingUpPanelLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public event EventHandler AnimationStart;
		public event EventHandler AnimationEnd;
		public bool AnimationEnds { get; private set; } = true;
		/// <summary>
		/// Switches state at once, so AnimationStart and AnimationEnd fire back to back within this
		/// call. Only Collapsed and Hidden are ever set, so isPanelExpanded and isPanelAnchored
		/// always return false.
		/// </summary>
		void Go(State s)
		{
			AnimationEnds = false;
			AnimationStart?.Invoke(this, EventArgs.Empty);
			state = s;
			if (ChildCount > 1) GetChildAt(1).Visibility = s == State.Hidden ? ViewStates.Gone : ViewStates.Visible;
			AnimationEnds = true;
			AnimationEnd?.Invoke(this, EventArgs.Empty);
		}
		/// <summary>
		/// Both of these setters are ignored.
		/// </summary>
		public void setOverlayed(bool overlayed) { }
		public void setPanelHeight(int val) { }
		public bool isPanelExpanded() => state == State.Expanded;
		public bool isPanelAnchored() => state == State.Anchored;
		public bool isPanelHidden() => state == State.Hidden;
		public bool collapsePanel() { Go(State.Collapsed); return true; }
		public void hidePanel() => Go(State.Hidden);
		public void showPanel() => Go(State.Collapsed);
	}
}
