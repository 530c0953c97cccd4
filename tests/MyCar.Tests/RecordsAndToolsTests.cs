/*
 * Drives the app's record pages, reports, calculators, profile and social sign-in through the
 * scripted phone, each test starting from its own temporary data folder. Run splits
 * semicolon-joined command strings, sends the commands in order and fails at once if the phone
 * refuses one. Tests check the final screen text, sometimes cutting it at a section label or
 * picking out one line with Line. The shared Brakes script and Register leave the app in a known
 * state that later commands build on.
 */
using System;
using System.IO;
using System.Linq;
using FormsPhone;
using Xunit;

namespace MyCar.Tests
{
    // The records, reports, tools and social logins, driven through the phone as a user does them.
    public class RecordsAndToolsTests : IDisposable
    {
        /// <summary>
        /// A per-instance GUID folder keeps every test's phone data separate.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "mycar-f3-" + Guid.NewGuid().ToString("N"));
        readonly Phone phone;

        public RecordsAndToolsTests() => phone = Phone.Start(dir);

        /// <summary>
        /// The phone is closed before its folder is deleted recursively.
        /// </summary>
        public void Dispose()
        {
            phone.Dispose();
            Directory.Delete(dir, true);
        }

        // Runs the commands (a ';' in one splits it) and returns the last screen; none may be refused.
        string Run(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands.SelectMany(c => c.Split(';')))
            {
                screen = phone.Do(command);
                // A screen starting with "? " means the command was refused. The failure message
                // shows both the command and the screen to help locate the bad step.
                Assert.False(screen.StartsWith("? "), command + "\n" + screen);
            }
            return screen;
        }

        /// <summary>
        /// Registers through the start page's button name, leaving the app on Main with the
        /// account's default car.
        /// </summary>
        string Register() => Run("tap registerButton;type email u@x.com;type password secret1;type confirmPassword secret1;tap Register");

        /// <summary>
        /// Finds the first line whose text, leading spaces ignored, starts with the given prefix.
        /// First throws if no such line exists.
        /// </summary>
        static string Line(string screen, string start) => screen.Split('\n').First(l => l.TrimStart().StartsWith(start));

        /// <summary>
        /// Leaves a filled maintenance form, not yet saved, at odometer 1000 with a 5000 distance,
        /// so the item is due from 6000.
        /// </summary>
        const string Brakes = "tap Maintenance;tap ic_add.png;type Item Brakes;type Distance 5000;type Odometer 1000;type Cost 300";

        [Fact]
        public void CarsAreAddedEditedAndDeleted()
        {
            Register();
            // The dropdowns are chosen by index. Choosing a brand fills the model list the next
            // pick reads from.
            Assert.Contains("Model DropDown \"Camry\"", Run("tap My Cars;tap ic_add.png;type Name Family;item Brand 0;item Model 1;item Color 2"));
            Assert.Contains("Label \"Family\"", Run("tap editButton"));
            // Item 1 is the car just added, because the default car is item 0.
            Run("item listView 1;tap editButton;type Name Family2;tap editButton;back");
            Assert.Contains("Label \"Family2\"", Run("tap My Cars"));
            Assert.Contains("Dialog \"Deleted Cars\"", Run("item listView 1;tap Delete Car"));
            // Confirming the delete removes the car from the list.
            Assert.DoesNotContain("Family2", Run("tap Yes;back;tap My Cars"));
        }

        [Fact]
        public void LastCarCannotBeDeleted()
        {
            Register();
            // With only the default car, the delete is refused and the list keeps its one item.
            Assert.Contains("You can not delete the default car.", Run("tap My Cars;item listView 0;tap Delete Car"));
            Assert.Contains("listView SfListView [1 items]", Run("tap OK;back;back;tap My Cars"));
        }

        [Fact]
        public void FuelRecordsAreAddedEditedAndDeleted()
        {
            Register();
            // The free-text type field only appears once the fifth type, index 4, is picked.
            Assert.DoesNotContain("GasTypeOther", Run("tap Gas;tap ic_add.png"));
            Assert.Contains("GasTypeOther Text", Run("item GasTypeStr 4"));
            Run("type GasTypeOther Hydrogen;type Amount 20;type PricePerLiter 2.5;type Date 01/01/2026;tap editButton");
            var list = Run("tap ic_add.png;item GasTypeStr 1;type Amount 40;type PricePerLiter 2.5;tap editButton");
            // The second record is newer, so it is listed above the first.
            Assert.True(list.IndexOf("Amount: 40.00") < list.IndexOf("Amount: 20.00"), list); // newest first
            Assert.Contains("Label \"Amount: 35.00\"", Run("item listView 0;tap editButton;type Amount 35;tap editButton"));
            // Two records less one deleted leaves one.
            Assert.Contains("listView SfListView [1 items]", Run("item listView 0;tap Delete;tap Yes"));
        }

