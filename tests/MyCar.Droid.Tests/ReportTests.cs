/*
 * Each test drives a phone logged into the business account through text commands and checks the
 * screen text each command returns, or the mails saved as files under the phone's data folder in
 * files/outbox. Run chains commands, Mail fills and sends the e-mail dialog, Outbox reads the
 * saved mails and Attachment decodes one attached file. Several tests start a second TestPhone on
 * the first one's DataDir, so only what the app wrote to disk carries over, and then check that
 * saved choices are read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace MyCar.Droid.Tests
{
	// The report, graph and statistics jobs, on the business account.
	public class ReportTests
	{
		/// <summary>
		/// Only the screen after the last command is returned; earlier screens are dropped, and
		/// with no commands the result is null.
		/// </summary>
		static string Run(TestPhone phone, params string[] commands)
		{
			string screen = null;
			foreach (var c in commands) screen = phone.Do(c);
			return screen;
		}

		// The mails in the fleet service's outbox.
		static string Outbox(TestPhone phone)
		{
			// A missing folder gives "", so a test asserting on a mail fails on its assertion
			// instead of throwing here.
			var dir = Path.Combine(phone.DataDir, "files", "outbox");
			return Directory.Exists(dir) ? string.Join("\n", Directory.GetFiles(dir).Select(File.ReadAllText)) : "";
		}

		static string Attachment(string mail, string name)
		{
			// The part chosen is the first whose headers name the file; its body starts after the
			// first blank line, which is why 4 is added to skip the "\r\n\r\n", and is then
			// base64-decoded as UTF-8 text. First throws if no part has that file name.
			var part = mail.Split("--=_mycar_part").First(p => p.Contains("filename=\"" + name + "\""));
			return Encoding.UTF8.GetString(Convert.FromBase64String(part.Substring(part.IndexOf("\r\n\r\n") + 4).Trim()));
		}

		/// <summary>
		/// send is the command that opens the mail dialog; "wait 1" advances the app's clock one
		/// second so the send can finish before the returned screen is taken.
		/// </summary>
		static string Mail(TestPhone phone, string send, string email) => Run(phone, send, "type email " + email, "tap Wyślij", "wait 1");

		[Fact]
		public void RouteReportOfAVehicleKeepsItsColumnsAndGoesByMail()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_route_report", "tap btnWeek", "wait 1");
			Assert.Contains("WE 9012M Passat (grey) WE 9012M | WX 12345 Sprinter 1 WX 12345 |", screen);

			// Index 3 picks the fourth vehicle; leaving for the settings page is what saves the
			// changed column layout before the restart on the next line.
			Run(phone, "item vehicleComboBox 3", "wait 1", "tap Adres początkowy", "tap btnColMoveLeft", "tap Czas pracy", "tap btnColCollapse", "tap fragment_settings");
			phone = new TestPhone(phone.DataDir);
			screen = Run(phone, "wait 1", "tap fragment_route_report", "tap btnWeek", "wait 1");
			// The moved column must now sit between "Od" and "Do", and the collapsed one must be
			// gone from the table after the restart.
			Assert.Contains("\"Od\"\n        TextView \"Adres początkowy\"\n        TextView \"Do\"", screen);
			Assert.DoesNotContain("Czas pracy", screen);

			// The first send goes to an invalid address and must be refused; "tap OK" then closes
			// that message and the same dialog is sent again to a valid address.
			Assert.Contains("Niepoprawny adres e-mail", Mail(phone, "tap header_right_btn", "zly-adres"));
			Assert.Contains("E-mail został wysłany", Mail(phone, "tap OK", "ksiegowa@transbud.example"));
			var mail = Outbox(phone);
			Assert.Contains("Subject: Raport tras: Sprinter 1", mail);
			var csv = Attachment(mail, "raport_tras.csv");
			// The CSV follows the saved layout: the moved column is in its new place and the
			// collapsed column is left out.
			Assert.StartsWith("FromDate;AddressStart;ToDate;AddressStop;", csv);
			Assert.DoesNotContain("TotalWorkTime", csv);
			Assert.Contains(";137.8;", csv);
		}

		[Fact]
		public void RouteReportOfAPersonGoesByMail()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_person_list", "wait 1", "tap Marek Wiśniewski", "wait 1", "tap Miejsca", "tap btnWeek", "wait 1");
			Assert.Contains("tvSeleteVehicle TextView \"Marek Wiśniewski\"", screen);
			Assert.Contains("TextView \"Sprinter 1\"", screen);

			Assert.Contains("E-mail został wysłany", Mail(phone, "tap header_right_btn", "biuro@transbud.example"));
			var mail = Outbox(phone);
			Assert.Contains("Subject: Raport tras osoby: Marek Wiśniewski", mail);
			Assert.Contains("Sprinter 1", Attachment(mail, "raport_tras.csv"));
		}

		[Fact]
		public void RouteOnTheMapShowsItsWayStreetViewAndMakesAnArea()
		{
			var phone = TestPhone.LoggedIn();
			// Item 0 opens the first route of the list on the map.
			var screen = Run(phone, "tap fragment_route_report", "tap btnWeek", "wait 1", "item listViewRoutes 0", "wait 1");
			Assert.Contains("LBLVehicle TextView \"Daily\"", screen);
			Assert.Contains("icon: ic_point_b", screen);
			Assert.Contains("icon: ic_point_a", screen);
			Assert.Matches("line of [0-9]{2,} points", screen);

			Assert.Matches("label_driver TextView \"[^\"]+\"", phone.Do("tap ic_point_b"));
			Assert.Contains("PanoramaSurface \"street view ", phone.Do("tap layout_streetview"));

			// One end of the Daily's ways lies in no area: there an area can be made.
			screen = Run(phone, "back", "tap ic_point_b");
			// Which end lies outside every area depends on the data, so point A is tried when
			// point B offers no way to save an area.
			if (!screen.Contains("label_save_area")) screen = phone.Do("tap ic_point_a");
			Assert.Matches("label_address TextView \"ul\\. [^\"]+\"", screen);
			Assert.Matches("circle .* r=[0-9.]+m", phone.Do("tap Zapisz"));
		}

		[Fact]
		public void VatReportShowsTheEvidenceAndTheOdometerAndOpensTheTable()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_vat_report", "wait 2", "item combo_vehicles 3", "wait 2");
			// The evidence starts 60 days back; the next line expects the first day of the current
			// month, because AddDays(1 - Day) on the 17th subtracts 16 days.
			Assert.Contains("text_ev_from_date TextView \"" + DateTime.Today.AddDays(-60).ToString("dd.MM.yyyy") + "\"", screen);
			Assert.Contains("text_roz_from_date TextView \"" + DateTime.Today.AddDays(1 - DateTime.Today.Day).ToString("dd.MM.yyyy") + "\"", screen);
			Assert.Contains("text_roz_to_count TextView \"182,345.6 km\"", screen);

			screen = Run(phone, "tap radiopanel_vatreport_prev1", "wait 2", "tap button2", "wait 1");
			Assert.Contains("TextView \"Czas trasy\"", screen);
			// Exactly one line may be the driver column header, so a duplicated column fails the
			// test.
			Assert.Single(screen.Split('\n'), l => l.Trim() == "TextView \"Kierowca\"");
			Assert.Contains("TextView \"137.8\"", screen);
		}

		[Fact]
		public void VatReportSettingsAreSavedAndReadBack()
		{
			var phone = TestPhone.LoggedIn();
			// Two taps on "+" must give the 0.2 km deduction read back below, and cbxShowKMCount
			// is switched off.
			var screen = Run(phone, "tap fragment_vat_report", "wait 2", "tap header_right_btn", "tap +", "tap +", "tap cbxShowKMCount", "tap Zapisz");
			Assert.Contains("Konfiguracja zapisana", screen);

			// Leaving for settings and coming back loads the report's configuration anew from what
			// was saved.
			screen = Run(phone, "tap OK", "tap fragment_settings", "tap fragment_vat_report", "wait 2", "tap header_right_btn");
			Assert.Contains("cbxShowKMCount CheckBox \"Stan licznika na koniec trasy\" [ ]", screen);
			Assert.Contains("cbxShowDriverName CheckBox \"Kolumna kierowcy\" [x]", screen);
			Assert.Contains("tvMinusKM TextView \"0.2 km\"", screen);
		}

		// Sprinter 1, the previous month
		static TestPhone VatTable()
		{
			// The same steps as the VAT report test: the fourth vehicle, the previous month, then
			// the table.
			var phone = TestPhone.LoggedIn();
			Run(phone, "tap fragment_vat_report", "wait 2", "item combo_vehicles 3", "wait 2", "tap radiopanel_vatreport_prev1", "wait 2", "tap button2", "wait 1");
			return phone;
		}

		[Fact]
		public void VatTableRecordsAreEditedLinkedDeletedAndSent()
		{
			var phone = VatTable();
			// the driver picker left filtered does not change the driver of a row whose target is edited
			var screen = Run(phone, "tap Marek Wiśniewski", "type SearchTxt nowak", "back", "tap ic_action_edit", "type Target Dostawa", "tap OK", "wait 2");
			Assert.Contains("Wartość zmieniona", screen);
			Assert.Contains("TextView \"Dostawa\"", screen);
			Assert.Contains("TextView \"173113.0\"\n          TextView \"Marek Wiśniewski\"", screen);

			// Linking the edited row to the one below, once confirmed, merges them: the row then
			// spans 07:30 to 15:xx and the distance adds up to 275.6.
			screen = Run(phone, "tap OK", "tap ic_action_edit", "tap BtnLinkCellBottom", "tap Tak", "wait 2");
			Assert.Matches(" 07:30 - 15:[0-9]{2}\"\n          TextView \"Dostawa\"", screen);
			Assert.Contains("TextView \"275.6\"", screen);

			// Deleting the merged row leaves the morning leg, and "Dostawa" disappears with it.
			screen = Run(phone, "tap ic_delete", "tap Tak", "wait 2");
			Assert.Matches(" 07:30 - 08:[0-9]{2}\"\n          TextView \"ul. Żelazna 41", screen);
			Assert.DoesNotContain("Dostawa", screen);

			Assert.Contains("Wiadomość została wysłana", Mail(phone, "tap header_right_btn", "ksiegowosc@transbud.example"));
			var mail = Outbox(phone);
			Assert.Contains("Subject: Ewidencja przebiegu pojazdu WX 12345", mail);
			Assert.Contains("137.8", Attachment(mail, "ewidencja_vat.csv"));
		}

		// An edit is the user's correction: a distance edited in a period partly outside the evidence (Octavia, last month)
		// keeps the table, and the mail holds the table's rows, its total included; with street names off, the edited row
		// has none either.
		[Fact]
		public void VatTableKeepsItsRowsAfterAnEditAndItsMailHoldsThem()
		{
			var phone = TestPhone.LoggedIn();
			// Vehicle index 1, with the street-name fill switched off and saved before the
			// previous month's table is opened.
			Run(phone, "tap fragment_vat_report", "wait 2", "item combo_vehicles 1", "wait 2", "tap header_right_btn", "tap checkboxFillStreetName", "tap save_button", "wait 1", "tap Ok",
				"tap radiopanel_vatreport_prev1", "wait 2", "tap button2", "wait 1", "tap OK");
			var screen = Run(phone, "tap ic_action_edit", "type Distance 30", "tap OK", "wait 2");
			Assert.Contains("TextView \"30.0\"", screen);
			Assert.DoesNotContain("ul. ", screen);
			// Every numeric TextView on the screen, in screen order; the table's total is expected
			// to be the last of them.
			var figures = Regex.Matches(screen, "TextView \"([0-9.]+)\"").Select(m => m.Groups[1].Value).ToList();

			Mail(phone, "tap header_right_btn", "ksiegowosc@transbud.example");
			var rows = Attachment(Outbox(phone), "ewidencja_vat.csv").Trim().Split("\r\n");
			Assert.DoesNotContain(rows, r => r.Contains("ul. "));
			// The last CSV row, with its semicolons stripped, must equal the total on the screen;
			// the figure fourth from the end must be the first field of the row before it.
			Assert.Equal(figures.Last(), rows.Last().Trim(';'));
			Assert.Equal(figures[figures.Count - 4], rows[rows.Length - 2].Split(';')[0]);
		}

		// Part of the period outside the evidence; a period end that the routes do not reach; two routes a night apart.
		[Theory]
		[InlineData("incomplete", "Cęść wybranego okresu czasu jest poza zakresem prowadzenia ewidencji.")]
		[InlineData("mismatch", "Niezgodność przebiegu")]
		[InlineData("link", "Punkt nie może zostać usunięty, gdyż postój w tym miejscu trwał zbyt długo")]
		public void VatEvidenceErrorsShowTheirMessages(string error, string message)
		{
			// The first day of the previous month: on 17 March, AddDays(-16) gives 1 March and
			// AddMonths(-1) gives 1 February.
			var month = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(-1);
			var phone = error == "link" ? VatTable() : TestPhone.LoggedIn();
			// "link" merges the first row twice and expects the second merge to be refused;
			// "incomplete" moves the evidence start to the 11th of the previous month, leaving its
			// first ten days outside; "mismatch" sets an end odometer of 100000, which the routes
			// do not reach.
			var screen = error == "link"
				? Run(phone, "tap ic_action_edit", "tap BtnLinkCellBottom", "tap Tak", "wait 2", "tap ic_action_edit", "tap BtnLinkCellBottom", "tap Tak")
				: Run(phone, new[] { "tap fragment_vat_report", "wait 2", "item combo_vehicles 3", "wait 2" }.Concat(error == "incomplete"
					? new[] { "tap text_ev_from_date", "type datePicker " + month.AddDays(10).ToString("yyyy-MM-dd"), "tap OK", "wait 2", "tap radiopanel_vatreport_prev1", "wait 2" }
					: new[] { "tap radiopanel_vatreport_prev1", "wait 2", "tap text_roz_to_count", "type label_number 100000", "tap OK", "wait 2" })
					.Append("tap button2").ToArray());
			Assert.Contains(message, screen);
		}

		[Fact]
		public void ParametersGraphKeepsTheChosenSeriesAndGoesByMail()
		{
			var phone = TestPhone.LoggedIn();
			// the last week, which has the Daily's rides whatever the hour or the day: today has none on a weekend or before
			// its first ride
			var screen = Run(phone, "tap fragment_parameter_graph", "wait 2", "tap btnWeek", "wait 2", "tap Parametry", "tap Paliwo", "tap Napięcie akumulatora", "tap Pokaż wykres", "wait 2");
			// The graph must be drawn with at least one line after the series were chosen.
			Assert.Matches("PlotView drawn: .*line ×[0-9]+", screen);

			phone = new TestPhone(phone.DataDir);
			screen = Run(phone, "wait 1", "tap fragment_parameter_graph", "wait 2");
			// After the restart the chosen series comes back selected, and "Paliwo" is no longer
			// on the screen.
			Assert.Contains("lg4 RadioButton \"Napięcie akumulatora\"", screen);
			Assert.DoesNotContain("\"Paliwo\"", screen);

			Mail(phone, "tap header_right_btn", "flota@transbud.example");
			Assert.Contains("filename=\"wykres.png\"", Outbox(phone));
		}

		[Fact]
		public void LimitsGraphShowsTheDriversAndGoesByMail()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_limits_graph", "wait 2", "tap btnWeek", "wait 2");
			Assert.Contains("TextView \"Tomasz Zieliński\"", screen);
			Assert.Contains("TextView \"ID: 4000999001\"", screen);
			// The limits graph must show a V-max value in km/h.
			Assert.Matches("PlotView drawn: .*V-max [0-9]+ km/h", screen);

			Mail(phone, "tap header_right_btn", "flota@transbud.example");
			Assert.Contains("To: flota@transbud.example", Outbox(phone));
		}

		[Fact]
		public void DriverStatisticsForEachPeriodAreSentAndOpenTheDriver()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_statistics", "wait 1");
			Assert.Contains("TextView \"Statystyki kierowców\"", screen);
			// Without a choice the statistics open on the three-month period.
			Assert.Contains("Quartile RadioButton \"3 miesiące\" [x]", screen);
			Assert.Contains("Name TextView \"ID: 4000999001\"", screen);
			Assert.Contains("Name TextView \"Marek Wiśniewski\"", phone.Do("tap Week"));

			Assert.Contains("Wiadomość wysłana", Mail(phone, "tap header_right_btn", "szef@transbud.example"));
			Assert.Contains("Subject: Statystyki kierowców", Outbox(phone));
			// "tap OK" closes the sent message; tapping a driver row opens that driver's details.
			Assert.Contains("lbl_person_details_first_name TextView \"Marek Wiśniewski\"", Run(phone, "tap OK", "tap Marek Wiśniewski", "wait 1"));

			screen = Run(phone, "tap fragment_stats_exceeds_cat2_5", "wait 1", "tap Week");
			Assert.Contains("TextView \"Statystyki przekroczeń\"", screen);
			// Over the week the exceedance statistics hold a single row, Marek Wiśniewski's.
			Assert.Contains("StatisticsListView ListView 1 items", screen);
			Assert.Contains("Name TextView \"Marek Wiśniewski\"", screen);
		}

		[Fact]
		public void EcoDrivingRanksDriversAndVehiclesAndShowsTheDetails()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_ecodriving", "wait 2", "tap RadioMonth", "wait 2");
			Assert.Contains("RadioMonth RadioButton \"Ostatni miesiąc\" [x]", screen);
			// Only the text after the first "[4]" mark is searched, so the name must appear there
			// and not just anywhere on the screen.
			Assert.Contains("tvName TextView \"Marek Wiśniewski\"", screen.Split("[4]")[1]);

			screen = Run(phone, "tap Pojazdy", "wait 2");
			Assert.Contains("textView11 TextView \"Passat\"", screen.Split("[4]")[1]);
			// Item 3 of the vehicle list opens that vehicle's eco-driving details.
			screen = Run(phone, "item list 3", "wait 2");
			Assert.Contains("tvEcoDrivingPersonName TextView \"Sprinter 1\"", screen);
			Assert.Contains("TextView \"Natężenie przyśpieszeń\"", screen);

			Assert.Contains("Ilość energii zużyta", phone.Do("tap Zbędne przyśpieszenia i hamowania"));
			// "back" leaves the explanation screen, then page 2 of the pager must draw its ring.
			Assert.Matches("RingView drawn: arc [0-9]+", Run(phone, "back", "item EcoDrivingviewPager 2"));
			Assert.Contains("textView11 TextView \"Passat\"", Run(phone, "tap btnEcoDrivingMenuBack", "wait 1"));
		}
	}
}
