using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Firebase.Messaging;
using System;
using TTools.Log;

namespace MyCar.Droid.Firebase
{
    /// <summary>
    ///     Service for token updates.
    /// </summary>
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseMessagingService
    {
        // Only logs the new token; nothing here sends it anywhere.
        public override void OnNewToken(string token) // called when token is changed (called during the first-time app installation)
        {
            base.OnNewToken(token);
            Logs.Log(Logs.LogLevel.DEBUG, "Refreshed token: " + token);
        }

        /// <summary>
        ///     Get token.
        /// </summary>
        /// <returns></returns>
        public static string GetToken()
        {
            try
            {
                // Blocks the calling thread until the token task finishes. Tasks.Await refuses the
                // UI thread, which the login calls this from, so it waits on a worker thread.
                var token = System.Threading.Tasks.Task.Run(() => global::Android.Gms.Tasks.TasksClass.Await(FirebaseMessaging.Instance.GetToken())).Result.ToString();

                return token;
            }
            catch (Exception ex)
            {
                // Any failure is logged and returns null, so callers must handle a missing token.
                Logs.Log(Logs.LogLevel.FATAL, ex);

                return null;
            }
        }

        /// <summary>
        ///     Generate a new token.
        /// </summary>
        public static void ResetToken()
        {
            try
            {
                // The deletion is not awaited; a new token arrives later through OnNewToken.
                FirebaseMessaging.Instance.DeleteToken();
            }
            catch (Exception ex)
            {
                Logs.Log(Logs.LogLevel.FATAL, ex);
            }
        }
    }
}