        [Theory]
        [InlineData("Gas", "item GasTypeStr 1;type PricePerLiter 2;type Amount abc", "Please enter a valid number.")]
        [InlineData("Gas", "item GasTypeStr 1;type PricePerLiter 2", "Please enter a valid number.")] // Amount left empty
        [InlineData("Gas", "item GasTypeStr 1;type PricePerLiter 2;type Amount 1234567890", "Password Must be 6 Character")]
        [InlineData("Maintenance", "type Item Brakes;type Odometer 100;type Cost -5", "Are you sure you want to move to the next step?")]
        [InlineData("Maintenance", "type Odometer 100;type Cost 5;type Item", "Required")]
        [InlineData("Oil", "type Amount 1;type Odometer 100;type Distance 5;type Date 01/01/2005", "التاريخ غير صالح")]
        public void InvalidValueShowsItsMessageAndIsNotSaved(string page, string fill, string message)
        {
            Register();
            // Fill may hold several semicolon-joined steps. Run splits them before the save.
            var screen = Run("tap " + page, "tap ic_add.png", fill, "tap editButton");
            Assert.Contains("Error \"" + message + "\"", screen);
            // The form is still open, showing the value was not saved.
            Assert.Contains("dataForm SfDataForm", screen);
        }

        [Fact]
        public void OilChangesAreAddedEditedAndDeleted()
        {
            Register();
            Assert.Contains("Label \"Amount: 120.00\"", Run("tap Oil;tap ic_add.png;type Amount 120;type Odometer 1500;type Distance 5000;tap OilFilter;tap editButton"));
            // The filter switch set before saving reads back as true.
            Assert.Contains("OilFilter Bool \"True\"", Run("item listView 0"));
            Assert.Contains("Label \"Amount: 130.00\"", Run("tap editButton;type Amount 130;tap editButton"));
            Assert.Contains("listView SfListView [0 items]", Run("item listView 0;tap Delete;tap Yes"));
        }

        [Fact]
        public void MaintenanceIsAddedEditedAndDeleted()
        {
            Register();
            // Saving maintenance shows a dialog that OK dismisses before the list is visible.
            Assert.Contains("Label \"Item: Brakes\"", Run(Brakes, "tap editButton;tap OK"));
            Assert.Contains("Label \"Item: Brake pads\"", Run("item listView 0;tap editButton;type Item Brake pads;tap editButton"));
            Assert.Contains("listView SfListView [0 items]", Run("item listView 0;tap Delete;tap Yes"));
        }

        [Fact]
        public void RemindersAreAddedEditedAndDeleted()
        {
            Register();
            // Index 3 of the repeat types is shown as Yearly.
            var list = Run("tap Repeat;tap ic_add.png;type Name Insurance;item RepeatTypeStr 3;type Date 12/20/2030;type Time 08:30;tap editButton");
            Assert.Contains("Label \"Yearly\"", list);
            Assert.Contains("Label \"8:30", list);
            // The switch is expected on and disabled after toggling IsRepeatBool.
            Assert.Contains("Switch [on, disabled]", Run("item listView 0;tap editButton;tap IsRepeatBool;tap editButton"));
            Assert.Contains("listView SfListView [0 items]", Run("item listView 0;tap Delete;tap Yes"));
        }

        [Fact]
        public void RecordWithOdometerShowsDueMaintenanceOrNothing()
        {
            Register();
            // Saving Brakes at 1000 lists it as done.
            Assert.Contains("actualList ListView [1 items]", Run(Brakes, "tap editButton"));
            // The 7000 reading is past Brakes' 1000 plus 5000, so it appears under expectedList.
            var due = Run("tap OK;back;tap Gas;tap ic_add.png;item GasTypeStr 1;type Amount 40;type PricePerLiter 2;type Odometer 7000;tap editButton");
            Assert.Contains("TextCell \"Item: Brakes | Odometer (Km/h): 1000\"", due.Split("expectedList")[1]);
            // A 500 reading is short of that point, so no odometer check page opens.
            Assert.DoesNotContain("CheckOdometerPage", Run("tap OK;tap ic_add.png;item GasTypeStr 1;type Amount 40;type PricePerLiter 2;type Odometer 500;tap editButton"));
        }

        [Fact]
        public void OdometerCheckListsDueAndDoneOrAsksForANumber()
        {
            Register();
            // Tyres falls due at 2000 plus 20000, and Brakes at 6000.
            Run(Brakes, "tap editButton;tap OK", "tap ic_add.png;type Item Tyres;type Distance 20000;type Odometer 2000;type Cost 800;tap editButton;tap OK;back");
            var screen = Run("tap Odometer:;type odometer 7000;tap Calculate");
            // At 7000 only Brakes is due. It sits after the "Expected" label, and Tyres sits
            // before it.
            Assert.Contains("Item: Tyres", screen.Split("Expected")[0]);
            Assert.Contains("Item: Brakes", screen.Split("Expected")[1]);
            Assert.Contains("Message \"Please enter a valid number.\"", Run("type odometer abc;tap Calculate"));
        }

