// Plays the phone's screen for 002: prints what is visible as text and finds what a command names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.SfChart.XForms;
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPhone
{
	// One printed line: what it shows and what a command on it acts upon.
	public class Line
	{
		public int Depth, Layer, Index = -1;
		public string Name, Type, Text, State, Hint;
		public object Target;
		public View List;

		public override string ToString() =>
			new string(' ', Depth * 2) + (Name != null ? Name + " " : "") + Type + (Text != null ? " \"" + Text + "\"" : "") + (State != null ? " [" + State + "]" : "");
	}

	public class Screen
	{
		static readonly ConditionalWeakTable<SfListView, Dictionary<object, View>> rows = new ConditionalWeakTable<SfListView, Dictionary<object, View>>();
		public readonly List<Line> Lines = new List<Line>();
		int layer;

		public Screen(IList<Page> overlays)
		{
			var app = Application.Current;
			var dialogs = (UserDialogsImpl)UserDialogs.Instance;
			if (app?.MainPage != null)
				Page(app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage, 0);
			foreach (var popup in PopupNavigation.Instance.PopupStack) { layer++; Page(popup, 0); }
			foreach (var page in overlays) { layer++; Page(page, 0); }
			if (dialogs.Loading != null) Add(0, null, "Loading", dialogs.Loading, null, null);
			foreach (var dialog in dialogs.Open)
			{
				layer++;
				Add(0, null, "Dialog", dialog.Title, null, null);
				Add(1, null, "Message", dialog.Message, null, null);
				foreach (var button in dialog.Buttons) Add(1, null, "Button", button, null, (Action)(() => dialog.Tap(button)));
			}
		}

		public override string ToString()
		{
			var text = new StringBuilder();
			foreach (var line in Lines) text.AppendLine(line.ToString());
			return text.ToString();
		}

		// What a command names: in the top layer (what covers the rest takes the touch), by x:Name, then by text.
		public Line Find(string what)
		{
			int top = Lines.Where(l => l.Target != null).Select(l => l.Layer).DefaultIfEmpty().Max();
			var lines = Lines.Where(l => l.Layer == top && l.Target != null).ToList();
			return lines.FirstOrDefault(l => l.Name == what) ?? lines.FirstOrDefault(l => l.Text == what)
				?? lines.FirstOrDefault(l => string.Equals(l.Text, what, StringComparison.OrdinalIgnoreCase)) ?? lines.FirstOrDefault(l => l.Hint == what);
		}

		Line Add(int depth, string name, string type, string text, string state, object target)
		{
			var line = new Line { Depth = depth, Layer = layer, Name = name, Type = type, Text = text, State = state, Target = target };
			Lines.Add(line);
			return line;
		}

		void Page(Page page, int depth)
		{
			var state = ((IVisualElementController)page).EffectiveFlowDirection.IsRightToLeft() ? "rtl" : null;
			if (page is MasterDetailPage md)
			{
				// The menu button shows the menu page's title; an open menu covers the detail.
				Add(depth, page.StyleId, "MasterDetailPage", md.Master?.Title, (state != null ? "rtl, " : "") + (md.IsPresented ? "menu open" : "menu closed"), (Action)(() => md.IsPresented = !md.IsPresented));
				Page(md.IsPresented ? md.Master : md.Detail, depth + 1);
				return;
			}
			if (page is NavigationPage nav)
			{
				Add(depth, page.StyleId, "NavigationPage", nav.CurrentPage?.Title, nav.Navigation.NavigationStack.Count > 1 ? "back" : state, null);
				if (nav.CurrentPage != null) Page(nav.CurrentPage, depth + 1);
				return;
			}
			if (page is TabbedPage tabs)
			{
				Add(depth, page.StyleId, "TabbedPage", page.Title, state, null);
				foreach (var tab in tabs.Children) Add(depth + 1, tab.StyleId, "Tab", tab.Title, tab == tabs.CurrentPage ? "selected" : null, (Action)(() => tabs.CurrentPage = tab));
				if (tabs.CurrentPage != null) Page(tabs.CurrentPage, depth + 1);
				return;
			}
			Add(depth, page.StyleId, page.GetType().Name, page.Title, state, null);
			foreach (var item in page.ToolbarItems) Add(depth + 1, item.StyleId, "ToolbarItem", item.Text ?? Source(item.IconImageSource), item.IsEnabled ? null : "disabled", item);
			if (page is ContentPage content && content.Content != null) Element(content.Content, depth + 1, null, -1);
		}

		void Element(Element e, int depth, View list, int index)
		{
			if (e is VisualElement ve && !ve.IsVisible) return;
			var (type, text, state) = Describe(e);
			if (e is VisualElement v && !v.IsEnabled) state = state == null ? "disabled" : state + ", disabled";
			bool input = e is InputView || e is Picker || e is DatePicker || e is TimePicker || e is Switch || e is CheckBox || e is Slider || e is Stepper
				|| e is ListView || e is SfListView || e is SfDataForm || e is Button;
			if (text != null || e.StyleId != null || input || index >= 0 && e.Parent == list)
			{
				var line = Add(depth++, e.StyleId, type, text, state, e);
				line.List = list;
				line.Index = index;
				line.Hint = (e as Entry)?.Placeholder ?? (e as Editor)?.Placeholder ?? (e as SearchBar)?.Placeholder;
			}
			switch (e)
			{
				case ListView lv:
					var cells = lv.TemplatedItems;
					// Every cell is listed, including those that a phone's list would only build
					// once they are scrolled into view.
					for (int i = 0; i < cells.Count; i++)
					{
						var cell = cells[i];
						var (ct, cx, cs) = cell is TextCell tc ? (cell.GetType().Name, tc.Text + (tc.Detail != null ? " | " + tc.Detail : ""), (string)null) : ("Cell", null, null);
						if (cell.BindingContext != null && cell.BindingContext == lv.SelectedItem) cs = "selected";
						Add(depth, null, ct, cx, cs, cell).List = lv;
						Lines[^1].Index = i;
						if (cell is ViewCell vc && vc.View != null) Element(vc.View, depth + 1, lv, i);
					}
					return;
				case SfListView sf:
					int n = 0;
					// Likewise every displayed item gets a row here, where the list on a phone
					// would realize only the visible ones.
					foreach (var item in sf.DataSource.DisplayItems)
					{
						Add(depth, null, "Item", null, null, item).List = sf;
						Lines[^1].Index = n;
						Element(Row(sf, item), depth + 1, sf, n++);
					}
					return;
				case SfDataForm form:
					// Each editor with its label, its value (or its hint while empty) and the validation message under it.
					foreach (var item in form.ItemManager.DataFormItems.OfType<DataFormItem>())
					{
						var value = form.ItemManager.GetValue(item);
						var shown = value is DateTime d ? d.ToString(item.Editor == "Time" ? "t" : (item as DataFormDateItem)?.Format ?? "d") : value?.ToString();
						var hint = string.IsNullOrEmpty(shown) && item.PlaceHolderText != null ? ", hint: " + item.PlaceHolderText : "";
						Add(depth, item.Name, item.Editor, shown, item.LabelText + hint + (form.IsReadOnly ? ", read-only" : ""), item).List = form;
						if (item.ErrorMessage != null) Add(depth + 1, null, "Error", item.ErrorMessage, null, null);
					}
					return;
				case SfChart chart:
					foreach (var series in chart.Series)
						Add(depth, null, series.GetType().Name, series.Label, string.Join(", ", series.Points.Select(p => p.XValue + ": " + p.YValue.ToString("0.##"))), null);
					Add(depth, null, "Legend", string.Join(", ", chart.Series.Select(series => series.Label)), chart.Legend?.DockPosition.ToString(), null);
					if (chart.SecondaryAxis is NumericalAxis axis) Add(depth, null, "NumericalAxis", null, "maximum " + axis.Maximum + ", interval " + axis.Interval, null);
					return;
			}
			if (e is ILayoutController || e is ContentView || e is ScrollView)
				foreach (var child in ((IElementController)e).LogicalChildren) Element(child, depth, list, index);
		}

		// A data form's editor changed by the user (text typed, a list entry picked; null: a check box or switch touched).
		public static string Edit(Line line, string text)
		{
			var form = (SfDataForm)line.List;
			var item = (DataFormItem)line.Target;
			if (form.IsReadOnly) return "read-only";
			var value = form.ItemManager.GetValue(item);
			if (text == null)
			{
				if (!(value is bool on)) return "nothing happens";
				form.OnEditorValueChanged(item, !on);
				return null;
			}
			var type = form.DataObject.GetType().GetProperty(item.Name).PropertyType;
			try { form.OnEditorValueChanged(item, type == typeof(string) ? text : Convert.ChangeType(text, type)); }
			catch (FormatException) { return "not a " + type.Name; }
			return null;
		}

		// A list's row, built once through the item template.
		static View Row(SfListView sf, object item)
		{
			var made = rows.GetOrCreateValue(sf);
			if (made.TryGetValue(item, out var view)) return view;
			var template = sf.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, sf) : sf.ItemTemplate;
			var content = template?.CreateContent() ?? new Label { Text = item.ToString() };
			view = content is ViewCell cell ? cell.View : (View)content;
			view.BindingContext = item;
			view.Parent = sf;
			return made[item] = view;
		}

		static (string, string, string) Describe(Element e)
		{
			string type = e.GetType().Name;
			switch (e)
			{
				case Label l: return (type, l.Text ?? l.FormattedText?.ToString(), null);
				case Button b: return (type, b.Text ?? Source(b.ImageSource), null);
				case ImageButton ib: return (type, Source(ib.Source), null);
				case Entry en: return (type, en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('•', en.Text?.Length ?? 0) : en.Text, Hint(en.Placeholder, en.Text, en.IsReadOnly));
				case Editor ed: return (type, ed.Text, Hint(ed.Placeholder, ed.Text, ed.IsReadOnly));
				case SearchBar sb: return (type, sb.Text, Hint(sb.Placeholder, sb.Text, false));
				case Picker p: return (type, p.SelectedItem?.ToString(), p.Title + ": " + p.Items.Count + " items");
				case DatePicker dp: return (type, dp.Date.ToString(dp.Format), null);
				case TimePicker tp: return (type, DateTime.Today.Add(tp.Time).ToString(tp.Format), null);
				case Switch s: return (type, null, s.IsToggled ? "on" : "off");
				case CheckBox c: return (type, null, c.IsChecked ? "checked" : "unchecked");
				case Image i: return (type, Source(i.Source), null);
				case ActivityIndicator a: return (type, a.IsRunning ? "running" : null, null);
				case Slider sl: return (type, sl.Value.ToString(), null);
				case Stepper st: return (type, st.Value.ToString(), null);
				case ListView lv: return (type, null, lv.ItemsSource?.Cast<object>().Count() + " items");
				case SfListView sf: return (type, null, sf.ItemsSource?.Cast<object>().Count() + " items");
				case SfDataForm form: return (type, null, form.IsReadOnly ? "read-only" : null);
			}
			// Other controls (stand-ins of outside libraries): their Text and IsChecked, where they have them.
			var text = e.GetType().GetProperty("Text")?.GetValue(e) as string;
			var check = e.GetType().GetProperty("IsChecked")?.GetValue(e) as bool?;
			return (type, text, check == null ? null : check.Value ? "checked" : "unchecked");
		}

		static string Hint(string placeholder, string text, bool readOnly) =>
			string.Join(", ", new[] { string.IsNullOrEmpty(text) && placeholder != null ? "hint: " + placeholder : null, readOnly ? "read-only" : null }.Where(s => s != null)) is var s && s != "" ? s : null;

		static string Source(ImageSource source) => source switch
		{
			FileImageSource f => f.File,
			UriImageSource u => u.Uri?.ToString(),
			null => null,
			_ => source.GetType().Name,
		};
	}
}
