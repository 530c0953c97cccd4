/*
 * Checks jobs that rest on platform behaviour: closing the app, working without a network, coming
 * back from street view, the date and time pickers' limits, and mail written to the outbox folder
 * in the phone's data directory. Run folds the commands through TestPhone.Do and keeps only the
 * last screen. Unlike the Run in the other test classes, it does not look for exceptions on the
 * way. Given no commands, it returns the empty seed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MyCar.Droid.Tests
{
	// Jobs that rest on the platform and the phone behaving as Android and a user's hands do.
	public class PlatformTests
	{
		static string Run(TestPhone phone, params string[] commands) => commands.Aggregate("", (screen, c) => phone.Do(c));

		[Fact]
		public void ExitOnTheLoginScreenClosesTheApp()
		{
			// A phone built without logging in starts on the login screen, where the exit button
			// must close the whole app.
			Assert.Contains("== (closed) ==", new TestPhone().Do("tap Wyjdź"));
		}

		[Fact]
		public void WithoutTheNetworkTheLoginAndTheConnectionTestSaySo()
		{
			var phone = new TestPhone();
			var screen = Run(phone, "net off", "type editId transbud", "type editLogin jan.kowalski", "type editPassword Trans#2024", "tap btnLogin");
			Assert.Contains("Brak połączenia z siecią", screen);

			// Login is tried again on the same filled form after the network comes back, and it
			// must reach the main activity.
			Assert.Contains("== MainActivity ==", Run(phone, "tap Ok", "net on", "tap btnLogin"));
			Assert.Contains("Brak połączenia z internetem", Run(phone, "tap fragment_settings", "net off", "tap btn_test_connection_settings"));
		}

		[Fact]
		public void BackFromStreetViewGivesTheMapAsItWas()
		{
			var phone = TestPhone.LoggedIn();
			// Satellite view and the vehicle filter are set before street view, and they are
			// checked after back and a three-second wait.
			var screen = Run(phone, "tap mapTypeButtonSatelite", "tap WX 12345 Sprinter 1", "tap streetViewButton", "back", "wait 3");

			Assert.Contains("MapSurface \"satellite map\"", screen);
			Assert.Contains("mapTypeButtonSatelite RadioButton \"Satelita\" [x]", screen);
			Assert.Contains("lblVehicle TextView \"WX 12345 Sprinter 1\"", screen);
			Assert.Contains("options: Wszystkie pojazdy | Daily", screen);
		}

		// The pickers keep a date within their limits, as Android's do: the start from the day of a moment a millisecond
		// before midnight three months back, the end up to today.
		[Fact]
		public void RouteReportCoversAPickedPeriod()
		{
			// The first day of the previous month: on the 17th, AddDays(1 - 17) steps back 16 days
			// to the 1st, and AddMonths(-1) moves to the month before.
			var month = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(-1);
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_route_report", "tap btnFrom", "type date_picker 2000-01-01");
			Assert.Contains("date_picker DatePicker \"" + DateTime.Today.AddMonths(-3).AddDays(-1).ToString("yyyy-MM-dd") + "\"", screen);
			screen = Run(phone, "type date_picker " + month.ToString("yyyy-MM-dd"), "type time_picker 00:00", "tap OK", "tap btnTo", "type date_picker 2100-01-01");
			// A date far in the future must be pulled back to today.
			Assert.Contains("date_picker DatePicker \"" + DateTime.Today.ToString("yyyy-MM-dd") + "\"", screen);
			screen = Run(phone, "type date_picker " + month.AddDays(9).ToString("yyyy-MM-dd"), "type time_picker 23:59", "tap OK");

			// Each route row's text starts with its date; only the date part is parsed, so a route
			// late on the tenth day parses to the upper bound and InRange, which includes both
			// ends, accepts it.
			var days = Regex.Matches(screen.Substring(screen.IndexOf("listViewRoutes")), "TextView \"(\\d{4}-\\d\\d-\\d\\d) ").Select(m => DateTime.ParseExact(m.Groups[1].Value, "yyyy-MM-dd", CultureInfo.InvariantCulture)).ToList();
			Assert.NotEmpty(days);
			Assert.All(days, d => Assert.InRange(d, month, month.AddDays(9)));
		}

		[Fact]
		public void RuleHoursArePickedAndEdited()
		{
			var phone = TestPhone.LoggedIn();
			var list = Run(phone, "tap fragment_notifications_settings", "tap search_bar_add_btn", "item x 0", "item comboBox 1",
				"tap notownerride_notification_edit_timeFrom_label", "type time_picker 08:00", "tap OK",
				"tap notownerride_notification_edit_timeTo_label", "type time_picker 16:30", "tap OK", "tap notownerride_notification_edit_saveLabel");
			// The saved rule's hours are shown without a leading zero, and the line that follows
			// must be its vehicle, which pins the row layout.
			Assert.Contains("\"Poniedziałek g.8:00 - 16:30\"\n        vehicle TextView \"Octavia\"", list);

			// The rule is opened by tapping its own text, and changing only the start hour keeps
			// the end.
			list = Run(phone, "tap Poniedziałek g.8:00 - 16:30", "tap notownerride_notification_edit_timeFrom_label", "type time_picker 09:15", "tap OK",
				"tap notownerride_notification_edit_saveLabel");
			Assert.Contains("\"Poniedziałek g.9:15 - 16:30\"", list);
		}

		[Fact]
		public void ProblemReportMailsTheTypedDescription()
		{
			var phone = TestPhone.LoggedIn();
			Assert.Contains("Wiadomość wysłana", Run(phone, "tap fragment_settings", "tap report_problem", "type Opisz problem Mapa nie odświeża pozycji", "tap Wyslij"));

			// Single also fails when the outbox holds more than one mail.
			var mail = Directory.GetFiles(Path.Combine(phone.DataDir, "files", "outbox")).Single();
			Assert.Contains("Mapa nie odświeża pozycji", File.ReadAllText(mail));
		}
	}
}