        [Fact]
        public void ProfileIsShownAndEdited()
        {
            Register();
            // A new profile shows the empty read-only field with its hint.
            Assert.Contains("FullName Text [FullName, hint: Full Name, read-only]", Run("tap Menu;tap User Info"));
            Run("tap editButton;type FullName Jan Kowalski;type City Riyadh;tap editButton;back");
            var screen = Run("tap Menu;tap User Info");
            Assert.Contains("FullName Text \"Jan Kowalski\"", screen);
            Assert.Contains("City Text \"Riyadh\"", screen);
        }

        // Per day within one month (from the API, not the cached last month); per month across years.
        [Theory]
        [InlineData("11/01/2025", "11/30/2025", "LineSeries \"Maintenance\"", "9: 0, 10: 300, 11: 0", "Total: 300")]
        [InlineData("11/01/2025", "01/31/2026", "LineSeries \"Oil\"", "[11/2025: 0, 12/2025: 0, 1/2026: 120]", "Total: 420")]
        [InlineData("11/01/2025", "12/31/2026", "LineSeries \"Gas\"", "[11/2025: 0, 12/2025: 0, 1/2026: 0, 2/2026: 0, 3/2026: 0, 4/2026: 0, 5/2026: 0, 6/2026: 0, 7/2026: 0, 8/2026: 0, 9/2026: 0, 10/2026: 0, 11/2026: 40, 12/2026: 0]", "Total: 460")]
        public void ReportShowsTotalsAndSeriesForThePeriod(string from, string to, string series, string points, string total)
        {
            Register();
            Run(Brakes, "type Date 11/10/2025;tap editButton;tap OK;back");
            Run("tap Oil;tap ic_add.png;type Amount 120;type Odometer 500;type Distance 5000;type Date 01/05/2026;tap editButton;back");
            Run("tap Gas;tap ic_add.png;item GasTypeStr 1;type Amount 40;type PricePerLiter 2;type Date 11/03/2026;tap editButton;back");
            // Each date is typed as its own command, after the Reports page opens.
            var screen = Run("tap Reports", "type fromDate " + from, "type toDate " + to, "tap Submit");
            // Line takes only the row of the named series, so points from other series cannot
            // match.
            Assert.Contains(points, Line(screen, series));
            Assert.Contains("Label \"" + total + "\"", screen);
        }

        [Theory]
        [InlineData("type1", "4", "500 Drip/Leter")]
        [InlineData("type2", "4", "80 Drip/Leter")]
        [InlineData("type3", "4", "34 Drip/Leter")]
        [InlineData("type1", "four", "0 Drip/Leter")]
        public void FuelCalculatorGivesResultForTypeAndAmount(string type, string amount, string result)
        {
            Register();
            // The result label updates as the amount is typed, without a submit.
            Assert.Contains("result Label \"" + result + "\"", Run("tap Calculation", "tap " + type, "type amount " + amount));
        }

        // age: years since the car's model year ("x": not a year); plateDigit: last plate digit minus this year, so 0 has the year's parity.
        [Theory]
        [InlineData("3", 0, "Notes")]
        [InlineData("12", 0, "Tec")]
        [InlineData("8", 0, "Notes")]
        [InlineData("8", 1, "Tec")]
        [InlineData("x", 0, "Please enter a valid number.")]
        public void TechnicalInspectionCheckShowsItsAnswer(string age, int plateDigit, string message)
        {
            Register();
            // An age of 3 gives the current year minus 3, and "x" is typed unchanged to hit the
            // number check.
            var year = int.TryParse(age, out var years) ? (DateTime.Now.Year - years).ToString() : age;
            // The plate's last digit is the current year plus plateDigit, modulo 10. With 0 it
            // matches the year's last digit, and with 1 the parity flips.
            var screen = Run("tap Tec Inspection:", "type year " + year, "type plate 12-345-" + (DateTime.Now.Year + plateDigit) % 10, "tap Tec Inspection:");
            Assert.Contains("Message \"" + message + "\"", screen);
        }

        [Theory]
        [InlineData("facebookButton", "facebookEmail", "Log In")]
        [InlineData("googleButton", "googleEmail", "Next")]
        public void SocialSignInRegistersByTokenAndLogsIn(string button, string email, string confirm)
        {
            // No registration comes first, because the social login alone must create the account
            // and its default car.
            Run("tap " + button, "type " + email + " s@x.com", "tap " + confirm);
            // The account was created with its default car.
            Assert.Contains("Label \"Default Car\"", Run("tap My Cars"));
        }
    }
}
