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
		public void BusinessAccountLogsInToTheFirstTile()
		{
			var screen = TestPhone.LoggedIn().Do("wait 1");

			Assert.Contains("== MainActivity ==", screen);
			Assert.Contains("fragment_current_position", screen);
		}
	}
}
