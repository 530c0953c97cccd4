// Stands in for the phone itself: reads commands (tap (also a link in a text), hold, type (also a date or a time), done, item, back, wait, scan, push, drag, picture, net, quit) and prints the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Maps;
using Android.Views;
using Android.Widget;

namespace Android.Phone
{
	public sealed class Phone
	{
		Phone() { }

		// runs the app's launcher activity; preferences and files go to dataDir
		public static Phone Start(Assembly app, string dataDir)
		{
			Droid.Reset(app, dataDir);
			var launcher = app.GetTypes().First(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			// The launch intent carries only the MAIN action, without the LAUNCHER category a real
			// home screen adds.
			Droid.Turn(() => Droid.StartActivity(Droid.Application, new Android.Content.Intent(Droid.Application, launcher) { Action = "android.intent.action.MAIN" }, -1, null), 250, 3000);
			return new Phone();
		}

		// the console: one command a line from input, the screen after each on output
		public static void Run(Assembly app, string dataDir, TextReader input, TextWriter output)
		{
			var phone = Start(app, dataDir);
			output.WriteLine(phone.Screen());
			string line;
			while ((line = input.ReadLine()) != null && line.Trim() != "quit")
				if (line.Trim() != "")
				{
					output.WriteLine("> " + line.Trim());
					output.WriteLine(phone.Do(line.Trim()));
				}
		}

		public string Do(string command)
		{
			var sp = command.IndexOf(' ');
			string verb = sp < 0 ? command : command.Substring(0, sp), arg = sp < 0 ? "" : command.Substring(sp + 1).Trim();
			int quiet = verb == "wait" && double.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s) ? (int)(s * 1000) : 250;
			Droid.Turn(() =>
			{
				switch (verb)
				{
					case "tap": Tap(arg); break;
					case "hold": Hold(arg); break;
					case "type": Type(arg); break;
					case "done": if (Find(arg) is TextView t) t.Done(); else Droid.Note("No text field: " + arg); break;
					case "item": Item(arg); break;
					case "back": Back(); break;
					case "wait": break;
					case "scan": Scan(arg); break;
					case "push": Push(arg); break;
					case "drag": Drag(arg); break;
					case "net": Droid.Offline = arg == "off"; break;
					// Every pick gives back the same fixed media URI, whereas a real picker
					// returns whichever image the user chose.
					case "picture": Droid.Picture = new Android.Content.Intent { Data = Android.Net.Uri.Parse("content://media/external/images/media/1") }; break;
					case "screen": break;
					default: Droid.Note("Commands: tap X | hold X | type X text | done X | item X n | back | wait s | scan text | push title|text | drag n lat,lon | picture | net off|on | quit"); break;
				}
			}, quiet, System.Math.Max(quiet, 5000));
			return Screen();
		}

		// the windows the user can touch: the top dialog, or the activity when none is shown; popups over them
		static IEnumerable<View> Touchable()
		{
			foreach (var p in Droid.Popups.AsEnumerable().Reverse()) if (p.ContentView != null) yield return p.ContentView;
			var d = Droid.Dialogs.LastOrDefault();
			if (d != null) yield return d.Root;
			else if (Droid.Top != null) yield return Droid.Top.Root;
		}
		static IEnumerable<View> All(View v)
		{
			if (v.Visibility != ViewStates.Visible) yield break;
			yield return v;
			if (v is Spinner) yield break;
			var kids = v is AndroidX.ViewPager.Widget.ViewPager vp ? new[] { vp.Page }.Where(p => p != null) : v is ViewGroup g ? g.children.ToList() : Enumerable.Empty<View>();
			foreach (var c in kids)
				foreach (var x in All(c)) yield return x;
		}
		static View Find(string x)
		{
			var views = Touchable().SelectMany(All).ToList();
			if (Droid.Dialogs.LastOrDefault() is AlertDialog ad)
				views.AddRange(ad.buttons.Values.Reverse());
			return views.FirstOrDefault(v => Droid.Res.IdName(v.Id) == x)
				?? views.FirstOrDefault(v => v is TextView t && t.Text.Trim() == x)
				?? views.FirstOrDefault(v => v is TextView t && (t.Hint == x || t.Text.Trim().Equals(x, StringComparison.OrdinalIgnoreCase)))
				?? views.FirstOrDefault(v => v is ImageView i && i.Clickable && i.Drawable?.ToString() == x);
		}

