// Stands in for Android.App: activities and their lifecycle, fragments and the fragment manager, dialogs, notifications and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Phone;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }
	[Flags] public enum PendingIntentFlags { UpdateCurrent = 134217728, Immutable = 67108864 }
	[Flags] public enum PopBackStackFlags { None = 0, Inclusive = 1 }
	public enum FragmentTransit { None = 0, FragmentFade = 4099 }
	public enum NotificationImportance { Default = 3, High = 4 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
	}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
	}

	public class Application : ContextWrapper { }
	public class Service : ContextWrapper { }

	public class Activity : ContextWrapper
	{
		internal readonly FrameLayout decor;
		internal int state; // 1 created, 2 started, 3 resumed
		internal bool finishing, backDown;
		internal Activity caller; internal Fragment callerFragment; internal int requestCode = -1;
		internal Result resultCode = Result.Canceled; internal Intent resultData;
		FragmentManager fm;

		public Activity() { decor = new FrameLayout(this); }
		public Application Application => Droid.Application;
		public Intent Intent { get; set; }
		public FragmentManager FragmentManager => fm ??= new FragmentManager(this, null);
		public LayoutInflater LayoutInflater => LayoutInflater.From(this);
		public IWindowManager WindowManager { get; } = new Window();
		/// <summary>
		/// Only stores the value, whereas Android would change the screen orientation.
		/// </summary>
		public ScreenOrientation RequestedOrientation { get; set; }
		sealed class Window : Java.Lang.Object, IWindowManager { public Display DefaultDisplay { get; } = new Display(); }

		public View FindViewById(int id) => decor.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => decor.FindViewById<T>(id);
		public void SetContentView(int layoutResID) { decor.RemoveAllViews(); LayoutInflater.Inflate(layoutResID, decor); }
		public void SetContentView(View view) { decor.RemoveAllViews(); decor.AddView(view); }
		public void RunOnUiThread(Action action) => Droid.RunOnUi(action);
		public void StartActivityForResult(Intent intent, int requestCode) => Droid.StartActivity(this, intent, requestCode, null);
		public void SetResult(Result resultCode) => SetResult(resultCode, null);
		public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
		public virtual void Finish()
		{
			if (finishing) return;
			finishing = true;
			Droid.Post(() => Droid.Finished(this));
		}

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
		public virtual void OnBackPressed()
		{
			if (fm != null && fm.BackStackEntryCount > 0) fm.Pop(null, false);
			else Finish();
		}
		public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back) backDown = true;
			return keyCode == Keycode.Back;
		}

		internal void Create() { OnCreate(null); state = 1; }
		internal void Start() { if (state >= 2) return; OnStart(); state = 2; fm?.Dispatch(2); }
		internal void Resume() { if (state >= 3) return; OnResume(); state = 3; fm?.Dispatch(3); }
		internal void Pause() { if (state < 3) return; fm?.Dispatch(2); OnPause(); state = 2; }
		internal void Stop() { if (state < 2) return; fm?.Dispatch(1); OnStop(); state = 1; }
		internal void Destroy() { Pause(); Stop(); fm?.Dispatch(0); OnDestroy(); state = 0; }
		internal void Deliver(int code, Result result, Intent data) => OnActivityResult(code, result, data);
		internal void Back()
		{
			backDown = false;
			OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
			if (backDown) OnBackPressed();
		}
		internal View Root => decor;
	}

	public class Fragment : Java.Lang.Object
	{
		internal FragmentManager fm, child;
		internal int containerId, state; // 1 created, 2 view, 3 started, 4 resumed
		public Activity Activity { get; internal set; }
		public Context Context => Activity;
		public Bundle Arguments { get; set; }
		public bool RetainInstance { get; set; }
		public View View { get; internal set; }
		public FragmentManager ChildFragmentManager => child ??= new FragmentManager(Activity, this);
		public Android.Content.Res.Resources Resources => Droid.Res;
		public string GetString(int resId) => Droid.Res.GetString(resId);
		public void StartActivity(Intent intent) => Droid.StartActivity(Activity, intent, -1, null);
		public void StartActivityForResult(Intent intent, int requestCode) => Droid.StartActivity(Activity, intent, requestCode, this);

		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnActivityCreated(Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
	}

	public class FragmentManager : Java.Lang.Object
	{
		public interface IBackStackEntry { string Name { get; } }
		sealed class Entry : Java.Lang.Object, IBackStackEntry
		{
			public string Name { get; set; }
			internal readonly List<(Fragment f, int cid, List<Fragment> removed)> ops = new List<(Fragment, int, List<Fragment>)>();
		}
		readonly Activity activity;
		readonly Fragment parent;
		internal readonly List<Fragment> added = new List<Fragment>();
		readonly List<Entry> stack = new List<Entry>();
		internal FragmentManager(Activity activity, Fragment parent) { this.activity = activity; this.parent = parent; }

		public int BackStackEntryCount => stack.Count;
		public IBackStackEntry GetBackStackEntryAt(int index) => stack[index];
		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
		public Fragment FindFragmentById(int id) => added.LastOrDefault(f => f.containerId == id) ?? added.LastOrDefault(f => f.View?.Id == id);
		public void PopBackStack() => Droid.Post(() => Pop(null, false));
		public void PopBackStack(string name, [GeneratedEnum] PopBackStackFlags flags) => Droid.Post(() => Pop(name, flags.HasFlag(PopBackStackFlags.Inclusive)));

		Activity Host => parent?.Activity ?? activity;
		// the lifecycle state the fragments follow: the activity's or the parent fragment's
		int Target => parent != null ? parent.state : activity.state == 0 ? 0 : activity.state + 1;

		internal void Execute(FragmentTransaction t)
		{
			Entry e = t.backStack ? new Entry { Name = t.name } : null;
			if (e != null) stack.Add(e);
			foreach (var (f, cid, replace) in t.ops)
			{
				var removed = new List<Fragment>();
				if (replace)
					foreach (var old in added.Where(o => o.containerId == cid).ToList())
					{
						removed.Add(old);
						Remove(old, e == null);
					}
				Add(f, cid);
				e?.ops.Add((f, cid, removed));
			}
		}
		internal void Pop(string name, bool inclusive)
		{
			if (stack.Count == 0) return;
			int to = stack.Count - 1;
			if (name != null || inclusive)
			{
				// An inclusive pop by name starts only at the last entry with that name. Android
				// also pops the adjacent entries below it that share the name.
				int i = name == null ? 0 : stack.FindLastIndex(s => s.Name == name);
				if (i < 0) return;
				to = inclusive ? i : i + 1;
			}
			while (stack.Count > to)
			{
				var e = stack[stack.Count - 1];
				stack.RemoveAt(stack.Count - 1);
				for (int k = e.ops.Count - 1; k >= 0; k--)
				{
					Remove(e.ops[k].f, true);
					foreach (var r in e.ops[k].removed) Add(r, e.ops[k].cid, false);
				}
			}
			// As on Android, what a pop brings back takes its state after the transactions posted with the pop, so a
			// fragment that a following replace removes again is not started in between.
			Droid.Post(() => { foreach (var f in added.ToList()) Move(f, Target); });
		}
		void Add(Fragment f, int cid, bool move = true)
		{
			f.fm = this; f.containerId = cid; f.Activity = Host;
			added.Add(f);
			if (move) Move(f, Target);
		}
		void Remove(Fragment f, bool destroy)
		{
			added.Remove(f);
			Move(f, destroy ? 0 : 1);
			if (destroy) { f.Activity = null; f.fm = null; }
		}
		internal void Dispatch(int s) { foreach (var f in added.ToList()) Move(f, parent != null ? s : s == 0 ? 0 : s + 1); }
		void Move(Fragment f, int to)
		{
			if (f.state < 1 && to >= 1) { f.OnCreate(null); f.state = 1; }
			if (f.state < 2 && to >= 2)
			{
				var container = (parent != null ? parent.View : activity.Root)?.FindViewById<ViewGroup>(f.containerId)
					?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + f.containerId.ToString("x") + " for fragment " + f.GetType().Name);
				f.View = f.OnCreateView(LayoutInflater.From(Host), container, null);
				if (f.View != null) container.AddView(f.View);
				f.state = 2;
				f.OnActivityCreated(null);
			}
			if (f.state < 3 && to >= 3) { f.OnStart(); f.state = 3; f.child?.Dispatch(3); }
			if (f.state < 4 && to >= 4) { f.OnResume(); f.state = 4; f.child?.Dispatch(4); }
			if (f.state > 3 && to <= 3) { f.child?.Dispatch(3); f.OnPause(); f.state = 3; }
			if (f.state > 2 && to <= 2) { f.child?.Dispatch(2); f.OnStop(); f.state = 2; }
			if (f.state > 1 && to <= 1)
			{
				f.child?.Dispatch(1);
				f.OnDestroyView();
				(f.View?.Parent as ViewGroup)?.RemoveView(f.View);
				f.View = null;
				f.state = 1;
			}
			if (f.state > 0 && to <= 0) { f.child?.Dispatch(0); f.OnDestroy(); f.state = 0; }
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager fm;
		internal readonly List<(Fragment f, int cid, bool replace)> ops = new List<(Fragment, int, bool)>();
		internal bool backStack; internal string name;
		internal FragmentTransaction(FragmentManager fm) { this.fm = fm; }
		public FragmentTransaction Add(int containerViewId, Fragment fragment) { ops.Add((fragment, containerViewId, false)); return this; }
		public FragmentTransaction Replace(int containerViewId, Fragment fragment) { ops.Add((fragment, containerViewId, true)); return this; }
		public FragmentTransaction AddToBackStack(string name) { backStack = true; this.name = name; return this; }
		public bool IsAddToBackStackAllowed => true;
		/// <summary>
		/// These two only return the transaction, so the animations and transitions are dropped,
		/// whereas Android plays them when the fragments change.
		/// </summary>
		public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;
		public FragmentTransaction SetTransition([GeneratedEnum] FragmentTransit transit) => this;
		/// <summary>
		/// Always returns 0, whereas Android returns the back stack entry's id after AddToBackStack
		/// and a negative number otherwise.
		/// </summary>
		public int Commit() { Droid.Post(() => fm.Execute(this)); return 0; }
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal readonly FrameLayout content;
		internal bool created, cancelable = true;
		internal string title;
		public Dialog(Context context) { Context = context; content = new FrameLayout(context); }
		public Context Context { get; }
		public bool IsShowing => Droid.Dialogs.Contains(this);
		public event EventHandler ShowEvent;
		public event EventHandler CancelEvent;
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		public void SetContentView(int layoutResID) { content.RemoveAllViews(); LayoutInflater.From(Context).Inflate(layoutResID, content); }
		public void SetContentView(View view) { content.RemoveAllViews(); content.AddView(view); }
		public View FindViewById(int id) => Create().content.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		public virtual void SetTitle(string title) => this.title = title;
		public void SetCancelable(bool flag) => cancelable = flag;
		/// <summary>
		/// Does nothing here, whereas on Android it decides whether a touch outside the dialog
		/// cancels it.
		/// </summary>
		public void SetCanceledOnTouchOutside(bool cancel) { }
		internal Dialog Create()
		{
			if (!created) { created = true; OnCreate(null); }
			return this;
		}
		public void Show()
		{
			Create();
			if (IsShowing) return;
			Droid.Dialogs.Add(this);
			ShowEvent?.Invoke(this, EventArgs.Empty);
		}
		public void Dismiss()
		{
			Droid.Dialogs.Remove(this);
		}
		public void Cancel()
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}
		internal View Root => content;
	}

	public class AlertDialog : Dialog
	{
		internal string message;
		internal string[] items;
		internal EventHandler<DialogClickEventArgs> itemsHandler;
		internal View view;
		internal readonly SortedDictionary<int, Button> buttons = new SortedDictionary<int, Button>();
		protected AlertDialog(Context context) : base(context) { }
		// as on Android, a button the dialog was not given is there but hidden
		public Button GetButton(int whichButton) => !created ? null : buttons.TryGetValue(whichButton, out var b) ? b
			: whichButton >= -3 && whichButton <= -1 ? buttons[whichButton] = new Button(Context) { Visibility = ViewStates.Gone } : null;
		public void SetMessage(string message) => this.message = message;
		internal void Item(int which)
		{
			itemsHandler?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}
		internal sealed class Click : Java.Lang.Object, View.IOnClickListener
		{
			internal AlertDialog d; internal int which; internal EventHandler<DialogClickEventArgs> h; internal IDialogInterfaceOnClickListener l;
			public void OnClick(View v)
			{
				h?.Invoke(d, new DialogClickEventArgs(which));
				l?.OnClick(d, which);
				d.Dismiss();
			}
		}

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			string title, message; string[] items; EventHandler<DialogClickEventArgs> itemsHandler; View view; bool cancelable = true;
			readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> h, IDialogInterfaceOnClickListener l)> buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>, IDialogInterfaceOnClickListener)>();
			public Builder(Context context) { this.context = context; }
			public Builder SetTitle(int titleId) => SetTitle(Droid.Res.GetString(titleId));
			public Builder SetTitle(string title) { this.title = title; return this; }
			public Builder SetMessage(int messageId) => SetMessage(Droid.Res.GetString(messageId));
			public Builder SetMessage(string message) { this.message = message; return this; }
			/// <summary>
			/// The icon is dropped, whereas Android shows it beside the title.
			/// </summary>
			public Builder SetIcon(int iconId) => this;
			public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
			public Builder SetView(View view) { this.view = view; return this; }
			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { this.items = items; itemsHandler = handler; return this; }
			Builder Button(int which, string text, EventHandler<DialogClickEventArgs> h, IDialogInterfaceOnClickListener l) { buttons[which] = (text, h, l); return this; }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(-1, Droid.Res.GetString(textId), handler, null);
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-1, text, handler, null);
			public Builder SetPositiveButton(int textId, IDialogInterfaceOnClickListener listener) => Button(-1, Droid.Res.GetString(textId), null, listener);
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(-2, Droid.Res.GetString(textId), handler, null);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-2, text, handler, null);
			public Builder SetNegativeButton(int textId, IDialogInterfaceOnClickListener listener) => Button(-2, Droid.Res.GetString(textId), null, listener);
			public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(-3, Droid.Res.GetString(textId), handler, null);
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-3, text, handler, null);
			public AlertDialog Create()
			{
				var d = new AlertDialog(context) { title = title, message = message, items = items, itemsHandler = itemsHandler, view = view, cancelable = cancelable };
				foreach (var b in buttons)
				{
					var button = new Button(context) { Text = b.Value.text };
					button.SetOnClickListener(new Click { d = d, which = b.Key, h = b.Value.h, l = b.Value.l });
					d.buttons[b.Key] = button;
				}
				if (view != null) d.content.AddView(view);
				return d;
			}
			public AlertDialog Show()
			{
				var d = Create();
				d.Show();
				return d;
			}
		}
	}
	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }
	}

	public class PendingIntent : Java.Lang.Object
	{
		internal Intent intent;
		/// <summary>
		/// Keeps only the intent and ignores requestCode and flags, so each call gives a new
		/// object; on Android, matching calls share one pending intent and UpdateCurrent updates
		/// it.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent { intent = intent };
	}
	public class Notification : Java.Lang.Object
	{
		internal string title, text;
		internal Intent open;
	}
	public class NotificationChannel : Java.Lang.Object
	{
		/// <summary>
		/// The id, name and importance are dropped, and CreateNotificationChannel does nothing,
		/// whereas Android registers the channel with the system.
		/// </summary>
		public NotificationChannel(string id, string name, [GeneratedEnum] NotificationImportance importance) { }
		public string Description { get; set; }
	}
	public class NotificationManager : Java.Lang.Object
	{
		public void CreateNotificationChannel(NotificationChannel channel) { }
	}
}
