/*
 * Handles incoming Firebase messages whose data carries a "Notification" entry. It stores the
 * notification title and body as NotificationActivity's pending notification, then posts a system
 * notification whose tap opens NotificationActivity. Messages without that key are ignored, and an
 * exception while building the notification is written to the console instead of propagating.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using AndroidX.Core.App;
using Xamarin.Essentials;
using Firebase.Messaging;
using MyCar.Droid;
using MyCar.Shared.Firebase;

namespace MyCar.Droid.Firebase
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string NotificationMessageKey = "Notification";

        // Random value in [0, Int32.MaxValue), fixed per service instance; the pending intent's
        // request code is _id - 1, so it falls between -1 and Int32.MaxValue - 2 and cannot
        // overflow.
        readonly int _id;

        public MyFirebaseMessagingService()
        {
            _id = new Random().Next(0, Int32.MaxValue);
        }


        public override void OnMessageReceived(RemoteMessage message)
        {
            if (message.Data.TryGetValue(NotificationMessageKey, out string pn))
            {
                try
                {
                    // The title and body travel to NotificationActivity through this static field,
                    // not through intent extras, and it is set before the notification is posted.
                    NotificationActivity.PendingNotification = new PushNotification()
                    {
                        Title = message.GetNotification().Title,
                        Text = message.GetNotification().Body
                    };

                    var intent = new Intent(Platform.AppContext, typeof(NotificationActivity));
                    var stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(this);
                    stackBuilder.AddNextIntentWithParentStack(intent);
                    var pendingIntent = PendingIntent.GetActivity(Platform.AppContext, _id - 1, intent, (PendingIntentFlags)201326592);

                    var builder = new NotificationCompat.Builder(Platform.AppContext, SplashScreenActivity.ALARMS_CHANNEL_ID)
                        .SetSmallIcon(Resource.Drawable.ic_error_outline_white_24dp)
                        .SetContentTitle(message.GetNotification().Title)
                        .SetContentText(message.GetNotification().Body)
                        .SetAutoCancel(true)
                        .SetContentIntent(pendingIntent);

                    NotificationManagerCompat notificationManager = NotificationManagerCompat.From(Platform.AppContext);

                    // The notification id is always 0, so a new message replaces a notification
                    // from this service that is still showing rather than stacking beside it.
                    notificationManager.Notify(0, builder.Build());
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex);
                }

                return;
            }
        }
    }
}
