/*
 * Runs the connection test in two stages. The first is a local check of the active network, which
 * stops early with a warning. The second is a status request whose callback measures the round
 * trip and reports a timeout, success with the milliseconds, or the result code. The activity and
 * progress bar are stored at construction and used from the callback.
 */
using Android.App;
using Android.Net;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;

namespace MyCar.Droid
{
    /// <summary>
    /// Connection test of the settings screen: checks the phone's network, then asks the service
    /// for the vehicles' status and reports the outcome. The progress bar shows while it runs.
    /// </summary>
    public class iTekConnect
    {
        readonly Activity Activity;
        readonly ProgressBar Progress;

        public iTekConnect(Activity activity, ProgressBar progress)
        {
            Activity = activity;
            Progress = progress;
        }

        public void CheckNow()
        {
            var cm = (ConnectivityManager)Activity.GetSystemService(Android.Content.Context.ConnectivityService);
            NetworkInfo net = cm.ActiveNetworkInfo;
            // ActiveNetworkInfo is null when there is no default network. A network that is still
            // connecting also counts as available.
            if (net == null || !net.IsConnectedOrConnecting)
            {
                MessageCenter.ShowMessage(Activity, Resource.String.warning_noInternet);
                return;
            }

            Progress.Visibility = ViewStates.Visible;
            var started = System.DateTime.Now;
            CacheMgr.GetStatusVehiclesAsync(request =>
            {
                // Measured in the callback before the UI post, so time spent waiting in the UI
                // queue is not added to the reported time.
                var time = (System.DateTime.Now - started).TotalMilliseconds;
                Activity.RunSafeOnUiThread(() =>
                {
                    Progress.Visibility = ViewStates.Gone;
                    if (request.RequestResult == ReqResult.Timeout)
                        MessageCenter.ShowMessage(Activity, "Brak odpowiedzi serwera");
                    else if (request.ResultCode == ResultCodes.Ok)
                        MessageCenter.ShowMessage(Activity, $"Połączenie z serwerem działa (odpowiedź w {time:F0} ms)");
                    else
                        MessageCenter.ShowMessage(Activity, request.ResultCode);
                });
            });
        }
    }
}
