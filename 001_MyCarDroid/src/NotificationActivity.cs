using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using MyCar.Shared.Firebase;

namespace MyCar.Droid
{
	/// <summary>
	/// Lists the push notifications received while the app runs, newest first. The message service
	/// leaves the latest one in PendingNotification, and it joins the list when this screen shows.
	/// </summary>
	[Activity(Label = "Powiadomienia")]
	public class NotificationActivity : BaseActivity
	{
		public static PushNotification PendingNotification { get; set; }

		static readonly List<PushNotification> Received = new List<PushNotification>();

		ListView NotificationsList;
		TextView EmptyText;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			var layout = new LinearLayout(this) { Orientation = Orientation.Vertical };
			layout.AddView(new TextView(this) { Text = "Powiadomienia", TextSize = 20 });
			EmptyText = new TextView(this) { Text = "Brak powiadomień" };
			layout.AddView(EmptyText);
			NotificationsList = new ListView(this);
			layout.AddView(NotificationsList);
			SetContentView(layout);
		}

		protected override void OnResume()
		{
			base.OnResume();

			if (PendingNotification != null)
			{
				Received.Insert(0, PendingNotification);
				PendingNotification = null;
			}

			EmptyText.Visibility = Received.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
			NotificationsList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, Received.Select(n => n.Title + "\n" + n.Text).ToList());
		}
	}
}
