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
			Assert.Contains("== (closed) ==", new TestPhone().Do("tap Wyjdź"));
		}

		[Fact]
		public void BackFromStreetViewGivesTheMapAsItWas()
		{
			var phone = TestPhone.LoggedIn();
			var screen = Run(phone, "tap mapTypeButtonSatelite", "tap WX 12345 Sprinter 1", "tap streetViewButton", "back", "wait 3");

			Assert.Contains("MapSurface \"satellite map\"", screen);
			Assert.Contains("mapTypeButtonSatelite RadioButton \"Satelita\" [x]", screen);
			Assert.Contains("lblVehicle TextView \"WX 12345 Sprinter 1\"", screen);
			Assert.Contains("options: Wszystkie pojazdy | Daily", screen);
		}
	}
}
