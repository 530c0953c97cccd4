// Stands in for the Android head's Xamarin.Forms platform services: the phone's UI queue, its clock and timers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPhone
{
	// The phone's UI thread: one queue of posted work and timers due on the phone's clock (real time plus what `wait` skips).
	public class UiQueue : SynchronizationContext
	{
		readonly Queue<Action> work = new Queue<Action>();
		readonly List<(TimeSpan due, TimeSpan every, Func<bool> tick)> timers = new List<(TimeSpan, TimeSpan, Func<bool>)>();
		readonly Stopwatch clock = Stopwatch.StartNew();
		TimeSpan skipped;
		bool busy, stop;
		public readonly Thread Thread;
		public Action AfterEach;
		public Action<Exception> OnError;

		public UiQueue()
		{
			Thread = new Thread(Loop) { IsBackground = true, Name = "phone UI" };
			Thread.Start();
		}

		public TimeSpan Now { get { lock (work) return clock.Elapsed + skipped; } }

		public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (Thread.CurrentThread == Thread) d(state);
			else { var done = new ManualResetEventSlim(); Post(() => { try { d(state); } finally { done.Set(); } }); done.Wait(); }
		}

		public void Post(Action a) { lock (work) { work.Enqueue(a); Monitor.PulseAll(work); } }

		public void StartTimer(TimeSpan every, Func<bool> tick) { lock (work) { timers.Add((Now + every, every, tick)); Monitor.PulseAll(work); } }

		public bool Idle { get { lock (work) return work.Count == 0 && !busy; } }

		// Moves the clock on to `until`, stopping at each timer due on the way so that it runs at its time.
		public bool Skip(TimeSpan until)
		{
			lock (work)
			{
				TimeSpan next = until;
				foreach (var t in timers) if (t.due < next) next = t.due;
				if (next > Now) skipped += next - Now;
				Monitor.PulseAll(work);
				return next < until;
			}
		}

		public void Stop() { lock (work) { stop = true; Monitor.PulseAll(work); } }

		void Loop()
		{
			SetSynchronizationContext(this);
			while (true)
			{
				Action a = null;
				lock (work)
				{
					while (a == null)
					{
						if (stop) return;
						var now = Now;
						int i = timers.FindIndex(t => t.due <= now);
						if (work.Count > 0) a = work.Dequeue();
						else if (i >= 0)
						{
							var t = timers[i];
							timers.RemoveAt(i);
							a = () => { if (t.tick()) lock (work) timers.Add((Now + t.every, t.every, t.tick)); };
						}
						else
						{
							TimeSpan wait = TimeSpan.FromMilliseconds(200);
							foreach (var t in timers) if (t.due - now < wait) wait = t.due - now;
							Monitor.Wait(work, wait < TimeSpan.Zero ? TimeSpan.Zero : wait);
						}
					}
					busy = true;
				}
				try { a(); AfterEach?.Invoke(); }
				catch (Exception e) { OnError?.Invoke(e); }
				lock (work) busy = false;
			}
		}
	}

	// Counts the HTTP requests in flight (the app's HttpClients report them to the runtime's diagnostic listener).
	class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
	{
		public static int InFlight;
		static HttpWatch watch;

		public static void Start()
		{
			if (watch == null) DiagnosticListener.AllListeners.Subscribe(watch = new HttpWatch());
		}

		public void OnNext(DiagnosticListener l)
		{
			if (l.Name == "HttpHandlerDiagnosticListener")
				l.Subscribe(this, n => n == "System.Net.Http.Request" || n == "System.Net.Http.Response");
		}

		public void OnNext(KeyValuePair<string, object> e)
		{
			if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref InFlight);
			else if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref InFlight);
		}

		public void OnCompleted() { }
		public void OnError(Exception error) { }
	}

	class PlatformServices : IPlatformServices
	{
		public static UiQueue Ui;
		public static Action Quit;

		class NoTicker : Ticker
		{
			/// <summary>
			/// The ticker never starts, so Forms animations get no frames here, unlike Android,
			/// whose ticker fires on each display frame.
			/// </summary>
			protected override void EnableTimer() { }
			protected override void DisableTimer() { }
		}

		public bool IsInvokeRequired => Thread.CurrentThread != Ui.Thread;
		public string RuntimePlatform => Device.Android;
		/// <summary>
		/// Always Light here, whereas Android follows the system's dark-theme setting.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;
		public void BeginInvokeOnMainThread(Action action) => Ui.Post(action);
		public void StartTimer(TimeSpan interval, Func<bool> callback) => Ui.StartTimer(interval, callback);
		public Ticker CreateTicker() => new NoTicker();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
		public string GetMD5Hash(string input) => GetHash(input);
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, _ => 16 };
		public Color GetNamedColor(string name) => Color.Default;
		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await new HttpClient().GetStreamAsync(uri, cancellationToken);
		/// <summary>
		/// Files go under XDG_DATA_HOME, or the working folder when it is unset, rather than into
		/// Android's per-app isolated storage.
		/// </summary>
		public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
		/// <summary>
		/// Only written to the error stream here, whereas Android hands the URI to another app to
		/// open.
		/// </summary>
		public void OpenUriAction(Uri uri) => Console.Error.WriteLine("[phone] open " + uri);
		public void QuitApplication() => Quit?.Invoke();
		/// <summary>
		/// Every view measures 100 by 20 whatever its content and constraints, where Android
		/// measures the native control.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
	}

	// The app's own store (image cache) in the phone's data folder.
	class Store : IIsolatedStorageFile
	{
		static string At(string path) => Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME") ?? ".", "store", path);
		public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(At(path)));
		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(At(path)));
		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(At(path)));
		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult((DateTimeOffset)File.GetLastWriteTime(At(path)));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(At(path), mode, access, share));
	}

	class SystemResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}
}
