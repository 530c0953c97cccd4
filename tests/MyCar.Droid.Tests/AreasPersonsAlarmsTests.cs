/*
 * Drives a scripted phone through the areas, persons and alarms screens with text commands, then
 * checks fragments of the dumped screen: an id, the widget kind, its quoted text, checkbox marks
 * "[x]" or "[ ]" and list item counts. Run sends every command through TestPhone.Do in order and
 * fails on the first screen that shows "Exception", so a crash midway is caught even when the last
 * screen would pass. Each test builds its own logged-in phone, either on the default account or on
 * the account from Family. Steps within a test build on each other, so an area made monitored in
 * one step changes what the filter shows in a later step.
 */
using Xunit;

namespace MyCar.Droid.Tests
{
	public class AreasPersonsAlarmsTests
	{
		// Runs the commands one after another and gives the last screen; no screen on the way may show an exception.
		static string Run(TestPhone phone, params string[] commands)
		{
			// Stays null when no commands are given, so Run returns null in that case.
			string screen = null;
			foreach (var c in commands)
			{
				screen = phone.Do(c);
				// Checked on every intermediate screen, not only the last one, so an error shown
				// and then closed by a later step still fails the test.
				Assert.DoesNotContain("Exception", screen);
			}
			return screen;
		}

		/// <summary>
		/// The second account; tests using it tap persons by name without opening the persons list
		/// first.
		/// </summary>
		static TestPhone Family() => TestPhone.LoggedIn("k1002", "ewa", "Ewa#2024");

		[Fact]
		public void AreasListWithThumbnailsFiltersMonitoredAndSearches()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_areas_list");
			Assert.Contains("ListOfAreas ListView 4 items", screen);
			// Every row's thumbnail must already be a drawn bitmap, not a placeholder.
			Assert.Contains("Area_IV_Map ImageView image: bitmap", screen);

			screen = Run(phone, "tap rb_monitored");
			Assert.Contains("ListOfAreas ListView 1 items", screen);
			Assert.Contains("\"Baza Żelazna\"", screen);

			// rb_all is tapped first so that the search runs over all four areas rather than over
			// the single monitored one.
			screen = Run(phone, "tap rb_all", "type search_bar_text magazyn");
			Assert.Contains("ListOfAreas ListView 1 items", screen);
			Assert.Contains("\"Magazyn Łódź\"", screen);
		}

		[Fact]
		public void AreaDetailsShowTheMonthsEntriesAndSwitchMonitoringAndNotify()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_areas_list", "tap Baza Żelazna");
			// This area is the one monitored area the filter found above, and its notification
			// options start off.
			Assert.Contains("monitored CheckBox [x]", screen);
			Assert.Contains("notify_sms CheckBox [ ]", screen);
			Assert.Contains("Name TextView \"Marek Wiśniewski\"", screen);

			Assert.Contains("notify_sms CheckBox [x]", Run(phone, "tap notify_sms"));
			screen = Run(phone, "tap monitored");
			Assert.Contains("monitored CheckBox [ ]", screen);
			// Switching monitoring off removes the notification options from the screen, not just
			// their marks.
			Assert.DoesNotContain("notify_sms", screen);

