// Plays the phone for 002: runs the app on its own UI thread, takes the commands of a user and shows the screen as text.
using System;
using System.Collections;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Plugin.Connectivity;
using Prism;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPhone
{
	public partial class Phone : IDisposable
	{
		readonly UiQueue ui = new UiQueue();
		List<Page> shown = new List<Page>();
		bool closed;
		// The phone's own screens over the app (a sign-in sheet, a context menu).
		public readonly List<Page> Overlays = new List<Page>();

		// Starts the API stand-in and the app, with the phone's data (settings, database, the API's data) in dataDir, the phone set to the culture.
		public static Phone Start(string dataDir, string culture = "en-US")
		{
			Directory.CreateDirectory(dataDir);
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(culture);
			HttpWatch.Start();
			MyCarApi.ApiServer.StopAsync().GetAwaiter().GetResult();
			var address = MyCarApi.ApiServer.StartAsync(0, Path.Combine(dataDir, "api.json")).GetAwaiter().GetResult();
			var phone = new Phone();
			phone.Launch(Path.GetFullPath(dataDir), address);
			return phone;
		}

		Phone()
		{
			ui.AfterEach = Appearing;
			ui.OnError = e => Console.Error.WriteLine("[phone] " + e);
			PlatformServices.Ui = ui;
			PlatformServices.Quit = () => closed = true;
			UserDialogs.Instance = new UserDialogsImpl();
			PopupNavigation.Instance.PopAllAsync();
			((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = true;
			OnUi(() =>
			{
				Device.PlatformServices = new PlatformServices();
				Device.SetIdiom(TargetIdiom.Phone);
				DependencyService.Register<ISystemResourcesProvider, SystemResources>();
			});
		}

		public string Do(string command)
		{
			var words = (command ?? "").Trim().Split(' ', 2);
			string rest = words.Length > 1 ? words[1].Trim() : "", error = null;
			switch (words[0])
			{
				case "": break;
				case "quit": Dispose(); return "";
				case "wait" when double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var s): Wait(TimeSpan.FromSeconds(s)); break;
				case "net": OnUi(() => ((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = rest == "on"); break;
				case "back": OnUi(Back); break;
				case "tap": case "hold": case "type": case "item": error = Act(words[0], rest); break;
				default: error = "commands: tap X, hold X, type X text, item X n, back, wait s, net on|off, quit"; break;
			}
			return (error != null ? "? " + error + "\n" : "") + Screen();
		}

		public string Screen()
		{
			string text = null;
			ui.Send(_ => text = closed ? "(the app is closed)\n" : new Screen(Overlays).ToString(), null);
			return text;
		}

		public void Dispose() => ui.Stop();

		void OnUi(Action a)
		{
			ui.Post(a);
			Settle();
		}

		// Until the UI queue is empty and no request is in flight (for a few seconds at most).
		void Settle()
		{
			var all = Stopwatch.StartNew();
			var quiet = Stopwatch.StartNew();
			while (all.ElapsedMilliseconds < 5000)
			{
				if (!ui.Idle || HttpWatch.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0) quiet.Restart();
				else if (quiet.ElapsedMilliseconds >= 100) return;
				Thread.Sleep(5);
			}
		}

		void Wait(TimeSpan time)
		{
			var until = ui.Now + time;
			while (ui.Skip(until)) Settle();
			Settle();
		}

		// Pages that become or stop being seen get Appearing / Disappearing, as the platform renderers send them.
		void Appearing()
		{
			var now = new List<Page>();
			var main = Application.Current?.MainPage;
			if (main != null) Visible(main.Navigation.ModalStack.LastOrDefault() ?? main, now);
			foreach (var popup in PopupNavigation.Instance.PopupStack) Visible(popup, now);
			var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
			var come = now.Where(p => !shown.Contains(p)).ToList();
			shown = now;
			foreach (var page in gone) page.SendDisappearing();
			foreach (var page in come) page.SendAppearing();
		}

		static void Visible(Page page, List<Page> into)
		{
			into.Add(page);
			if (page is MasterDetailPage md && md.Detail != null) Visible(md.Detail, into);
			else if (page is IPageContainer<Page> container && container.CurrentPage != null) Visible(container.CurrentPage, into);
		}

		// The phone's back: closes the menu, a popup or a sheet; else Prism goes back with "Back", as the platform head hands it;
		// on the root page nothing is left to go back to, so once the page agrees the app closes.
		async void Back()
		{
			if (Overlays.Count > 0) { Overlays.RemoveAt(Overlays.Count - 1); return; }
			var main = Application.Current.MainPage;
			if (((UserDialogsImpl)UserDialogs.Instance).Open.Count > 0) return;
			if (main is MasterDetailPage md && md.IsPresented) { md.IsPresented = false; return; }
			var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
			var page = (Page)popup ?? PageNavigationService.CurrentPage();
			var nav = (PageNavigationService)((PrismApplicationBase)Application.Current).Container.Resolve(typeof(INavigationService));
			nav.Page = page;
			var back = new NavigationParameters { { "Back", true } };
			if (popup != null)
				await nav.GoBackAsync();
			else if (main.Navigation.ModalStack.Count > 0 || page.Parent is NavigationPage np && np.Navigation.NavigationStack.Count > 1)
				await nav.GoBackAsync(back);
			else if (!(page.BindingContext is IConfirmNavigationAsync confirm) || await confirm.CanNavigateAsync(back))
				closed = true;
		}

		string Act(string verb, string rest)
		{
			string what = rest, arg = null, error = null;
			int i = verb == "type" ? rest.IndexOf(' ') : verb == "item" ? rest.LastIndexOf(' ') : -1;
			if (i > 0) { what = rest.Substring(0, i); arg = rest.Substring(i + 1); }
			ui.Send(_ =>
			{
				var line = closed ? null : new Screen(Overlays).Find(what);
				error = line == null ? "nothing to " + verb + ": " + what
					: verb == "tap" ? Tap(line) : verb == "hold" ? Hold(line) : verb == "type" ? Type(line, arg ?? "") : int.TryParse(arg, out var n) ? Item(line, n) : "item X n: n is a number";
			}, null);
			Settle();
			return error;
		}

		static string Tap(Line line)
		{
			switch (line.Target)
			{
				case Action action: action(); return null;
				case MenuItem menu: ((IMenuItemController)menu).Activate(); return null;
				case DataFormItem _: return FormsPhone.Screen.Edit(line, null);
			}
			for (var e = line.Target as Element; e != null && e != line.List && !(e is Page); e = e.Parent)
			{
				if (e is VisualElement ve && !ve.IsEnabled) return "disabled";
				switch (e)
				{
					case Cell cell: ((ListView)line.List).NotifyRowTapped(line.Index, cell); return null;
					case Button b: b.SendClicked(); return null;
					case ImageButton ib: ib.SendClicked(); return null;
					case Switch s: s.IsToggled = !s.IsToggled; return null;
					case CheckBox c: c.IsChecked = !c.IsChecked; return null;
					case InputView iv: iv.Focus(); return null;
				}
				var taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
				if (taps?.Count > 0) { taps.ForEach(t => t.SendTapped((View)e)); return null; }
				// Controls of outside libraries: a check box or radio button checks, a button runs its command.
				var check = e.GetType().GetProperty("IsChecked");
				if (check?.PropertyType == typeof(bool)) { check.SetValue(e, e.GetType().Name.Contains("Radio") || !(bool)check.GetValue(e)); return null; }
				if (e.GetType().GetProperty("Command")?.GetValue(e) is ICommand command)
				{
					command.Execute(e.GetType().GetProperty("CommandParameter")?.GetValue(e));
					return null;
				}
			}
			return line.Index >= 0 ? Row(line.List, line.Index, "ItemTapped") : "nothing happens";
		}

		// A long press: a list row's context actions open as a menu of the phone's.
		string Hold(Line line)
		{
			if (line.List is SfListView) return Row(line.List, line.Index, "ItemHolding");
			var cell = line.Target as Cell ?? (line.List as ListView)?.TemplatedItems[line.Index];
			if (cell == null || cell.ContextActions.Count == 0) return "nothing happens";
			var menu = new StackLayout();
			var sheet = new ContentPage { Title = "Menu", Content = menu };
			foreach (var action in cell.ContextActions)
				menu.Children.Add(new Button { Text = action.Text, Command = new Command(() => { Overlays.Remove(sheet); ((IMenuItemController)action).Activate(); }) });
			Overlays.Add(sheet);
			return null;
		}

		static string Type(Line line, string text)
		{
			switch (line.Target)
			{
				case InputView iv: iv.Text = text; return null;
				case DatePicker dp: dp.Date = DateTime.Parse(text); return null;
				case TimePicker tp: tp.Time = TimeSpan.Parse(text); return null;
				case DataFormItem _: return FormsPhone.Screen.Edit(line, text);
			}
			var property = line.Target?.GetType().GetProperty("Text");
			if (property?.PropertyType != typeof(string) || !property.CanWrite) return "cannot type into " + line.Type;
			property.SetValue(line.Target, text);
			return null;
		}

		static string Item(Line line, int n)
		{
			switch (line.Target)
			{
				case Picker picker: picker.SelectedIndex = n; return null;
				case ListView lv: lv.NotifyRowTapped(n, lv.TemplatedItems[n]); return null;
				case SfListView sf: return Row(sf, n, "ItemTapped");
				case DataFormItem item:
					var source = (item as DataFormPickerItem)?.ItemsSource ?? (item as DataFormDropDownItem)?.ItemsSource;
					return source == null ? "not a list" : FormsPhone.Screen.Edit(line, source.Cast<object>().ElementAt(n).ToString());
			}
			return "not a list";
		}

		// A touch on a row of a list: the list raises its event with the row's item, as its renderer does.
		static string Row(View list, int n, string evt)
		{
			if (list is ListView lv) { lv.NotifyRowTapped(n, lv.TemplatedItems[n]); return null; }
			var sf = (SfListView)list;
			return evt == "ItemTapped" && sf.RaiseItemTapped(sf.DataSource.DisplayItems[n]) ? null : "nothing happens";
		}
	}
}
