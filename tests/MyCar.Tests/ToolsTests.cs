using System;
using System.Globalization;
using Acr.UserDialogs;
using MyCar.ViewModels;
using Prism.Navigation;
using Xunit;

namespace MyCar.Tests
{
    public class ToolsTests
    {
        public ToolsTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Theory]
        [InlineData(1, "10", "200 Drip/Leter")]
        [InlineData(2, "10", "200 Drip/Leter")]
        [InlineData(3, "10", "85 Drip/Leter")]
        [InlineData(1, "ten", "0 Drip/Leter")]
        public void FuelCalculatorGivesResultForTypeAndAmount(int type, string amount, string result)
        {
            var vm = new CalcPageViewModel(new PageNavigationService());

            vm.Type = type;
            vm.Amount = amount;

            Assert.Equal(result, vm.Result);
        }

        // age: years since the car's model year ("x": not a year); plateDigit: last plate digit minus this year, so 0 has the year's parity.
        [Theory]
        [InlineData("3", 0, "Tec Inspection:", "Notes")]
        [InlineData("12", 0, "Tec Inspection:", "Tec")]
        [InlineData("8", 0, "Tec Inspection:", "Notes")]
        [InlineData("8", 1, "Tec Inspection:", "Tec")]
        [InlineData("x", 0, "Alert", "Please enter a valid number.")]
        public void TechnicalInspectionCheckShowsItsAnswer(string age, int plateDigit, string title, string message)
        {
            var vm = new CheckLicenseViewModel(new PageNavigationService());
            vm.YearCar = int.TryParse(age, out var years) ? (DateTime.Now.Year - years).ToString() : age;
            vm.Plat = "12-345-" + (DateTime.Now.Year + plateDigit) % 10;

            vm.CheckLic.Execute(null);

            var shown = ((UserDialogsImpl)UserDialogs.Instance).LastShown;
            Assert.Equal(title, shown.Title);
            Assert.Equal(message, shown.Message);
            shown.Tap(shown.Buttons[0]);
        }
    }
}
