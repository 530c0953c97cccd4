using Android.App;
using Android.Content;
using Android.OS;

namespace MyCar.Droid
{
	/// <summary>
	/// Launcher. Creates the notification channel used for pushed alarms, opens MainActivity and
	/// closes itself, so Back from MainActivity does not return here.
	/// </summary>
	[Activity(Label = "MyCar Business", Icon = "@drawable/ic_mycar_2", MainLauncher = true, NoHistory = true)]
	public class SplashScreenActivity : Activity
	{
		public const string ALARMS_CHANNEL_ID = "mycar_alarms";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			CreateNotificationChannel();
			StartActivity(new Intent(this, typeof(MainActivity)));
			Finish();
		}

		void CreateNotificationChannel()
		{
			// Channels exist from Android 8.0; older systems show notifications without one.
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
				return;

			var channel = new NotificationChannel(ALARMS_CHANNEL_ID, "Alarmy", NotificationImportance.High)
			{
				Description = "Powiadomienia o alarmach pojazdów"
			};
			var manager = (NotificationManager)GetSystemService(NotificationService);
			manager.CreateNotificationChannel(channel);
		}
	}
}