			// The only monitored area was switched off above, so the monitored filter goes from 1
			// to 0.
			Assert.Contains("ListOfAreas ListView 0 items", Run(phone, "back", "tap rb_monitored"));
		}

		[Fact]
		public void AnAreaMadeMonitoredIsInTheMonitoredFilter()
		{
			var phone = TestPhone.LoggedIn();
			Assert.Contains("monitored CheckBox [x]", Run(phone, "tap fragment_areas_list", "tap Magazyn Łódź", "tap monitored"));
			var screen = Run(phone, "back", "tap rb_monitored");
			// One area was monitored already, and this one is added to it, so the filter shows 1 +
			// 1 = 2.
			Assert.Contains("ListOfAreas ListView 2 items", screen);
			Assert.Contains("\"Magazyn Łódź\"", screen);
		}

		// The tile clears the back stack: the list under the details must leave no busy indicator behind.
		[Fact]
		public void ATileTappedOnAnAreaOrAPersonOpensItsScreenWithoutTheBusyIndicator()
		{
			var phone = TestPhone.LoggedIn();
			Assert.DoesNotContain("progressText", Run(phone, "tap fragment_areas_list", "tap Magazyn Łódź", "tap fragment_help"));
			Assert.DoesNotContain("progressText", Run(phone, "tap fragment_person_list", "tap Marek Wiśniewski", "tap fragment_help"));
			// After two tile jumps that clear the back stack, the settings tile must still open
			// its own screen.
			Assert.Contains("settings_edit_name", Run(phone, "tap fragment_settings"));
		}

		[Fact]
		public void AreaAddedByAddressIsEditedAndDeleted()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_areas_list", "tap search_bar_add_btn", "type editName Sklep", "type editStreet ul. Targowa 72", "type editCity Warszawa", "tap Zapisz");
			// Saving the address places it, and the screen shows a circle at the coordinates the
			// address resolves to.
			Assert.Contains("circle 52.253,21.036", screen);

			screen = Run(phone, "tap BtnSave");
			Assert.Contains("ListOfAreas ListView 5 items", screen);
			// The list grows from 4 to 5, and a new row shows street and city joined by a comma
			// when no postal code was entered.
			Assert.Contains("AreaItemAreaAddress TextView \"ul. Targowa 72, Warszawa\"", screen);

			screen = Run(phone, "tap Sklep", "tap R_header", "type editName Sklep Praga", "type editPostal 03-734", "tap Zapisz");
			Assert.Contains("area_name TextView \"Sklep Praga\"", screen);
			// Once a postal code is added, it goes between street and city in the details line.
			Assert.Contains("area_info TextView \"ul. Targowa 72, 03-734 Warszawa\"", screen);

			screen = Run(phone, "tap R_header", "tap Usuń", "tap Tak");
			// Deleting through the header menu and confirming brings the list back to four.
			Assert.Contains("ListOfAreas ListView 4 items", screen);
			Assert.DoesNotContain("Sklep", screen);
		}

		[Fact]
		public void AreaDrawnAtAStopTakesTheAddressOfWhereItWasMoved()
		{
			var phone = TestPhone.LoggedIn();
			// The first stop of the person's routes is opened; marker 0 sets the centre, and
			// marker 1 is dragged 0.005° of longitude east at the same latitude.
			var screen = Run(phone, "tap fragment_person_list", "tap Jan Kowalski", "item lv_car_routes 0", "drag 0 52.2319,21.0067", "drag 1 52.2319,21.0117");
			// At this latitude 0.005° of longitude is about 340 m, so the prefix "r=34" matches a
			// radius printed from 340 to 349.
			Assert.Contains("circle 52.2319,21.0067 r=34", screen);

			screen = Run(phone, "tap BtnSave");
			// The address fields are filled from the place the centre was moved to, not from the
			// stop's first position.
			Assert.Contains("editStreet EditText \"ul. Marszałkowska 104\"", screen);
			Assert.Contains("editPostal EditText \"00-017\"", screen);

			screen = Run(phone, "type editName Biuro", "tap Zapisz", "tap fragment_areas_list");
			Assert.Contains("AreaItemAreaName TextView \"Biuro\"", screen);
			Assert.Contains("\"ul. Marszałkowska 104, 00-017 Warszawa\"", screen);
		}

		[Fact]
		public void PersonsListShowsAllWithUnknownTagsOrOnlyUsers()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_person_list");
			// Seven rows include people and unknown tags; a tag without a person is listed as "ID:
			// " followed by its number.
			Assert.Contains("personlist ListView 7 items", screen);
			Assert.Contains("textName TextView \"ID: 4000999002\"", screen);

			screen = Run(phone, "tap Użytkownicy");
			Assert.Contains("personlist ListView 2 items", screen);
			// The users filter keeps only people with app accounts, so the unknown tag rows go.
			Assert.DoesNotContain("ID: 4000999001", screen);
		}

		[Fact]
		public void UnknownTagShowsItsStopsAndIsAssignedToTheSearchedPerson()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap fragment_person_list", "tap ID: 4000999001");
			Assert.Contains("lv_car_routes ListView", screen);
			Assert.Contains("WorkAreaName TextView \"Rynek 3, 05-870 Błonie\"", screen);

			// The tag is assigned by searching for an existing person, picking them and
			// confirming; the details then show that person with the tag's number.
			screen = Run(phone, "tap btn_person_details_edit", "tap Przypisz do istniejącej osoby", "type search tomasz", "tap Tomasz Zieliński", "tap Tak");
			Assert.Contains("lbl_person_details_first_name TextView \"Tomasz Zieliński\"", screen);
			Assert.Contains("tb_person_details_rfid TextView \"4000999001\"", screen);
			// Back on the list, the tag no longer has a row of its own once it belongs to a
			// person.
			Assert.DoesNotContain("ID: 4000999001", Run(phone, "back"));
		}

		[Fact]
		public void PersonIsAddedWithAGalleryPhotoAndAnAccountThenHasItsPasswordAndPhoneChanged()
		{
			var phone = Family();
			// checkBox_privilages opens the login and password fields for an app account before
			// the photo is chosen from the gallery.
			var screen = Run(phone, "tap search_bar_add_btn", "type editTextName Iga", "type editTextLName Zając", "tap checkBox_privilages",
				"type editLogin iga", "type editPassword Iga#1", "tap Pomoc", "picture", "tap profileImage", "tap Wybierz z galerii");
			Assert.Contains("profileImage ImageView image: bitmap 400x400", screen);

			screen = Run(phone, "tap Dodaj", "tap Użytkownicy");
			Assert.Contains("textName TextView \"Iga Zając\"", screen);
			Assert.Contains("avatar_image ImageView image: bitmap", screen);

			screen = Run(phone, "tap Iga Zając", "tap btn_person_details_edit");
			// Once the account exists, its login is shown but can no longer be edited.
			Assert.Contains("editLogin EditText \"iga\" (disabled)", screen);
			Assert.Contains("[8] [x]", screen);

			screen = Run(phone, "tap BtnChangePassword", "type old_pass_field Iga#1", "type new_pass_field Iga#2", "tap buttonSave");
			Assert.Contains("Hasło pomyślnie zmienione", screen);

			// The phone number is saved and read back on the details screen after leaving the edit
			// form.
			screen = Run(phone, "tap Ok", "type editTextPhone 602300409", "tap Zapisz", "back");
			Assert.Contains("textPhoneNo TextView \"602300409\"", screen);
		}

		[Fact]
		public void MessagesAlarmsAndVisitsOpenFromTheTopBarAndAnAlarmIsReadMappedAndMadeAnArea()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap ibMessage");
			Assert.Contains("TextView \"Powiadomienia\"", screen);
			Assert.Contains("listView1 ListView 3 items", screen);
			// The visits screen opens from its own top-bar notifier.
			Assert.Contains("Odwiedziny", Run(phone, "tap tvFunctionNewPlacesNotifier"));

			// a speeding stands on the road, not where Sprinter 1 is kept
			screen = Run(phone, "tap tvTopFunctionAlarmsNotifier", "item listView1 0");
			Assert.Contains("alarmDesc TextView \"Sprinter 1 Przekroczono prędkość 100 km/h, zarejestrowano 128 km/h.\"", screen);
			Assert.Matches("MapSurface \"map\" camera [0-9]", screen);
			Assert.DoesNotContain("camera 52.233,20.994", screen);
			Assert.DoesNotContain("ul. Żelazna 41", screen);

			screen = Run(phone, "tap saveArea", "tap BtnSave", "type editName Serwis", "tap Zapisz");
			// The area name is shown inside quotes of its own, so the dump shows the quotes twice.
			Assert.Contains("areaName TextView \"\"Serwis\"\"", screen);

			screen = Run(phone, "back");
			Assert.Contains("ivAvatarFrame ImageView image: alertframeunreaded", screen);
			// Only one line on the list may carry the unread frame, so opening this alarm must
			// have marked it read.
			Assert.Single(screen.Split('\n'), l => l.Contains("alertframeunreaded"));
		}

		// An alarm stands where its event happened: a visit in its area, a town entry in its town.
		[Fact]
		public void AlarmsStandWhereTheirEventsHappened()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap tvFunctionNewPlacesNotifier", "item listView1 1");
			Assert.Contains("areaName TextView \"\"Klient Puławska\"\"", screen);
			Assert.Contains("txtAddress TextView \"ul. Puławska 145, 02-715 Warszawa\"", screen);

			// Item 0 on the messages list is a town entry; its address must be the town's, not the
			// vehicle's.
			screen = Run(phone, "back", "tap ibMessage", "item listView1 0");
			Assert.Contains("alarmDesc TextView \"Sprinter 1 Wjazd do miejscowości: Łódź.\"", screen);
			Assert.Contains("txtAddress TextView \"ul. Piotrkowska 100, 90-004 Łódź\"", screen);
		}

		// An area's name is required, and an address the service cannot place is refused with its message.
		[Theory]
		[InlineData("", "ul. Targowa 72", "Podaj nazwę obszaru")]
		[InlineData("Hala", "ul. Długa 5", "Nie znaleziono danych")]
		public void NewAreaNeedsANameAndAnAddressTheServiceKnows(string name, string street, string message)
		{
			var phone = TestPhone.LoggedIn();
			// With an empty name the command has nothing after "editName ", so the field stays
			// empty.
			var screen = Run(phone, "tap fragment_areas_list", "tap search_bar_add_btn", "type editName " + name, "type editStreet " + street, "type editCity Gdańsk", "tap Zapisz");
			Assert.Contains(message, screen);
		}

		// Drawn straight on the map, the new area keeps the name typed before.
		[Fact]
		public void AreaDrawnFromTheMapButtonKeepsItsName()
		{
			// The map button draws the area straight away; the name typed before it must survive
			// the trip to the map and back.
			var screen = Run(TestPhone.LoggedIn(), "tap fragment_areas_list", "tap search_bar_add_btn", "type editName Plac", "tap header_right_btn", "tap BtnSave");
			Assert.Contains("AreaItemAreaName TextView \"Plac\"", screen);
		}

		// An app account needs a login and a password of four characters; a wrong old password is refused.
		[Theory]
		[InlineData("", "Iga#1", "Podaj login oraz hasło")]
		[InlineData("iga", "Iga", "Hasło musi mieć conajmniej 4 znaki")]
		public void NewAccountNeedsALoginAndALongEnoughPassword(string login, string password, string message)
		{
			// Ticking checkBox_privilages on a person without an account shows the login and
			// password fields that are checked on save.
			var screen = Run(Family(), "tap Ola Zając", "tap btn_person_details_edit", "tap checkBox_privilages", "type editLogin " + login, "type editPassword " + password, "tap Zapisz");
			Assert.Contains(message, screen);
		}

		[Fact]
		public void WrongOldPasswordIsRefused()
		{
			// A mistyped old password is refused with the login error, not with a message of its
			// own.
			var screen = Run(Family(), "tap Adam Zając", "tap btn_person_details_edit", "tap BtnChangePassword", "type old_pass_field zle", "type new_pass_field Adam#2", "tap buttonSave");
			Assert.Contains("Błędny login lub hasło", screen);
		}

		// The account block is hidden for one's own record and in the business version.
		[Theory]
		[InlineData("k1002", "ewa", "Ewa#2024", "Ewa Zając", false)]
		[InlineData("transbud", "jan.kowalski", "Trans#2024", "Marek Wiśniewski", false)]
		[InlineData("k1002", "ewa", "Ewa#2024", "Adam Zając", true)]
		public void AccountBlockIsHiddenWhereTheCodeHidesIt(string id, string login, string pass, string person, bool shown)
		{
			// The first two rows are the two hiding cases, one's own record and the business
			// account; the third, another person on the family account, shows the block.
			var phone = TestPhone.LoggedIn(id, login, pass);
			var screen = Run(phone, "tap fragment_person_list", "tap " + person, "tap btn_person_details_edit");
			Assert.Equal(shown, screen.Contains("checkBox_privilages"));
			Assert.Equal(shown, screen.Contains("editLogin"));
		}

		// A person with an account is deleted only after the access is taken back.
		[Fact]
		public void PersonWithAnAccountIsDeletedAfterItsAccessIsRevoked()
		{
			var phone = Family();
			// The first delete attempt on a person with an account stops at a message and deletes
			// nothing.
			var screen = Run(phone, "tap Adam Zając", "tap btn_person_details_edit", "tap buttonCancel", "tap Tak");
			Assert.Contains("najpierw odebrać jej dostęp", screen);

			// Unticking checkBox_privilages and confirming takes the access back; after that the
			// same delete goes through and the list keeps two people.
			screen = Run(phone, "tap Ok", "tap checkBox_privilages", "tap Tak", "tap btn_person_details_edit", "tap buttonCancel", "tap Tak");
			Assert.Contains("personlist ListView 2 items", screen);
			Assert.DoesNotContain("Adam", screen);
		}
	}
}