		static void Tap(string x)
		{
			var v = Find(x);
			if (v == null)
			{
				if (Droid.Dialogs.LastOrDefault() is AlertDialog ad && ad.items != null && Array.IndexOf(ad.items, x) is int i && i >= 0) { ad.Item(i); return; }
				var m = Touchable().SelectMany(All).OfType<MapSurface>().SelectMany(s => s.map.markers.Select(k => (s.map, k))).FirstOrDefault(p => p.k.Title == x || string.IsNullOrEmpty(p.k.Title) && p.k.icon == x);
				if (m.k != null) { m.map.Click(m.k); return; }
				// a notification by its title opens what it was given to open, and goes away
				var n = Droid.Notifications.FirstOrDefault(p => p.Value.StartsWith(x + ": "));
				// The notification goes away on every tap here, whereas Android removes a tapped
				// notification only when it was built to auto-cancel.
				if (n.Value != null && Droid.NotificationIntents.GetValueOrDefault(n.Key) is Android.Content.Intent open) { Droid.Notifications.Remove(n.Key); Droid.StartActivity(Droid.Application, open, -1, null); return; }
				// a link: the clickable span over that text, in a text view with a link movement method
				foreach (var t in Touchable().SelectMany(All).OfType<TextView>().Where(t => t.MovementMethod is Android.Text.Method.LinkMovementMethod))
					if (t.TextFormatted is Android.Text.SpannableString ss && ss.spans.FirstOrDefault(p => p.what is Android.Text.Style.ClickableSpan && t.Text.Substring(p.start, p.end - p.start) == x).what is Android.Text.Style.ClickableSpan link) { link.OnClick(t); return; }
				Droid.Note("Not on screen: " + x);
				return;
			}
			for (var u = v; u != null; u = u.parent)
			{
				if (u.Clickable) { if (u.Enabled && !Touch(u)) u.PerformClick(); return; }
				if (u.parent is AdapterView av && !(av is Spinner)) { av.ItemClicked(av.IndexOfChild(u)); return; }
			}
			Droid.Note("Nothing happens on tapping " + x);
		}
		// a tap is a press and a release that the view's touch listener sees first; one that takes either keeps the click from happening
		static bool Touch(View v)
		{
			if (v.touchListener == null) return false;
			// Both events are built with only their action set, unlike the MotionEvents Android
			// delivers, which also carry a position and a time.
			bool down = v.touchListener.OnTouch(v, new MotionEvent { Action = MotionEventActions.Down });
			return v.touchListener.OnTouch(v, new MotionEvent { Action = MotionEventActions.Up }) | down;
		}
		static void Hold(string x)
		{
			for (var u = Find(x); u != null; u = u.parent)
				if (u.longClickListener != null) { u.PerformLongClick(); return; }
			Droid.Note("Nothing happens on holding " + x);
		}
		static void Type(string arg)
		{
			// the field by id, text or hint, which may hold spaces: the shortest start of the line that names one
			int first = arg.IndexOf(' '), sp = first;
			while (sp >= 0 && Find(arg.Substring(0, sp)) == null) sp = arg.IndexOf(' ', sp + 1);
			if (sp < 0) sp = first;
			string x = sp < 0 ? arg : arg.Substring(0, sp), text = sp < 0 ? "" : arg.Substring(sp + 1);
			var v = Find(x);
			if (v is TextView t && t.Enabled) t.Type(text);
			else if (v is DatePicker d) d.DateTime = DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture); // picks yyyy-MM-dd
			else if (v is TimePicker tp && TimeSpan.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, out var time)) // picks HH:mm
			{
				tp.CurrentHour = new Java.Lang.Integer(time.Hours);
				tp.CurrentMinute = new Java.Lang.Integer(time.Minutes);
			}
			else Droid.Note("No text field: " + x);
		}
		static void Item(string arg)
		{
			var sp = arg.LastIndexOf(' ');
			string x = arg.Substring(0, System.Math.Max(sp, 0));
			int n = int.Parse(arg.Substring(sp + 1));
			var v = Find(x);
			switch (v)
			{
				case Spinner s: s.SetSelection(n); break;
				case AdapterView a: a.ItemClicked(n); break;
				case AndroidX.ViewPager.Widget.ViewPager p: p.CurrentItem = n; break;
				case RadioGroup g: g.children.OfType<RadioButton>().ElementAt(n).PerformClick(); break;
				default:
					if (Droid.Dialogs.LastOrDefault() is AlertDialog d && d.items != null) d.Item(n);
					else Droid.Note("No list: " + x);
					break;
			}
		}
		static void Back()
		{
			var d = Droid.Dialogs.LastOrDefault();
			if (Droid.Popups.Count > 0) Droid.Popups.Last().Dismiss();
			else if (d != null) { if (d.cancelable) d.Cancel(); }
			else Droid.Top?.Back();
		}
		// drags the n-th marker shown on the map to lat,lon
		static void Drag(string arg)
		{
			var p = arg.Split(' ', ',');
			var map = Touchable().SelectMany(All).OfType<MapSurface>().FirstOrDefault()?.map;
			var k = map?.markers.Where(m => m.Visible).ElementAtOrDefault(int.Parse(p[0]));
			if (k == null || !k.draggable) { Droid.Note("No marker to drag: " + p[0]); return; }
			var c = System.Globalization.CultureInfo.InvariantCulture;
			map.Drag(k, new Android.Gms.Maps.Model.LatLng(double.Parse(p[1], c), double.Parse(p[2], c)));
		}
		static void Scan(string text)
		{
			var s = Droid.Scanner;
			if (s == null) { Droid.Note("The camera is not scanning"); return; }
			// The result carries only the text and the QR format, with null raw bytes and result
			// points, unlike a real ZXing decode.
			Task.Run(() => s.callback(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE))).Wait();
		}
		static void Push(string arg)
		{
			var p = arg.Split('|');
			var type = Droid.App.GetTypes().FirstOrDefault(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t)
				&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
			if (type == null) { Droid.Note("No messaging service"); return; }
			var svc = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(type);
			Task.Run(() => svc.OnMessageReceived(new Firebase.Messaging.RemoteMessage(p[0], p.Length > 1 ? p[1] : ""))).Wait();
		}

		public string Screen()
		{
			var sb = new StringBuilder();
			var top = Droid.Top;
			sb.AppendLine("== " + (top == null ? "(closed)" : top.GetType().Name) + " ==");
			if (top != null) Tree(sb, top.Root, 0);
			foreach (var d in Droid.Dialogs.ToList())
			{
				var ad = d as AlertDialog;
				sb.AppendLine("-- dialog" + (d.title != null ? ": " + d.title : "") + " --");
				if (ad?.message != null) sb.AppendLine("  " + ad.message.Replace("\n", " / "));
				for (int i = 0; ad?.items != null && i < ad.items.Length; i++) sb.AppendLine("  [" + i + "] " + ad.items[i]);
				Tree(sb, d.Root, 1);
				if (ad != null && ad.buttons.Count > 0) sb.AppendLine("  " + string.Join(" ", ad.buttons.Values.Reverse().Where(b => b.Visibility == ViewStates.Visible).Select(b => "[" + b.Text + "]" + (b.Enabled ? "" : "(disabled)"))));
			}
			foreach (var p in Droid.Popups.ToList())
			{
				sb.AppendLine("-- popup --");
				if (p.ContentView != null) Tree(sb, p.ContentView, 1);
			}
			if (Droid.Scanner != null) sb.AppendLine("-- camera scanning" + (Droid.Scanner.TopText != null ? ": " + Droid.Scanner.TopText : "") + " --");
			lock (Droid.Notes)
			{
				foreach (var n in Droid.Notifications) sb.AppendLine("-- notification " + n.Key + ": " + n.Value);
				foreach (var n in Droid.Notes) sb.AppendLine("** " + n);
				Droid.Notes.Clear();
			}
			return sb.ToString();
		}
		static void Tree(StringBuilder sb, View v, int depth)
		{
			if (v.Visibility != ViewStates.Visible) return;
			var line = Line(v);
			if (line != null) { sb.Append(' ', depth * 2).AppendLine(line); depth++; }
			switch (v)
			{
				case Spinner s:
					var items = new List<string>();
					for (int i = 0; i < s.Count; i++)
						try { items.Add(Text(s.raw.GetDropDownView(i, null, s))); }
						catch (Exception e) { items.Add("(" + e.GetType().Name + ")"); }
					if (items.Count > 0) sb.Append(' ', depth * 2).AppendLine("options: " + string.Join(" | ", items));
					return;
				case AdapterView a:
					for (int i = 0; i < a.ChildCount; i++)
					{
						sb.Append(' ', depth * 2).AppendLine("[" + i + "]" + (a is AbsListView l && l.ChoiceMode == ChoiceMode.Multiple ? (l.CheckedItemPositions.Get(i) ? " [x]" : " [ ]") : ""));
						Tree(sb, a.GetChildAt(i), depth + 1);
					}
					return;
				case AndroidX.ViewPager.Widget.ViewPager p:
					if (p.Page != null) Tree(sb, p.Page, depth);
					return;
				case MapSurface m:
					var map = m.map;
					foreach (var k in map.markers.Where(k => k.Visible)) sb.Append(' ', depth * 2).AppendLine("marker \"" + k.Title + "\" " + k.Position + (k.Snippet != null ? " " + k.Snippet : "") + (string.IsNullOrEmpty(k.Title) ? " icon: " + k.icon : ""));
					foreach (var l in map.lines.Where(l => l.Visible)) sb.Append(' ', depth * 2).AppendLine("line of " + l.Points.Count + " points" + (l.Points.Count > 0 ? " " + l.Points[0] + " .. " + l.Points[l.Points.Count - 1] : ""));
					foreach (var g in map.polygons) sb.Append(' ', depth * 2).AppendLine("polygon of " + g.points.Count + " points");
					foreach (var c in map.circles) sb.Append(' ', depth * 2).AppendLine("circle " + c.Center + " r=" + c.Radius + "m");
					return;
				case ViewGroup g:
					// a table's collapsed columns are not shown
					foreach (var c in g.children.ToList()) if (!(g is TableRow && g.parent is TableLayout t && t.IsColumnCollapsed(g.children.IndexOf(c)))) Tree(sb, c, depth);
					return;
			}
		}
		// all the text a view shows, for list and spinner items
		static string Text(View v) => string.Join(" ", All(v).OfType<TextView>().Where(t => t.Text != "").Select(t => t.Text + (t.CurrentTextColor == Android.Graphics.Color.LightGray ? " (grey)" : "")));
		static string Line(View v)
		{
			var id = Droid.Res.IdName(v.Id);
			var type = v.GetType().Name;
			if (type.Contains('`')) type = type.Substring(0, type.IndexOf('`'));
			string text = null;
			var state = new List<string>();
			bool show = id != null;
			switch (v)
			{
				case CompoundButton c: text = c.Text; state.Add(c.Checked ? "[x]" : "[ ]"); show = true; break;
				case CheckedTextView c: text = c.Text; state.Add(c.Checked ? "[x]" : "[ ]"); break;
				case EditText e: text = e.Text; if (e.Hint != null && text == "") state.Add("hint: " + e.Hint); show = true; break;
				case TextView t: text = t.Text; break;
				case ImageView i: if ((id != null || i.Clickable) && i.Drawable != null) { state.Add("image: " + i.Drawable); show = true; } if (id != null && i.Background?.level > 0) state.Add("background: " + i.Background); break;
				case ProgressBar p: if (id != null) state.Add(p.Progress + "/" + p.Max); break;
				case DatePicker d: text = d.DateTime.ToString("yyyy-MM-dd"); break;
				case TimePicker t: text = t.CurrentHour.IntValue().ToString("00") + ":" + t.CurrentMinute.IntValue().ToString("00"); break;
				case Android.Webkit.WebView w: text = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(w.data ?? "", "<[^>]*>", " ")).Trim(); break;
				case Spinner s: text = s.ChildCount > 0 ? Text(s.GetChildAt(0)) : ""; show = true; break;
				case AdapterView a: state.Add(a.Count + " items"); show = true; break;
				case AndroidX.ViewPager.Widget.ViewPager p: state.Add("page " + (p.CurrentItem + 1) + "/" + p.pages.Count); show = true; break;
				case MapSurface m: text = m.map.MapType == GoogleMap.MapTypeSatellite ? "satellite map" : "map"; if (m.map.CameraPosition.target != null) state.Add("camera " + m.map.CameraPosition.target + " zoom " + m.map.CameraPosition.Zoom); show = true; break;
				case PanoramaSurface s: text = "street view " + s.pano.pos; show = true; break;
			}
			// a view the app draws itself: what it draws
			var ti = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
			if (v.GetType().GetMethod("Draw", new[] { typeof(Android.Graphics.Canvas) }).DeclaringType.Assembly != typeof(View).Assembly || v.GetType().GetMethod("OnDraw", ti).DeclaringType.Assembly != typeof(View).Assembly)
			{
				var c = new Android.Graphics.Canvas(Android.Graphics.Bitmap.CreateBitmap(Math.Max(1, v.Width), Math.Max(1, v.Height), Android.Graphics.Bitmap.Config.Argb8888)) { drawn = new List<string>() };
				try { v.Draw(c); } catch (Exception) { }
				if (c.drawn.Count > 0) { show = true; state.Add("drawn: " + string.Join(" | ", c.drawn.GroupBy(x => x).Select(g => g.Key + (g.Count() > 1 ? " ×" + g.Count() : "")))); }
			}
			if (!v.Enabled) state.Add("(disabled)");
			if (!show && string.IsNullOrEmpty(text)) return null;
			var s2 = (id != null ? id + " " : "") + type;
			if (!string.IsNullOrEmpty(text)) s2 += " \"" + text.Replace("\n", " / ") + "\"";
			if (state.Count > 0) s2 += " " + string.Join(" ", state);
			return s2;
		}
	}
}
