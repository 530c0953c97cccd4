/*
 * Drives the app through a scripted phone the way a user would, covering start-up, registration,
 * login, logout, language, navigation, car choice, date filters, the offline notice and reminders.
 * Every test gets its own temporary data folder, because xUnit builds a new instance of the class
 * for each test and Dispose deletes the folder afterwards. The helpers send commands one at a time
 * and hand back the last screen, which is then checked as text. Accounts and records that a test
 * needs beforehand are created through the app's own services instead of through the screens.
 */
using System;
using System.IO;
using FormsPhone;
using MyCar.Models;
using MyCar.Services;
using Xunit;

namespace MyCar.Tests
{
    // The account and navigation jobs, played on the phone as a user does them, each on a phone with fresh data.
    public class AccountAndNavigationTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps parallel tests from sharing stored credentials or
        /// server data.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "mycar-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Not readonly, because Restart swaps in a new phone on the same folder.
        /// </summary>
        Phone phone;

        public AccountAndNavigationTests() => phone = Phone.Start(dir);

        /// <summary>
        /// The phone is disposed before the folder is deleted, and the delete is recursive, so
        /// everything the run wrote is removed.
        /// </summary>
        public void Dispose()
        {
            phone.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Only the screen after the last command is returned, and with no commands the result is
        /// null.
        /// </summary>
        string Do(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
                screen = phone.Do(command);
            return screen;
        }

        // A second start of the phone on the same data, as after the app was closed.
        string Restart(string culture = "en-US")
        {
            // The old phone has to be closed first so the new one starts from what was saved, not
            // from a running session.
            phone.Dispose();
            phone = Phone.Start(dir, culture);
            return phone.Screen();
        }

        /// <summary>
        /// The defaults make a valid registration. Each test passes a different email, password or
        /// confirmation to reach one error.
        /// </summary>
        string Register(string email = "ann@example.com", string password = "secret1", string confirm = "secret1") =>
            Do("tap Register New Account", "type email " + email, "type password " + password, "type confirmPassword " + confirm, "tap Register");

        // An account made earlier (through the API, as the app's service sends it).
        static void SignUp(string email = "ann@example.com") => new RegisterService().RegisterAsync(email, "", "secret1", "secret1").Wait();

        /// <summary>
        /// Reads the shared ApplicationData singleton, so it only has a value after a login has
        /// picked a car.
        /// </summary>
        static string CarID => ApplicationData.Instance.SelectedCar.ID;

        [Fact]
        public void StartShowsStartPageThenWithStoredCredentialsLogsInToTheUsersData()
        {
            // Before any account exists, the start screen shows the login button.
            Assert.Contains("loginButton Button", phone.Screen());
            Register();

            // Registering stored the credentials, so the second start should skip the start page
            // and open Main.
            var screen = Restart();

            Assert.Contains("Main \"My Car\"", screen);
            // The new account's data is loaded, so the car list shows the default car.
            Assert.Contains("Default Car | BMW", Do("tap ic_car_w.png"));
        }

        [Fact]
        public void RegisterLogsInAndOpensMain()
        {
            Assert.Contains("Main \"My Car\"", Register());
        }

        [Theory]
        [InlineData("", "secret1", "secret1", "Error In Connection To FaceBook.")]
        [InlineData("ann@", "secret1", "secret1", "Something went wrong,Try Again")]
        [InlineData("ann@example.com", "abc", "abc", "Something went wrong,Try Again")]
        [InlineData("ann@example.com", "secret1", "secret2", "Try Another Email")]
        [InlineData("taken@example.com", "secret1", "secret1", "Something went wrong,Try Again")]
        public void RegisterShowsEachFieldError(string email, string password, string confirm, string message)
        {
            // The address is registered beforehand so that the second registration with it is the
            // one that gets refused.
            if (email.StartsWith("taken"))
                SignUp(email); // the server refuses an address it knows
            var screen = Register(email, password, confirm);

            Assert.Contains("message Label \"" + message + "\"", screen);
            // Every error row must keep the user off Main.
            Assert.DoesNotContain("Main \"My Car\"", screen);
        }

        [Fact]
        public void LogInWithEmailAndPasswordOpensMain()
        {
            SignUp();
            Do("tap Log in with your email", "type Email ann@example.com", "type Password secret1");

            Assert.Contains("Main \"My Car\"", Do("tap Login"));
        }

        [Theory]
        [InlineData("", "Error In Connection To FaceBook.")]
        [InlineData("wrong", "This Email is already in use")]
        [InlineData("net off", "No Internet Connection!")]
        public void LogInShowsItsErrors(string password, string message)
        {
            // The account exists, so only the password decides the outcome.
            SignUp();
            Do("tap Log in with your email", "type Email ann@example.com");
            // "net off" types the correct password and then cuts the network, so the only possible
            // failure is the connection.
            if (password == "net off") Do("type Password secret1", "net off");
            else if (password != "") Do("type Password " + password);

            Assert.Contains("Label \"" + message + "\"", Do("tap Login"));
            // A failed login stores nothing, so the next start still lands on the start page.
            Assert.Contains("StartPage", Restart());
        }

        [Fact]
        public void StoredCredentialsTheServerRefusesLeadToTheStartPage()
        {
            Register();
            phone.Dispose();
            // The phone is closed before the file in the data folder is removed, which leaves the
            // stored login with no account behind it.
            File.Delete(Path.Combine(dir, "api.json"));

            Assert.Contains("loginButton Button", Restart());
            // The second restart checks that the refused credentials do not bring back an
            // automatic login.
            Assert.Contains("loginButton Button", Restart());
        }

        [Fact]
        public void LogOutAsksThenReturnsToTheStartPage()
        {
            Register();
            // "No" keeps the session, and Home leads back to Main.
            Assert.Contains("Main \"My Car\"", Do("tap Menu", "tap Logout", "tap No", "tap Home"));

            Assert.Contains("loginButton Button", Do("tap Menu", "tap Logout", "tap Yes"));
            // After "Yes" the stored login is gone, so a new start also shows the start page.
            Assert.Contains("loginButton Button", Restart());
        }

        [Fact]
        public void ChangeLanguageAsksThenTurnsTheFlowDirectionAndTheTexts()
        {
            Register();
            // Declining leaves the layout left-to-right.
            Assert.DoesNotContain("rtl", Do("tap Menu", "tap Change Language", "tap No"));

            Assert.Contains("Main \"سيارتي\" [rtl]", Do("tap Change Language", "tap Yes"));
            // The chosen language and direction survive a restart.
            Assert.Contains("Main \"سيارتي\" [rtl]", Restart());
            // The menu is now driven by its translated labels, and confirming switches back to
            // left-to-right English.
            Assert.DoesNotContain("rtl", Do("tap القائمة", "tap تغيير اللغة", "tap نعم"));
            Assert.Contains("Main \"My Car\"", phone.Screen());
        }

        [Fact]
        public void SideMenuAndHomeTilesOpenTheirPages()
        {
            Register();
            // Pairs of what is tapped and which page should open. The last two are home tiles
            // whose titles end in a colon.
            var pages = new[] { ("My Cars", "CarPage"), ("Gas", "GasPage"), ("Oil", "OilPage"), ("Maintenance", "MaintenancePage"), ("Repeat", "RepeatPage"),
                ("Reports", "ReportPage"), ("Calculation", "CalcPage"), ("Odometer:", "CheckOdometer"), ("Tec Inspection:", "CheckLicense") };
            foreach (var (title, page) in pages)
            {
                // The four leading spaces match the page's depth under the navigation page in the
                // screen dump. Each page is opened once from a home tile and once from the side
                // menu.
                Assert.Contains("    " + page + " ", Do("tap " + title));
                Assert.Contains("    Main ", Do("back"));
                Assert.Contains("    " + page + " ", Do("tap Menu", "tap " + title));
                Do("back");
            }
            Assert.Contains("    UserInfoPage ", Do("tap Menu", "tap User Info"));

            var home = Do("tap Menu", "tap Home");
            // Home leaves Main as the only page under the navigation page.
            Assert.Contains("  NavigationPage \"My Car\"\n    Main ", home);
            // Back on that root asks to close the app instead of leaving.
            Assert.Contains("Dialog \"Close\"", Do("back"));
        }

        // Adds a second car with a fuel record to the account (through the API, as the app's services send them).
        void AddCarWithFuel(DateTime date)
        {
            // Result blocks until the service returns the new car's ID, and that ID is then used
            // for the fuel record.
            var id = new CarService().AddCarAsync(new CarModel { Name = "Van", Brand = "Kia", Model = "Rio", Color = "Red", Engine = "" }).Result;
            AddFuel(id.ToString(), date);
        }

        static void AddFuel(string carID, DateTime date) =>
            new GasService().AddGasAsync(new GasModel { CarID = carID, GasType = "1", Amount = "40", PricePerLiter = "2", Odometer = "1000", Date = date }).Wait();

        // pl-PL writes dates with dots, which the API does not read
        [Theory]
        [InlineData("en-US")]
        [InlineData("pl-PL")]
        public void ChoosingTheActiveCarLoadsItsData(string culture)
        {
            // Both records are made while logged in, and the restart then runs under the given
            // culture.
            Register();
            AddCarWithFuel(DateTime.Today);
            Restart(culture);
            // The default car has no fuel, so its list is empty.
            Assert.Contains("listView SfListView [0 items]", Do("tap Gas"));

            // Item 1 is the second car. The wait gives its data time to load before the screen is
            // read.
            var screen = Do("tap ic_car_w.png", "item carList 1", "wait 2");

            Assert.DoesNotContain("SelectCarPage", screen);
            Assert.Contains("listView SfListView [1 items]", screen);
            // The choice is also kept in the shared ApplicationData, not only on screen.
            Assert.Equal("Van", ApplicationData.Instance.SelectedCar.Name);
        }

        [Fact]
        public void FilterByDatesReloadsTheListAndRefusesFromAfterTo()
        {
            Register();
            // One record from today and one from three months ago. The default view shows only the
            // first.
            AddFuel(CarID, DateTime.Today);
            AddFuel(CarID, DateTime.Today.AddMonths(-3));
            Restart();
            Assert.Contains("[1 items]", Do("tap Gas"));

            var today = DateTime.Today.ToString("MM/dd/yyyy");
            // A from-date one day after the to-date must be refused.
            var refused = Do("tap ic_Filter.png", "type fromDate " + DateTime.Today.AddDays(1).ToString("MM/dd/yyyy"), "type toDate " + today, "tap Submit");
            Assert.Contains("Message \"Invalid Date\"", refused);

            // After OK, only the from-date moves to four months back and the to-date stays at
            // today, so the range now covers both records.
            var screen = Do("tap OK", "type fromDate " + DateTime.Today.AddMonths(-4).ToString("MM/dd/yyyy"), "tap Submit");
            Assert.DoesNotContain("FilterPage", screen);
            Assert.Contains("[2 items]", screen);
        }

        [Fact]
        public void OfflineNoticeComesAndGoesWithTheNetwork()
        {
            Register();

            // Cutting the network brings up the notice on its own, without any command to open it.
            Assert.Contains("message Label \"No Internet Connection!\"", Do("net off"));
            Assert.DoesNotContain("NotConnectedPopup", Do("net on"));
        }

        [Fact]
        public void DueReminderShowsItsMessageOnMainAndOkClosesIt()
        {
            Register();
            // The reminder is due today, so it fires as soon as the app has restarted.
            new RepeatService().AddRepeatAsync(new RepeatModel { CarID = CarID, Name = "Tyres", RepeatType = "1", IsRepeat = "True", Date = DateTime.Today, Time = DateTime.Today, Note = "Check the tyres" }).Wait();
            Restart();

            // The message appears when the user comes back to Main.
            var screen = Do("tap Gas", "back");
            Assert.Contains("name Label \"Tyres\"", screen);
            Assert.Contains("message Label \"Check the tyres\"", screen);
            Assert.DoesNotContain("MessagesPage", Do("tap OK"));
            // Once OK closes it, a second return to Main does not show it again.
            Assert.DoesNotContain("MessagesPage", Do("tap Gas", "back"));
        }

        [Fact]
        public void BackOnTheRootPageAsksToCloseTheApp()
        {
            Register();
            Assert.Contains("    Main ", Do("tap Gas", "back"));

            Assert.Contains("Message \"Are you sure you want to close the app?\"", Do("back"));
            Assert.Contains("    Main ", Do("tap No"));
            // Confirming reports a closed app, and that is the whole screen.
            Assert.Equal("(the app is closed)\n", Do("back", "tap Yes"));
        }
    }
}
