/*
 * Start-up and login tests. Each builds a TestPhone, either bare at the login screen or logged in
 * with the default or a given account, and reads its screen dump. Reopening a TestPhone on an
 * existing DataDir stands for an app restart, which shows that the session and the dragged tile
 * order are stored there. One test also reads the app's log file under that directory.
 */
using System.IO;
using Xunit;

namespace MyCar.Droid.Tests
{
	public class StartAndLoginTests
	{
		[Fact]
		public void LauncherOpensTheLoginScreen()
		{
			var screen = new TestPhone().Screen();

			Assert.Contains("== LoginActivity ==", screen);
			Assert.Contains("btnLogin", screen);
		}

		[Fact]
		public void BusinessAccountLogsInToTheFirstTileAndAgainByItself()
		{
			var phone = TestPhone.LoggedIn();
			var screen = phone.Screen();

			Assert.Contains("== MainActivity ==", screen);
			Assert.Contains("marker \"WX 12345 Sprinter 1\"", screen);
			// the progress calls of the login, as the indicator shows them
			Assert.Contains("Progress - 80.00", File.ReadAllText(Path.Combine(phone.DataDir, "files", "Logs", "mycar_android.log")));

			// The second phone reuses the data directory and reaches the main screen with no login
			// commands.
			screen = new TestPhone(phone.DataDir).Screen();
			Assert.Contains("== MainActivity ==", screen);
			Assert.Contains("svCurrentPositions", screen);
		}

		[Fact]
		public void EmptyFieldsAndAWrongPasswordKeepTheLoginScreen()
		{
			var phone = new TestPhone();
			phone.Do("type editId transbud");
			// With the password still empty the login button is disabled.
			Assert.Contains("btnLogin Button \"Zaloguj\" (disabled)", phone.Do("type editLogin jan.kowalski"));

			phone.Do("type editPassword Trans#2023");
			var screen = phone.Do("tap btnLogin");
			Assert.Contains("Błędny login lub hasło", screen);

			screen = phone.Do("tap Anuluj");
			Assert.Contains("== LoginActivity ==", screen);
			// Removing \r lets "\n" match on any line ending. The newline right after the label
			// shows there is no "(disabled)" suffix.
			Assert.Contains("btnLogin Button \"Zaloguj\"\n", screen.Replace("\r", ""));
		}

		// The tiles follow the user's permissions; with one vehicle the parameters come first.
		[Theory]
		[InlineData("transbud", "anna.nowak", "Anna#2024", "svCurrentPositions", "fragment_vehicles_list")]
		[InlineData("k1001", "piotr", "Piotr#2024", "dashBoard", "fragment_person_list")]
		public void TilesFollowPermissionsAndVehicleCount(string id, string login, string pass, string firstScreen, string missingTile)
		{
			// One row is a business account whose first screen is the map. The other has one
			// vehicle, so its first screen is the dashboard, and it lacks a tile.
			var screen = TestPhone.LoggedIn(id, login, pass).Screen();

			Assert.Contains(firstScreen, screen);
			Assert.Contains("fragment_route_report", screen);
			Assert.DoesNotContain(missingTile, screen);
		}

		[Fact]
		public void EveryTileOpensItsScreen()
		{
			var phone = TestPhone.LoggedIn();
			var tiles = new[]
			{
				("fragment_current_parameters", "dashBoard"), ("fragment_route_report", "table_header"),
				("fragment_vat_report", "combo_vehicles"), ("fragment_parameter_graph", "Graph ParametersGraph"),
				("fragment_limits_graph", "graph LimitsGraph"), ("fragment_notifications_settings", "Ustawienia powiadomień"),
				("fragment_vehicles_list", "tvVehicleName"), ("fragment_areas_list", "SearchBarForAreadList"),
				("fragment_person_list", "searchBar SearchBar"), ("fragment_ecodriving", "tvName TextView \"Anna Nowak\""),
				("fragment_settings", "settings_edit_name"), ("fragment_current_position", "svCurrentPositions"),
			};
			foreach (var (tile, shows) in tiles)
			{
				var screen = phone.Do("tap " + tile);
				Assert.Contains(shows, screen);
				// On failure, the message carries the dump from the first "** " marker onward,
				// which is where the exception text is printed.
				if (screen.Contains("Exception")) Assert.Fail(tile + screen.Substring(screen.IndexOf("** ")));
			}
			// the e-TOLL and SENT empty notes stay hidden on the list of all vehicles
			Assert.DoesNotContain("EmptyLayout", phone.Do("tap fragment_vehicles_list"));
		}

		[Fact]
		public void DraggedTilesKeepTheirOrderAfterARestart()
		{
			var phone = TestPhone.LoggedIn();
			// Two holds reorder the grid. The restart below checks the stored order: help first,
			// and current_position between notifications_settings and vehicles_list.
			phone.Do("hold fragment_help");
			phone.Do("hold fragment_current_position");

			var screen = new TestPhone(phone.DataDir).Screen();
			Assert.Matches(@"pdGridView PagedDragDropGrid\s+fragment_help ", screen);
			Assert.Matches(@"fragment_notifications_settings (.|\n)*fragment_current_position (.|\n)*fragment_vehicles_list ", screen);
		}

		[Fact]
		public void TopBarCountsTheUnreadAlarmsOfTheService()
		{
			// 5.5 s gives the service time to deliver the alarm, place and notice counts.
			var screen = TestPhone.LoggedIn().Do("wait 5.5");

			Assert.Contains("tvTopFunctionAlarmsNotifier TextView \"  2  \"", screen);
			Assert.Contains("tvFunctionNewPlacesNotifier TextView \"  1  \"", screen);
			Assert.Contains("tvTopFunctionNoticeNotifier TextView \"  3  \"", screen);
		}

		[Fact]
		public void SupportOfficeIsCalledOrWritten()
		{
			var phone = TestPhone.LoggedIn();
			// tvCEO opens a choice dialog that closes after each choice, so it is tapped again
			// before the second option.
			phone.Do("tap tvCEO");
			Assert.Contains("Intent: android.intent.action.DIAL tel:", phone.Do("tap Zadzwoń"));

			phone.Do("tap tvCEO");
			Assert.Contains("Intent: android.intent.action.SEND type=message/rfc822 email=", phone.Do("tap Napisz"));
		}

		[Fact]
		public void LogoutOpensTheLoginScreenAndBackTwiceCloses()
		{
			var phone = TestPhone.LoggedIn();
			Assert.Contains("Czy na pewno wylogować?", phone.Do("tap tvLogout"));
			var screen = phone.Do("tap Tak");
			Assert.Contains("== LoginActivity ==", screen);
			// Logging out keeps the login field filled, so the next tap on btnLogin logs straight
			// back in.
			Assert.Contains("editLogin EditText \"jan.kowalski\"", screen);

			phone.Do("tap btnLogin");
			// A long press on tvLogout logs out without the confirmation dialog.
			Assert.Contains("== LoginActivity ==", phone.Do("hold tvLogout"));
			phone.Do("tap btnLogin");
			// The first back only shows a toast; a second back soon after closes the app.
			Assert.Contains("Toast: Naciśnij ponownie", phone.Do("back"));
			Assert.Contains("== (closed) ==", phone.Do("back"));
		}
	}
}
