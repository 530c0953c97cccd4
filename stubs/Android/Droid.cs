// Stands in for the Android system behind the app: the UI thread and its queue, the activity stack, windows, intents, notifications and preferences.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Phone
{
	/// <summary>
	/// Drives the simulated phone: Turn runs queued UI work and layout passes until things settle,
	/// StartActivity and Finished push and pop the activity stack in Android's lifecycle order, and
	/// Reset clears all shared state between runs. Unlike Android, an exception thrown by UI work
	/// is written to Notes and the app goes on running.
	/// </summary>
	internal static class Droid
	{
		internal static Assembly App;
		internal static string DataDir;
		internal static Android.Content.Res.Resources Res;
		internal static Application Application;
		internal static Thread Ui;
		static ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
		internal static readonly List<Activity> Stack = new List<Activity>();
		internal static readonly List<Dialog> Dialogs = new List<Dialog>();
		internal static readonly List<PopupWindow> Popups = new List<PopupWindow>();
		internal static readonly List<string> Notes = new List<string>();
		internal static readonly SortedDictionary<int, string> Notifications = new SortedDictionary<int, string>();
		internal static ZXing.Mobile.MobileBarcodeScanner Scanner;
		internal static Intent Picture; // what the next outside intent answers, set by the phone's "picture" command
		internal static bool Offline; // the network is taken away by the phone's "net off"
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static void Reset(Assembly app, string dataDir)
		{
			App = app; DataDir = dataDir;
			Directory.CreateDirectory(dataDir);
			Res = new Android.Content.Res.Resources(app);
			Application = new Application();
			Ui = Thread.CurrentThread;
			queue = new ConcurrentQueue<Action>();
			Stack.Clear(); Dialogs.Clear(); Popups.Clear(); Notes.Clear(); Notifications.Clear(); types.Clear();
			Scanner = null; Offline = false;
			UiContext.ops = 0;
			Prefs.all.Clear();
		}
		internal static Activity Top => Stack.LastOrDefault();

		internal static void Post(Action a) => queue.Enqueue(a);
		internal static void RunOnUi(Action a) { if (Thread.CurrentThread == Ui) a(); else queue.Enqueue(a); }
		internal static void Note(string s) { lock (Notes) Notes.Add(s); }
		internal static readonly Dictionary<int, Intent> NotificationIntents = new Dictionary<int, Intent>();
		internal static void Notify(int id, string s, Intent open = null) { lock (Notes) { Notifications[id] = s; NotificationIntents[id] = open; } }

		// runs posted work and lays out the windows until nothing is left, no awaited work of the UI thread is
		// pending and no worker has called back for a while
		internal static void Turn(Action command, int quietMs, int maxMs)
		{
			var prev = SynchronizationContext.Current;
			Ui = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(UiContext.Instance);
			while (Run()) { }
			Safe(command);
			var all = Stopwatch.StartNew();
			var quiet = Stopwatch.StartNew();
			while (true)
			{
				if (Run()) { quiet.Restart(); continue; }
				if ((quiet.ElapsedMilliseconds >= quietMs && UiContext.ops == 0 && ThreadPool.PendingWorkItemCount == 0) || all.ElapsedMilliseconds >= maxMs) break;
				Thread.Sleep(10);
			}
			SynchronizationContext.SetSynchronizationContext(prev);
		}
		// the UI thread's context, as Xamarin's looper gives it: awaits come back to the UI queue
		sealed class UiContext : SynchronizationContext
		{
			internal static readonly UiContext Instance = new UiContext();
			internal static int ops;
			public override void Post(SendOrPostCallback d, object state) => Droid.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => d(state);
			public override void OperationStarted() => Interlocked.Increment(ref ops);
			public override void OperationCompleted() => Interlocked.Decrement(ref ops);
			public override SynchronizationContext CreateCopy() => this;
		}
		static bool Run()
		{
			bool did = false;
			while (queue.TryDequeue(out var a)) { Safe(a); did = true; }
			Safe(() => did |= Layout());
			return did;
		}
		internal static void Safe(Action a)
		{
			try { a(); }
			catch (Exception e)
			{
				var s = "Exception: " + e.GetType().Name + ": " + e.Message + " @ " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
				lock (Notes) if (Notes.LastOrDefault() != s) Notes.Add(s);
			}
		}

		internal static IEnumerable<View> Roots()
		{
			if (Top != null) yield return Top.Root;
			foreach (var d in Dialogs.ToList()) yield return d.Root;
			foreach (var p in Popups.ToList()) if (p.ContentView != null) yield return p.ContentView;
		}
		// what a layout pass does that the app can see: sizes, and the children that adapters make
		static bool Layout()
		{
			bool did = false;
			var m = Res.DisplayMetrics;
			foreach (var r in Roots()) did |= Lay(r, m.WidthPixels, m.HeightPixels);
			return did;
		}
		static bool Lay(View v, int pw, int ph)
		{
			bool did = false;
			var lp = v.LayoutParameters;
			// A view without a fixed height that is not set to match its parent gets at most 96
			// pixels, and a view without a fixed width gets the parent's width, where Android
			// would measure the content.
			int w = v.placed ? v.width : lp != null && lp.Width > 0 ? lp.Width : pw, h = v.placed ? v.height : lp != null && lp.Height > 0 ? lp.Height : lp == null || lp.Height == -1 ? ph : System.Math.Min(ph, 96);
			if (!v.sized || v.width != w || v.height != h || v.relayout)
			{
				v.relayout = false;
				v.Measure(View.MeasureSpec.MakeMeasureSpec(w, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(h, MeasureSpecMode.Exactly));
				v.Layout(0, 0, w, h);
				v.placed = false;
				did = true;
			}
			if (v is AdapterViewBase av && av.dirty) { Fill(av); did = true; }
			if (v is AdapterView a && a.selected != a.reported && a is Spinner) { a.Selected(); did = true; }
			if (v is AndroidX.ViewPager.Widget.ViewPager vp && vp.dirty) { vp.Fill(); did = true; }
			if (v is ViewGroup g)
				foreach (var c in g.children.ToList()) did |= Lay(c, w, h);
			return did;
		}
		static void Fill(AdapterViewBase av)
		{
			av.dirty = false;
			var a = av.raw;
			int n = a?.Count ?? 0;
			if (av is Spinner)
			{
				if (n > 0 && av.selected < 0) av.selected = 0;
				if (av.selected >= n) av.selected = n - 1;
				n = av.selected >= 0 ? 1 : 0;
			}
			for (int i = 0; i < n; i++)
			{
				var old = i < av.children.Count ? av.children[i] : null;
				var v = a.GetView(av is Spinner ? av.selected : i, old, av);
				if (v == old) continue;
				if (old != null) { av.children.Remove(old); old.parent = null; }
				(v.parent as ViewGroup)?.RemoveView(v);
				v.parent = av;
				av.children.Insert(i, v);
			}
			while (av.children.Count > n) { av.children[n].parent = null; av.children.RemoveAt(n); }
			if (av.EmptyView != null)
			{
				av.EmptyView.Visibility = n == 0 ? ViewStates.Visible : ViewStates.Gone;
				av.Visibility = n == 0 ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		internal static Type ViewType(string name)
		{
			if (types.TryGetValue(name, out var t)) return t;
			var here = typeof(Droid).Assembly.GetTypes();
			if (name.Contains('.'))
				t = App.GetTypes().Concat(here).FirstOrDefault(x => string.Equals(x.FullName, name, StringComparison.OrdinalIgnoreCase) && typeof(View).IsAssignableFrom(x));
			else
				t = here.FirstOrDefault(x => x.Name == name && (x.Namespace == "Android.Widget" || x.Namespace == "Android.Views" || x.Namespace == "Android.Webkit"));
			return types[name] = t;
		}
		internal static Android.Graphics.Drawables.Drawable Drawable(int id)
		{
			var k = Res.Name(id).kind;
			return k == "Color" || k == "Drawable" ? Res.GetDrawable(id) : null;
		}
		internal static Java.Lang.Object Box(object o) => o as Java.Lang.Object ?? (o == null ? null : new Boxed(o));
		sealed class Boxed : Java.Lang.Object
		{
			readonly object v;
			internal Boxed(object v) { this.v = v; }
			public override string ToString() => v.ToString();
		}

		internal static void StartActivity(Context from, Intent intent, int requestCode, Fragment fragment)
		{
			var caller = from as Activity ?? Top;
			if (intent.component != null && typeof(Activity).IsAssignableFrom(intent.component))
			{
				Post(() => Launch(intent, caller, requestCode, fragment));
				return;
			}
			// An intent for anything other than one of the app's activities starts nothing. It is
			// answered from Picture, which is used once, and without a picture the result comes
			// back Canceled.
			Note("Intent: " + intent);
			var data = Picture; Picture = null;
			if (data != null && intent.extras.TryGetValue(Android.Provider.MediaStore.ExtraOutput, out var file)) // the camera writes its picture there
				using (var f = System.IO.File.Create(file.ToString().Substring(7))) Android.Graphics.Bitmap.CreateBitmap(640, 480, Android.Graphics.Bitmap.Config.Argb8888).Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, f);
			var result = data != null ? Result.Ok : Result.Canceled;
			if (requestCode >= 0 && caller != null)
				Post(() => { if (fragment != null) fragment.OnActivityResult(requestCode, result, data); else caller.Deliver(requestCode, result, data); });
		}
		static void Launch(Intent intent, Activity caller, int requestCode, Fragment fragment)
		{
			var a = (Activity)Activator.CreateInstance(intent.component);
			a.Intent = intent; a.caller = caller; a.requestCode = requestCode; a.callerFragment = fragment;
			var prev = Top;
			prev?.Pause();
			Stack.Add(a);
			a.Create();
			if (!a.finishing) { a.Start(); a.Resume(); }
			prev?.Stop();
		}
		internal static void Finished(Activity a)
		{
			bool top = a == Top;
			a.Pause();
			Stack.Remove(a);
			var next = Top;
			if (top && next != null)
			{
				next.Start();
				if (a.requestCode >= 0 && a.caller == next)
				{
					if (a.callerFragment != null) a.callerFragment.OnActivityResult(a.requestCode, a.resultCode, a.resultData);
					else next.Deliver(a.requestCode, a.resultCode, a.resultData);
				}
				if (!next.finishing) next.Resume(); // one that finished on the result is not resumed
			}
			a.Destroy();
		}
	}

	// shared preferences, one file each in the phone's data folder, in Android's own format
	internal sealed class Prefs : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
	{
		internal static readonly Dictionary<string, Prefs> all = new Dictionary<string, Prefs>();
		readonly string file;
		readonly Dictionary<string, object> map = new Dictionary<string, object>();
		readonly Dictionary<string, object> pending = new Dictionary<string, object>();
		Prefs(string name)
		{
			file = Path.Combine(Droid.DataDir, "shared_prefs", name + ".xml");
			if (!File.Exists(file)) return;
			foreach (var e in XDocument.Load(file).Root.Elements())
			{
				var n = (string)e.Attribute("name");
				var v = (string)e.Attribute("value");
				map[n] = e.Name.LocalName switch { "int" => int.Parse(v), "long" => long.Parse(v), "boolean" => bool.Parse(v), _ => (object)e.Value };
			}
		}
		internal static Prefs Get(string name)
		{
			lock (all) return all.TryGetValue(name, out var p) ? p : all[name] = new Prefs(name);
		}
		/// <summary>
		/// Every Edit returns this same object, so all editors share one pending set, where Android
		/// gives a new editor each time.
		/// </summary>
		public ISharedPreferencesEditor Edit() => this;
		/// <summary>
		/// A key stored with another type gives the default here, where Android throws
		/// ClassCastException.
		/// </summary>
		public string GetString(string key, string defValue) { lock (map) return map.TryGetValue(key, out var v) && v is string s ? s : defValue; }
		public int GetInt(string key, int defValue) { lock (map) return map.TryGetValue(key, out var v) && v is int i ? i : defValue; }
		public long GetLong(string key, long defValue) { lock (map) return map.TryGetValue(key, out var v) && v is long l ? l : defValue; }
		public ISharedPreferencesEditor PutString(string key, string value) { lock (map) pending[key] = value; return this; }
		public ISharedPreferencesEditor PutInt(string key, int value) { lock (map) pending[key] = value; return this; }
		public ISharedPreferencesEditor PutLong(string key, long value) { lock (map) pending[key] = value; return this; }
		public bool Commit()
		{
			lock (map)
			{
				foreach (var p in pending) if (p.Value == null) map.Remove(p.Key); else map[p.Key] = p.Value;
				pending.Clear();
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				new XDocument(new XElement("map", map.Select(p => p.Value switch
				{
					int i => new XElement("int", new XAttribute("name", p.Key), new XAttribute("value", i)),
					long l => new XElement("long", new XAttribute("name", p.Key), new XAttribute("value", l)),
					bool b => new XElement("boolean", new XAttribute("name", p.Key), new XAttribute("value", b ? "true" : "false")),
					_ => new XElement("string", new XAttribute("name", p.Key), p.Value)
				}))).Save(file);
			}
			return true;
		}
	}
}
