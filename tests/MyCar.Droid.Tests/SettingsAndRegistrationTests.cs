/*
 * These tests drive a simulated phone through text commands: each `Do` call returns a dump of the
 * screen it leads to, and the tests assert on substrings of that dump. `Run` chains commands on
 * one phone and keeps only the last screen, so most steps check only the end of a sequence.
 * `TestPhone.LoggedIn` starts a phone that is already logged in. A new `TestPhone` built over an
 * existing `DataDir` reads the same stored files, which lets a test check what outlives a restart.
 * Screens appear as indented lines of id, widget kind and quoted text, and the exact-layout
 * assertions depend on that format.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MyCar.Droid.Tests
{
	public class SettingsAndRegistrationTests
	{
		// Runs the commands one after another and gives the screen after the last one.
		static string Run(TestPhone phone, params string[] commands) => commands.Aggregate("", (screen, c) => phone.Do(c));

		/// <summary>
		/// Opens the notification-rules tab and returns its list screen, which the tests below then
		/// work on.
		/// </summary>
		static string Rules(TestPhone phone) => Run(phone, "tap fragment_notifications_settings");

		[Fact]
		public void NotificationRulesAreListedToggledEditedAndDeleted()
		{
			var phone = TestPhone.LoggedIn();
			var list = Rules(phone);
			Assert.Contains("\"100 km/h\"", list);
			Assert.Contains("\"Wjazd do miejscowości\"", list);

			// Tapping the first rule's type icon switches it and opens a confirmation dialog,
			// which the next line closes with "Ok" before it edits the 100 km/h rule.
			Assert.Contains("Zmieniono na powiadomienie", Run(phone, "tap type"));
			list = Run(phone, "tap Ok", "tap 100 km/h", "tap speedExceeding_notification_edit_name_value", "type input_label_popup_edit 110", "tap OK");
			Assert.Contains("\"110 km/h\"", list);
			// Matches three dump lines in a row, at eight-space indent, so after the rename the
			// rule keeps its vehicle and shows the switched notification icon.
			Assert.Contains("\"110 km/h\"\n        vehicle TextView \"Sprinter 1\"\n        type ImageView image: notificationButton", list);

			// a voltage that is not a number, typed and then cancelled, leaves the rule's own
			list = Run(phone, "tap 11.5 V", "tap panelVoltage", "type tel_text_box abc", "tap OK", "tap Ok", "tap Anuluj", "tap lblSave");
			// The error dialog for the bad value is closed with "Ok" and the edit with "Anuluj",
			// so saving afterwards keeps the old name.
			Assert.Contains("\"11.5 V\"", list);

			// For an existing rule the editor's cancel button reads "Usuń", so tapping it deletes
			// the rule instead of backing out.
			Assert.Contains("btnCancel TextView \"Usuń\"", phone.Do("tap 11.5 V"));
			list = phone.Do("tap btnCancel");
			Assert.DoesNotContain("11.5 V", list);
			// Six rules are left after the delete, so the list started with seven; the next test
			// relies on that count.
			Assert.Contains("triggerList ListView 6 items", list);
		}

		[Fact]
		public void EachOfTheElevenEditorsAddsItsRule()
		{
			var phone = TestPhone.LoggedIn();
			Rules(phone);
			// Position i in this array matches entry i of the add menu ("item x i"); each row
			// holds the steps after that entry is chosen, and the rows that only tap save keep the
			// editor's defaults.
			string[][] editors =
			{
				new[] { "tap notownerride_notification_edit_dayOfWeek_value", "tap Sobota", "tap notownerride_notification_edit_saveLabel" },
				new[] { "tap leave_area_notification_edit_area_button", "type input_label_popup_edit Radom", "tap OK", "tap leave_area_notification_edit_saveLabel" },
				new[] { "tap leave_area_notification_edit_area_button", "type input_label_popup_edit Kutno", "tap OK", "tap leave_area_notification_edit_saveLabel" },
				new[] { "tap button_person", "item list 2", "tap button_save" },
				new[] { "tap button_save" },
				new[] { "tap speedExceeding_notification_edit_name_value", "type input_label_popup_edit 90", "tap OK" },
				new[] { "tap button_area", "item list 1", "tap button_save" },
				new[] { "tap panelVoltage", "type tel_text_box 12.5", "tap OK", "tap lblSave" },
				new[] { "tap btnSave" },
				new[] { "tap button_save" },
				new[] { "tap unexpected_towing_notification_edit_saveLabel" },
			};
			string list = "";
			// Every save returns to the list, so each pass starts again from its add button and
			// only the final list is kept.
			for (int i = 0; i < editors.Length; i++)
				list = Run(phone, new[] { "tap search_bar_add_btn", "item x " + i }.Concat(editors[i]).ToArray());

			// The seven starting rules plus the eleven added ones give 18.
			Assert.Contains("triggerList ListView 18 items", list);
			foreach (var text in new[] { "Sobota g.8:00 - 15:59", "Wjazd do miejscowości\"\n        not_desc TextView \"Radom", "Wyjazd z miejscowości\"\n        not_desc TextView \"Kutno",
				"Przekroczenie prędkości o 20 km/h\"\n        not_desc TextView \"Anna Nowak", "Przekroczenie prędkości o 50 km/h", "\"90 km/h\"", "Wszystkie osoby: Magazyn Łódź",
				"\"12.5 V\"", "Brak sygnału GPS", "Holowanie" })
				Assert.Contains(text, list);
			// Splitting on a text yields one piece more than it has matches, so Length - 1 == 2
			// means the text appears exactly twice in the list.
			Assert.Equal(2, list.Split("Odłączenie urządzenia").Length - 1);
		}

		[Theory]
		[InlineData(5, "tap speedExceeding_notification_edit_name_value|type input_label_popup_edit 30|tap OK", "Powiadomienie przy przekroczeniu podanej prędkości")]
		[InlineData(7, "tap panelVoltage|type tel_text_box 24|tap OK|tap lblSave", "Niepoprawna wartość napięcia")]
		[InlineData(2, "tap leave_area_notification_edit_saveLabel", "Podaj nazwę miejscowości")]
		public void AnEditorRefusesAWrongValue(int editor, string commands, string message)
		{
			var phone = TestPhone.LoggedIn();
			Rules(phone);
			// The first number is the editor's position in the add menu, the same order as the
			// array in the previous test, and the commands come joined with '|'.
			var screen = Run(phone, new[] { "tap search_bar_add_btn", "item x " + editor }.Concat(commands.Split('|')).ToArray());
			Assert.Contains(message, screen);
			// With no "triggerList" in the dump, the refused value kept the phone in the editor
			// rather than back on the list.
			Assert.DoesNotContain("triggerList", screen);
		}

		[Fact]
		public void SettingsChangeTheEmailAndPasswordAndLogInAgain()
		{
			var phone = TestPhone.LoggedIn();
			Run(phone, "tap fragment_settings", "type settings_edit_mail jan@firma.pl");
			// The email is saved only on the keyboard's done action, not while it is typed.
			Assert.Contains("Email zapisany", phone.Do("done settings_edit_mail"));

			var screen = Run(phone, "tap Ok", "tap password_change", "type edit_old_pass Zle#2024", "type edit_new_pass Nowe#2025", "tap password_dialog_button_ok");
			Assert.Contains("Błędny login lub hasło", screen);
			// After the error only the old password is typed again, so the new password field
			// keeps its value through the dialog.
			screen = Run(phone, "tap Anuluj", "type edit_old_pass Trans#2024", "tap password_dialog_button_ok");
			Assert.Contains("Hasło pomyślnie zmienione", screen);

			screen = Run(phone, "tap Ok", "tap relogin", "tap Tak");
			Assert.Contains("== LoginActivity ==", screen);
			// Only the password is typed here, so the other login fields must still hold their
			// earlier values; the old password must now fail.
			screen = Run(phone, "type editPassword Trans#2024", "tap btnLogin");
			Assert.Contains("Błędny login lub hasło", screen);
			screen = Run(phone, "tap Anuluj", "type editPassword Nowe#2025", "tap btnLogin", "tap fragment_settings");
			// The email saved earlier is still shown after logging in again with the new password.
			Assert.Contains("settings_edit_mail EditText \"jan@firma.pl\"", screen);
		}

		// The service keeps what it is told: the next start logs in with the changed password, and the alarms keep their times.
		[Fact]
		public void AChangedPasswordOutlivesARestart()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_settings", "tap password_change", "type edit_old_pass Trans#2024", "type edit_new_pass Nowe#2025", "tap password_dialog_button_ok");
			Assert.Contains("Hasło pomyślnie zmienione", screen);

			// A second phone over the same data directory acts as a restart; after a 5.5 wait it
			// must reach the main screen on its own with the stored login.
			screen = new TestPhone(phone.DataDir).Do("wait 5.5");
			Assert.Contains("== MainActivity ==", screen);
			Assert.Contains("tvTopFunctionAlarmsNotifier TextView \"  2  \"", screen);
		}

		[Fact]
		public void SettingsMailTheLogsTestTheConnectionAndOpenDiagnostics()
		{
			var phone = TestPhone.LoggedIn();
			Assert.Contains("Wiadomość wysłana", Run(phone, "tap fragment_settings", "tap report_problem", "tap Wyslij"));
			// The sent message is written as a file to the outbox; Single() fails unless exactly
			// one was written.
			var mail = File.ReadAllText(Directory.GetFiles(Path.Combine(phone.DataDir, "files", "outbox")).Single());
			Assert.Contains("To: logs@mail.example", mail);
			Assert.Contains("filename=\"Logs.zip\"", mail);

			Assert.Contains("Połączenie z serwerem działa", Run(phone, "tap Ok", "tap btn_test_connection_settings"));
			// Four taps on the version label leave the main screen in place; the fifth, on the
			// next line, opens diagnostics.
			var screen = Run(phone, "tap Ok", "tap version_name", "tap version_name", "tap version_name", "tap version_name");
			Assert.Contains("== MainActivity ==", screen);
			Assert.Contains("== DiagnosticActivity ==", phone.Do("tap version_name"));
		}

		[Fact]
		public void TheHelpTileOpensTheHelpPage()
		{
			var screen = TestPhone.LoggedIn().Do("tap fragment_help");
			Assert.Contains("TextView \"Pomoc\"", screen);
			Assert.Contains("Biuro obsługi klienta u góry ekranu", screen);
		}

		/// <summary>
		/// The client identifier is typed into the editPassword field of this first step, and the
		/// scanned code stands for the device's registration code.
		/// </summary>
		static string RegistrationStep1(TestPhone phone, string client, string code) =>
			Run(phone, "tap btnRegisterAccount", "type editFirstName Ewa", "type editLastName Zielinska", "type editPassword " + client, "tap btnScan", "scan " + code, "tap buttonNext");

		[Fact]
		public void ANewDeviceAndAccountAreRegisteredAndLogIn()
		{
			var phone = new TestPhone();
			var screen = RegistrationStep1(phone, "Zielbud", "REG-301-555");
			// The suggested login is the first letter of the first name followed by the lowercased
			// last name.
			Assert.Contains("editLogin EditText \"ezielinska\"", screen);
			screen = Run(phone, "type editPhone 600700800", "type editPassword Ewa#2025", "type editEmail ewa@zielbud.pl", "done editEmail", "tap buttonNext");
			Assert.Contains("nie możesz znaleźć modelu, dotknij tutaj.\"", screen);
			Assert.Contains("Toast: Trwa wyszukiwanie...", phone.Do("tap tutaj"));
			// The spinner indices pick brand, model and year; the summary then puts them together
			// with the plate.
			screen = Run(phone, "item spinnerBrand 1", "item spinnerModel 1", "item spinnerYear 3", "type editTextRegistarationNumber WX 5555E", "tap buttonNext");
			Assert.Contains("Rejestracja zakończona", screen);
			Assert.Contains("Pojazd: Ford Transit VIII 2016 WX 5555E", screen);

			screen = Run(phone, "tap buttonNext", "tap fragment_settings");
			Assert.Contains("text_login TextView \"ezielinska\"", screen);
			Assert.Contains("settings_edit_mail EditText \"ewa@zielbud.pl\"", screen);
			Assert.Contains("\"WX 5555E\"", phone.Do("tap fragment_vehicles_list"));
		}

		[Theory]
		[InlineData("Zb", "REG-301-555", "Identyfikator klienta znajdziesz w umowie")]
		[InlineData("Zielbud", "REG-999-000", "Nie znaleziono urządzenia")]
		public void RegistrationStopsAtAWrongFirstStep(string client, string code, string message)
		{
			var screen = RegistrationStep1(new TestPhone(), client, code);
			Assert.Contains(message, screen);
			// editRegCode is still on screen, so either wrong input keeps the user on the first
			// step.
			Assert.Contains("editRegCode", screen);
		}

		[Fact]
		public void APushMessageShowsANotificationThatOpensTheNotificationsScreen()
		{
			var phone = TestPhone.LoggedIn();
			// The push payload is split on '|' into title and body, and the tray shows them as
			// "title: body".
			Assert.Contains("-- notification 0: Alarm: Pojazd WX 12345 opuścił obszar", phone.Do("push Alarm|Pojazd WX 12345 opuścił obszar"));
			var screen = phone.Do("tap Alarm");
			Assert.Contains("== NotificationActivity ==", screen);
			Assert.Contains("\"Alarm / Pojazd WX 12345 opuścił obszar\"", screen);
			// Opening the notification removes it from the tray.
			Assert.DoesNotContain("-- notification", screen);
		}

		// A phone whose preferences say how many days ago the app first checked for the rating page (it then set
		// FirstLaunch a week ahead), how often it logged in and when it was last rated; it logs in and switches the
		// screen three times.
		static string AfterThreeSwitches(int? firstCheckDaysAgo, int logins, int? reviewDaysAgo)
		{
			// A fresh folder per call keeps the preferences of one case from reaching another.
			var dir = Path.Combine(Path.GetTempPath(), "mycar-droid-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "shared_prefs"));
			// A null day count writes no entry at all; otherwise the value is the Ticks of now
			// minus that many days.
			string Long(string name, double? days) => days == null ? "" : $"<long name=\"{name}\" value=\"{DateTime.Now.AddDays(-days.Value).Ticks}\" />";
			File.WriteAllText(Path.Combine(dir, "shared_prefs", "mycar.droid_preferences.xml"),
				$"<map>{Long("FirstLaunch", firstCheckDaysAgo - 7)}{Long("LastReviewDate", reviewDaysAgo)}<int name=\"LoginCount\" value=\"{logins}\" /></map>");
			var phone = new TestPhone(dir);
			Run(phone, "type editId transbud", "type editLogin jan.kowalski", "type editPassword Trans#2024", "tap btnLogin");
			return Run(phone, "tap fragment_vehicles_list", "tap fragment_settings", "tap fragment_help");
		}

		[Fact]
		public void TheRatingPageIsOfferedAfterFiveLoginsAndAWeek()
		{
			// First check 8 days ago, four logins stored and no earlier rating; the login in the
			// helper makes the fifth.
			var screen = AfterThreeSwitches(8, 4, null);
			Assert.Contains("== AppRatingActivity ==", screen);
			Assert.Contains("Nie teraz", screen);
		}
	}
}
