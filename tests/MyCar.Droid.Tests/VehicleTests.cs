/*
 * Vehicle tests: the fleet map, the following of one vehicle, the dashboard, the vehicle list with
 * its tabs, the tachograph, the e-TOLL and SENT switches, vehicle details, and vehicle editing on
 * a private account. Business() and Private() log in two seeded accounts. Run here takes one
 * ';'-separated string, and most sequences begin with "wait 1" so positions load before anything
 * is opened. Row and Marker read the screen dump: Row finds the index of a list item, and Marker
 * pulls a map marker's coordinates. The dashboard test compares the screen with the fleet.json
 * copied beside the test binary.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace MyCar.Droid.Tests
{
	public class VehicleTests
	{
		static TestPhone Business() => TestPhone.LoggedIn();
		static TestPhone Private() => TestPhone.LoggedIn("k1001", "piotr", "Piotr#2024");

		// Runs the commands (separated by ';') and gives the last screen.
		static string Run(TestPhone phone, string commands)
		{
			string screen = null;
			// Split always yields at least one element, so Do runs at least once, even for an
			// empty string.
			foreach (var c in commands.Split(';')) screen = phone.Do(c);
			return screen;
		}

		// The position of the first list row that shows the text.
		static int Row(string screen, string text)
		{
			// Remembers the index from the last "[n]" header line. The first later non-header line
			// that contains the text returns it. Text before any header is ignored. For example,
			// "[0]\n a\n[1]\n b" with "b" gives 1, and -1 means the text was not found.
			int row = -1;
			foreach (var line in screen.Split('\n'))
			{
				var m = Regex.Match(line, @"^\s*\[(\d+)\]");
				if (m.Success) row = int.Parse(m.Groups[1].Value);
				else if (row >= 0 && line.Contains(text)) return row;
			}
			return -1;
		}

		/// <summary>
		/// A failed match gives "", and the captured digits, dots and commas are compared as text
		/// between screens.
		/// </summary>
		static string Marker(string screen, string title) => Regex.Match(screen, "marker \"" + title + "\" ([0-9.,]+)").Groups[1].Value;

		[Fact]
		public void MapShowsTheFleetWithItsPanelAndRefreshes()
		{
			var phone = Business();
			var screen = phone.Do("wait 1");
			Assert.Contains("marker \"WX 12345 Sprinter 1\"", screen);
			// Only the map part before the overlay is searched, so the Passat, which has no
			// device, has no marker.
			Assert.DoesNotContain("Passat", screen.Split("currentPositionOverlay")[0]);
			var before = Marker(screen, "WZ 4455K Transit");

			screen = Run(phone, "tap WZ 4455K Transit;tap Satelita");
			Assert.Contains("MapSurface \"satellite map\"", screen);
			Assert.Contains("lblVehicleData TextView \"Katarzyna Wójcik\"", screen);
			Assert.Contains("lblVehicleNumber TextView \"WZ 4455K\"", screen);
			Assert.Matches("lblDriverName TextView \".+\"", screen);

			screen = phone.Do("wait 10.5");
			// After 10.5 s the positions have refreshed, so the Transit marker has moved.
			Assert.NotEqual(before, Marker(screen, "WZ 4455K Transit"));
			Assert.Contains("** Intent: android.intent.action.VIEW google.navigation:q=52.1", phone.Do("tap navigationButton"));
			Assert.Contains("PanoramaSurface \"street view 52.1", Run(phone, "back;tap streetViewButton"));
		}

		[Fact]
		public void OneVehicleIsFollowedWithTodaysTrip()
		{
			// Item 5 of the search bar picks the Transit, and only its trip and marker stay on the
			// map.
			var screen = Run(Business(), "wait 1;item svCurrentPositions 5");

			Assert.Contains("svCurrentPositions CurrentPositionSearchBar \"Transit\"", screen);
			// The trip line starts at the first point of today's route.
			Assert.Matches("line of \\d+ points 52\\.2319,21\\.0067 \\.\\. ", screen);
			Assert.Contains("lblSpeed TextView \"122\"", screen);
			Assert.DoesNotContain("marker \"WX 12345", screen);
		}

		[Fact]
		public void DashboardShowsTheVehicleAndLeadsOn()
		{
			var phone = Business();
			// Item 4 of SpinnerObjects is the Transit, and half a second lets its dashboard fill.
			var screen = Run(phone, "wait 1;tap fragment_current_parameters;item SpinnerObjects 4;wait 0.5");
			Assert.Contains("dashb_speed_text TextView \"122 km/h,\"", screen);
			Assert.Contains("dashb_speed_exceed_text TextView \"2km/h\"", screen);
			Assert.Contains("dashb_engsp_text TextView \"3950 obr/min\"", screen);
			Assert.Matches("dashb_voltage_text TextView \"\\d+(\\.\\d)? L\"", screen);
			// what the Transit's device reports in the fleet data
			var transit = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "fleet.json")), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })
				.RootElement.GetProperty("Accounts")[0].GetProperty("Vehicles").EnumerateArray().Single(v => v.GetProperty("UniqName").GetString() == "Transit");
			Assert.Contains($"TextVoltage TextView \"{transit.GetProperty("VoltageDrive").GetDouble()} V\"", screen);
			// The trailing "\n" stops level 1 from matching level 12.
			Assert.Contains($"signal_gps ImageView background: signal_level level {transit.GetProperty("Satellites").GetInt32()}\n", screen);
			Assert.Contains($"signal_gsm ImageView background: signal_level level {transit.GetProperty("GsmLevel").GetInt32()}\n", screen);
			Assert.Contains("TextDriverName TextView \"Katarzyna Wójcik\"", screen);
			// The running time must be between ten and twenty minutes.
			Assert.Matches("car_timer TextView \"00:1\\d:\\d\\d\"", screen);
			// the Passat has no device: it shows no running time, not the Transit's
			Assert.Contains("car_timer TextView\n", Run(phone, "item SpinnerObjects 2;wait 1.5"));
			// The Transit is selected again so the following taps open its panels.
			Run(phone, "item SpinnerObjects 4;wait 0.5");

			Assert.Contains("car_alarm_status TextView \"Alarm włączony\"", phone.Do("tap carStatus"));
			Assert.Contains("\"Obroty silnika\"", phone.Do("tap ParametersLayout"));
			Assert.Contains("lbl_person_details_first_name TextView \"Katarzyna Wójcik\"", Run(phone, "back;tap FrameLayout"));
			Assert.Contains("lblVehicle TextView \"Transit\"", Run(phone, "back;tap GPSLayout;wait 0.5"));
		}

		[Fact]
		public void VehicleListSearchesFiltersAndOpensEachRowsScreens()
		{
			var phone = Business();
			var screen = Run(phone, "wait 1;tap fragment_vehicles_list;wait 0.5");
			Assert.Contains("listView ListView 5 items", screen);
			// Each tab label carries its count, and all five vehicles are listed at first.
			foreach (var tab in new[] { "Wszystkie (5)", "Tacho (2)", "e-TOLL (3)", "SENT (3)" }) Assert.Contains("\"" + tab + "\"", screen);

			Assert.Contains("listView ListView 1 items", phone.Do("type search_bar_text wi"));
			// Typing an empty text clears the search. The e-TOLL tab and the Wysyła filter then
			// leave two vehicles.
			screen = Run(phone, "type search_bar_text ;tap e-TOLL (3);tap Wysyła");
			Assert.Contains("listView ListView 2 items", screen);
			Assert.Contains("text_view_car_name TextView \"Daily\"", screen);

			Assert.Contains("vehicle_name TextView \"Daily\"", Run(phone, "tap Wszystkie (5);tap lyt_other"));
			Assert.Contains("SpinnerObjects VehicleComboBox \"WPR 7788A Daily\"", Run(phone, "back;tap tvVehicleName;wait 0.5"));
			screen = Run(phone, "back;tap imageCurrentLocation;wait 0.5");
			Assert.Contains("lblVehicle TextView \"Daily\"", screen);
			Assert.DoesNotContain("svCurrentPositions", screen);
		}

		[Fact]
		public void EmptyOptionalTabsHideAfterTenVisits()
		{
			var phone = Private();
			var screen = Run(phone, "wait 1;tap fragment_vehicles_list;wait 0.5");
			Assert.DoesNotContain("Tacho (", screen);
			Assert.Contains("\"e-TOLL (0)\"", screen);

			// The private account's empty e-TOLL and SENT tabs are each visited ten times, after
			// which the whole tab bar is hidden.
			for (int i = 0; i < 10; i++) Run(phone, "tap e-TOLL (0);tap SENT (0)");
			Assert.DoesNotContain("tabbar", phone.Do("tap Wszystkie (1)"));
		}

		[Fact]
		public void TachographShowsBothCardSlots()
		{
			// Item 0 of the Tacho tab is a vehicle that has both driver cards in.
			var screen = Run(Business(), "wait 1;tap fragment_vehicles_list;tap Tacho (2);wait 1;item listView 0");

			Assert.Contains("TextView \"Karta kierowcy 1\"", screen);
			Assert.Contains("tacho_slot_driver TextView \"Marek Wiśniewski\"", screen);
			Assert.Contains("TextView \"Karta kierowcy 2\"", screen);
			Assert.Contains("tacho_slot_id_card TextView \"PL0000004000123402\"", screen);
		}

		[Fact]
		public void EtollIsTurnedOffAndOnAndItsPinShared()
		{
			var phone = Business();
			var screen = Run(phone, "wait 1;tap fragment_vehicles_list;tap e-TOLL (3);item listView 1");
			// the Passat is to send but has no device: the warning, with its help page
			Assert.Contains("LblWarning TextView \"Pojazd nie wysyła danych do e-TOLL,", screen);
			Assert.Contains("** Browser: https://support.fleetvendor.example/portal/pl/kb/articles/etollmobilna", phone.Do("tap BtnWarning"));

			// Item 2 is a vehicle with a device that sends, so there is a PIN and no warning.
			// Sharing puts the business number and the PIN into the text.
			screen = Run(phone, "back;item listView 2");
			Assert.Contains("LblState TextView \"Wysyła dane do e-TOLL\"", screen);
			Assert.Contains("LblPin TextView \"4821\"", screen);
			Assert.DoesNotContain("LblWarning", screen);
			Assert.Contains("Numer biznesowy: PL-1234567890\nPIN:4821", phone.Do("tap ShareBtn").Replace("\r", ""));

			Assert.Contains("-- dialog: Czy na pewno wyłączyć wysyłanie danych do e-TOLL? --", phone.Do("tap btnStateChange"));
			Assert.Contains("ImgSwitchState ImageView image: slider_pink_left", phone.Do("tap Wyłącz"));
			// Only the part after the off-filter label is checked, so the "(2)" is that filter's
			// count after the switch.
			Assert.Contains("count TextView \"(2)\"", phone.Do("back").Split("Wyłączone")[1]);

			// Switching back on needs no confirmation dialog.
			screen = Run(phone, "item listView 2;tap btnStateChange");
			Assert.DoesNotContain("-- dialog", screen);
			Assert.Contains("ImgSwitchState ImageView image: slider_pink_right", screen);
		}

		[Fact]
		public void SentGeoIsTurnedOn()
		{
			var phone = Business();
			var screen = Run(phone, "wait 1;tap fragment_vehicles_list;tap SENT (3);item listView 0");
			Assert.Contains("LblState TextView \"Nie wysyła danych do SENT GEO\"", screen);

			Assert.Contains("ImgSwitchState ImageView image: slider_pink_right", phone.Do("tap btnStateChange"));
			// The slice between "Daily" and "Sprinter" isolates the Daily row, so the check icon
			// belongs to it.
			Assert.Contains("StateImage ImageView image: icn_check", phone.Do("back").Split("Daily")[1].Split("Sprinter")[0]);
		}

		[Fact]
		public void VehicleDetailsShowStopsAndSynchroniseTheOdometer()
		{
			var phone = Business();
			var screen = Run(phone, "wait 1;tap fragment_vehicles_list;wait 0.5;tap lyt_other;wait 0.5");
			Assert.Contains("vehicle_name TextView \"Daily\"", screen);
			// \D accepts any thousands separator, so the odometer matches under any culture.
			Assert.Matches("vehicle_counter TextView \"241\\D870 km\"", screen);

			// Row turns the area's row in the stop list into the index used by "item
			// list_elements".
			Assert.Contains("area_name TextView \"Oddział Pruszków\"", phone.Do("item list_elements " + Row(screen, "\"\"Oddział Pruszków\"\"")));
			screen = Run(phone, "back;wait 0.5");
			Assert.Contains("circle ", phone.Do("item list_elements " + Row(screen, "WorkAreaName TextView \"ul. Żeromskiego")));

			// The new reading 242000 replaces 241870 and shows up once the details are reopened.
			Run(phone, "back;tap vehicle_counter_edit_button;type message_number 242000;tap OK");
			Assert.Matches("vehicle_counter TextView \"242\\D000 km\"", Run(phone, "back;tap lyt_other;wait 0.5"));
		}

		[Fact]
		public void PrivateAccountAddsEditsAndDeletesVehiclesWithTheirDevices()
		{
			var phone = Private();
			// Registration number, brand, model and year are set from spinner indices, then the
			// activation code is scanned.
			var screen = Run(phone, "wait 1;tap fragment_vehicles_list;wait 0.5;tap search_bar_add_btn;wait 0.5;type txt_fragment_vehicle_edit_reg WSC 777X;"
				+ "item spin_vehicle_edit_mark 5;item spin_vehicle_edit_model 2;item spin_vehicle_edit_year 2;tap Kod aktywacyjny;tap img_vehicle_edit_scan;scan ACT-222-888");
			Assert.Contains("txt_fragment_vehicle_edit_regcode EditText \"ACT-222-888\"", screen);
			Assert.Contains("tvVehicleName TextView \"Toyota Yaris XP210\"", Run(phone, "tap Zapisz;wait 0.5"));

			screen = Run(phone, "tap lyt_other;wait 0.5;tap vehicle_edit_button;wait 0.5");
			Assert.Contains("txt_fragment_vehicle_edit_regcode1 EditText \"AL-00221\"", screen);
			Assert.Contains("btn_fragment_vehicle_edit_buzzer TextView \"Włącz\"", screen);
			// The buzzer button is disabled while the switch is pending.
			Assert.Contains("\"Włączanie...\" (disabled)", phone.Do("tap btn_fragment_vehicle_edit_buzzer"));
			Assert.Contains("options: Wybierz urządzenie | AL-00221", phone.Do("tap Odłącz urządzenie"));
			// After 5.5 s the OBD device is connected, and the reopened editor offers to unplug
			// it.
			screen = Run(phone, "item spin_fragment_vehicle_edit_obd1 1;tap Podłącz urządzenie iTek - OBD;wait 5.5;back;tap vehicle_edit_button;wait 0.5");
			Assert.Contains("textView_fragment_vehicle_manage_connect_texit TextView \"Odłącz urządzenie\"", screen);
			Assert.Contains("btn_fragment_vehicle_edit_buzzer TextView \"Wyłącz\"", screen);

			Assert.Contains("vehicle_name TextView \"Moja Corolla\"", Run(phone, "type txt_fragment_vehicle_edit_name Moja Corolla;tap Wyślij"));
			screen = Run(phone, "tap vehicle_edit_button;tap Usuń;tap Tak;wait 0.5");
			// The private account starts with one vehicle and this test added one, so one remains
			// after the deletion: the vehicle added here.
			Assert.Contains("listView ListView 1 items", screen);
			Assert.Contains("WSC 777X", screen);
		}

		/// <summary>
		/// Each pattern is a regular expression, so dots and other special characters are escaped.
		/// </summary>
		[Theory]
		[InlineData(false, "tap fragment_current_parameters;item SpinnerObjects 2;wait 0.5", "TextDate TextView \"\\.\\.\\.\"")]
		[InlineData(false, "tap fragment_current_parameters;item SpinnerObjects 2;wait 0.5;tap carStatus", "Alarm można włączyć, gdy pojazd jedzie lub stoi")]
		[InlineData(true, "tap fragment_current_parameters;wait 0.5", "dashb_engsp_text TextView \"1\\d\\.\\d V\"")]
		[InlineData(true, "tap fragment_vehicles_list;tap search_bar_add_btn;tap Zapisz", "Proszę podać numer rejestracyjny pojazdu")]
		[InlineData(true, "tap fragment_vehicles_list;tap search_bar_add_btn;type txt_fragment_vehicle_edit_reg X1;tap Kod aktywacyjny;type txt_fragment_vehicle_edit_regcode ACT-000-000;tap Zapisz", "Nie znaleziono urządzenia")]
		[InlineData(true, "tap fragment_vehicles_list;tap lyt_other;tap vehicle_edit_button;wait 0.5;tap Odłącz urządzenie;tap Podłącz urządzenie iTek - OBD", "-- dialog --\n  Wybierz urządzenie")]
		[InlineData(false, "tap fragment_vehicles_list;tap lyt_other;tap vehicle_counter_edit_button;type message_number dużo;tap OK", "Nieprawidłowy foramt liczbowy")]
		public void VehicleRulesAndErrors(bool privateAccount, string commands, string pattern)
		{
			// Every row gets the "wait 1" prefix before its own commands.
			Assert.Matches(pattern, Run(privateAccount ? Private() : Business(), "wait 1;" + commands));
		}

		[Fact]
		public void BusinessAccountCannotAddDeleteOrChangeDevices()
		{
			var phone = Business();
			var screen = Run(phone, "wait 1;tap fragment_vehicles_list;wait 0.5");
			// The business list has no add button.
			Assert.DoesNotContain("search_bar_add_btn", screen);

			screen = Run(phone, "tap lyt_other;tap vehicle_edit_button;wait 0.5");
			Assert.Contains("vehicle_edit_save TextView \"Zapisz\"", screen);
			Assert.DoesNotContain("Odłącz urządzenie", screen);
			// Usuń does not delete here; the details screen stays open.
			Assert.Contains("vehicle_name TextView \"Daily\"", phone.Do("tap Usuń"));
		}
	}
}
