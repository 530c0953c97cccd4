/*
 * Shows one vehicle's e-TOLL details and lets the user switch data sending on or off. OnCreateView
 * binds the views, wires the handlers and fills them once through SetContent. A timer that runs
 * only between OnResume and OnPause refreshes the "data age" label every second. A state change
 * goes to CacheMgr with a completion callback. The callback runs on the UI thread, shows errors or
 * a retry prompt, or updates the local SendToEtoll flag and redraws. SetContent, UpdateStatusTime,
 * BtnWarning_Click and StateChangeBtn_Click are virtual, so a subclass can reuse this screen for
 * another service.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using AppsLibrary.Communication.MyCarWebService;
using Autolog.Requests;
using DataObjects;
using TTools.Log;
using Xamarin.Essentials;
using Timer = System.Timers.Timer;
using Alfa.DataTypes;

namespace MyCar.Droid
{
    public class FragmentEtollDetails : BaseFragment
    {
        public override string Name { get; set; } = "Szczegóły e-TOLL";

        protected VehicleLisObject Vehicle;
        protected TextView LblUpdateTime;
        protected TextView LblDriver;
        protected TextView LblAddress;
        protected TextView LblState;
        protected TextView LblBusinessNumber;
        protected TextView LblPin;

        protected ImageView ImgState;
        protected ImageView ImgSwitchState;

        protected View ShareBtn;
        protected View StateChangeBtn;

        protected TextView LblBusinessInfo;
        protected TextView LblWarning;

        protected ImageView ImgWarning;
        protected View BtnWarning;
        protected View WarningLayout;
        /// <summary>
        /// This is a System.Timers.Timer, so Elapsed fires off the UI thread and its handler has to
        /// marshal back before touching views.
        /// </summary>
        private Timer UpdateTimeTimer;

        public FragmentEtollDetails(VehicleLisObject vehicle)
        {
            Vehicle = vehicle;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_etoll_details, container, false);
            var headerView = view.FindViewById<HeaderView>(Resource.Id.headerView);
            headerView.Title = Vehicle.ModelName;

            LblUpdateTime = view.FindViewById<TextView>(Resource.Id.LblUpdateTime);
            LblDriver = view.FindViewById<TextView>(Resource.Id.LblDriver);
            LblAddress = view.FindViewById<TextView>(Resource.Id.LblAddress);

            LblState = view.FindViewById<TextView>(Resource.Id.LblState);
            LblBusinessNumber = view.FindViewById<TextView>(Resource.Id.LblBusinessNumber);
            LblBusinessInfo = view.FindViewById<TextView>(Resource.Id.LblBusinessInfo);
            LblPin = view.FindViewById<TextView>(Resource.Id.LblPin);

            ImgState = view.FindViewById<ImageView>(Resource.Id.ImgState);
            ImgSwitchState = view.FindViewById<ImageView>(Resource.Id.ImgSwitchState);

            ShareBtn = view.FindViewById(Resource.Id.ShareBtn);
            StateChangeBtn = view.FindViewById(Resource.Id.btnStateChange);
            BtnWarning = view.FindViewById(Resource.Id.BtnWarning);
            WarningLayout = view.FindViewById(Resource.Id.WarningLayout);
            LblWarning = view.FindViewById<TextView>(Resource.Id.LblWarning);
            ImgWarning = view.FindViewById<ImageView>(Resource.Id.ImgWarning);


            // The interval is 1000 ms. The timer is only created and subscribed here; OnResume
            // starts it, so the age label first updates about one second after the fragment
            // resumes.
            UpdateTimeTimer = new Timer(1000);
            UpdateTimeTimer.Elapsed += UpdateTimeTimerOnElapsed;

            var mapImage = view.FindViewById(Resource.Id.map_image);
            mapImage.Click += MapImage_Click;
            ShareBtn.Click += ShareBtn_Click;
            // The handlers are bound as virtual method groups, so a subclass override of
            // StateChangeBtn_Click receives the click instead of this class's version.
            StateChangeBtn.Click += StateChangeBtn_Click;

            // Without the EtollActivate permission, the toggle is greyed out and disabled, and an
            // explanatory label is made visible. Nothing else on the screen changes.
            if (!MyCarWebService.Instance.IsPermitted(EMyCarPermission.EtollActivate))
            {
                StateChangeBtn.SetBackgroundResource(Resource.Drawable.button_pink_rounded_corners_disabled);
                StateChangeBtn.Enabled = false;

                var LblChangeStateInfo = view.FindViewById(Resource.Id.LblChangeStateInfo);
                LblChangeStateInfo.Visibility = ViewStates.Visible;
            }

            BtnWarning.Click += BtnWarning_Click;
            ImgWarning.SetColorFilter(Color.White);

            // SetContent is virtual, so in a subclass this call already renders that subclass's
            // service state.
            SetContent();

            return view;
        }

        protected virtual void BtnWarning_Click(object sender, EventArgs e)
        {
            GoToHelpPage("https://support.fleetvendor.example/portal/pl/kb/articles/etollmobilna");
        }

        /// <summary>
        /// The address is parsed before the try block, so a malformed address throws to the caller.
        /// Exceptions from opening the browser are swallowed and leave the screen unchanged.
        /// </summary>
        protected async void GoToHelpPage(string address)
        {
            var uri = new Uri(address);
            try
            {
                await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Fills every data label from Vehicle. It is called once at creation and again after each
        /// successful state change, so it must be safe to run repeatedly.
        /// </summary>
        protected virtual void SetContent()
        {
            LblDriver.Text = Vehicle.DriverName;
            LblAddress.Text = Vehicle.Address;
            LblWarning.SetText(GetAttributedString("Pojazd nie wysyła danych do e-TOLL,", "\r\nistnieje ryzyko kary!"), TextView.BufferType.Spannable);

            // The warning banner appears only for Inactive. Active, Stopped and any other state
            // hide it.
            WarningLayout.Visibility = (Vehicle.EtollState == ETollStatus.Inactive ? ViewStates.Visible : ViewStates.Gone);

            LblBusinessInfo.Text = "Dane niezbędne do przypisania urządzenia do pojazdu w systemie e-TOLL";


            // Inactive and Stopped share the same text but use different icons. A state outside
            // these three leaves the icon and label as they were.
            switch (Vehicle.EtollState)
            {
                case ETollStatus.Active:
                    ImgState.SetImageResource(Resource.Drawable.icn_check);
                    LblState.SetText(GetAttributedString("Wysyła", " dane do e-TOLL"), TextView.BufferType.Spannable);
                    break;
                case ETollStatus.Inactive:
                    ImgState.SetImageResource(Resource.Drawable.icn_alert);
                    LblState.SetText(GetAttributedString("Nie wysyła", " danych do e-TOLL"), TextView.BufferType.Spannable);
                    break;
                case ETollStatus.Stopped:
                    ImgState.SetImageResource(Resource.Drawable.icn_wykrzyknik);
                    LblState.SetText(GetAttributedString("Nie wysyła", " danych do e-TOLL"), TextView.BufferType.Spannable);
                    break;

            }

            // The slider reflects the requested switch SendToEtoll, not the reported EtollState,
            // so the two can disagree until the server reports the change.
            if (Vehicle.Vehicle.SendToEtoll)
            {
                ImgSwitchState.SetImageResource(Resource.Drawable.slider_pink_right);
            } else
            {
                ImgSwitchState.SetImageResource(Resource.Drawable.slider_pink_left);
            }
            LblBusinessNumber.Text = Vehicle.Vehicle.BusinessNumber;
            LblPin.Text = Vehicle.Vehicle.DevicePin;
        }

        /// <summary>
        /// Builds text whose first part is bold. For "Wysyła" plus " dane do e-TOLL", the bold span
        /// covers indexes 0–5 and the rest stays normal. ExclusiveExclusive keeps text inserted at
        /// either edge from becoming bold.
        /// </summary>
        protected SpannableString GetAttributedString(string boldText, string normalText)
        {
            var spannableString = new SpannableString(boldText + normalText);

            spannableString.SetSpan(new StyleSpan(TypefaceStyle.Bold), 0, boldText.Length, SpanTypes.ExclusiveExclusive);

            return spannableString;
        }

        private void UpdateTimeTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Moves the label update from the timer's pool thread onto the UI thread through the
            // Activity.
            Activity.RunSafeOnUiThread(UpdateStatusTime);
        }

        /// <summary>
        /// Computes the age as UtcNow minus the state time converted by Tools.FromMyCarTime. A
        /// missing timestamp shows " - " instead.
        /// </summary>
        protected virtual void UpdateStatusTime()
        {
            if (Vehicle.EtollStateTime != null)
            {
                LblUpdateTime.Text = $"Dane pobrane {GetTimeFormat(DateTime.UtcNow - Tools.FromMyCarTime(Vehicle.EtollStateTime.Value))} temu";
            }
            else
            {
                LblUpdateTime.Text = " - ";
            }

        }

        /// <summary>
        /// Picks the coarsest unit that applies. 27 h 20 min gives "1 d 3 h", 125 min gives "2:05
        /// h", 5 min 30 s gives "5 min" and 45 s gives "45 sek".
        /// </summary>
        public static string GetTimeFormat(TimeSpan time)
        {
            if (time.TotalHours > 24)
            {
                return string.Format("{0:%d} d {0:%h} h", time);
            }
            else if (time.TotalMinutes > 60)
            {
                return string.Format("{0:%h\\:mm} h", time);
            }
            else if (time.TotalSeconds > 60)
            {
                return string.Format("{0:%m} min", time);
            }
            else
            {
                return string.Format("{0:%s} sek", time);
            }
        }

        private async void ShareBtn_Click(object sender, EventArgs e)
        {
            // Sharing is refused only when both the business number and the PIN are empty. If just
            // one is set, the other is shared as a blank value.
            if (string.IsNullOrEmpty(Vehicle.Vehicle.BusinessNumber) && string.IsNullOrEmpty(Vehicle.Vehicle.DevicePin))
            {
                MessageCenter.ShowMessage(Activity, "Brak danych do udostępnienia");
                return;
            }
            var request = new ShareTextRequest();
            request.Text = $"Nazwa pojazdu: {Vehicle.Vehicle.UniqName}\r\nNumer biznesowy: {Vehicle.Vehicle.BusinessNumber}\r\nPIN:{Vehicle.Vehicle.DevicePin}\r\nDane z systemu MyCar www.fleetvendor.example";
            request.Title = "Udostępnij numer biznesowy oraz PIN";

            await Share.RequestAsync(request);
        }

        private void MapImage_Click(object sender, EventArgs e)
        {
            // The map screen needs Google Play Services. On success it replaces the fragment with
            // the vehicle's current position; otherwise it shows the system's resolution dialog
            // for that status code.
            int status = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Activity);
            if (status == Android.Gms.Common.ConnectionResult.Success)
            {
                (Activity as MainActivity)?.ReplaceFragment(new FragmentCurrentPosition(Vehicle.IdVehicle));
            }
            else // Google Play Services are not available
            {
                Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorDialog(Activity, status, 0).Show();
            }
        }

        /// <summary>
        /// Turning sending off asks for confirmation first, while turning it on calls the server
        /// straight away. The branch depends on the local SendToEtoll flag.
        /// </summary>
        protected virtual void StateChangeBtn_Click(object sender, EventArgs e)
        {
            if (Vehicle.Vehicle.SendToEtoll)
            {
                ShowDeactivateAlert("Czy na pewno wyłączyć wysyłanie danych do e-TOLL?", "\r\nDane nie będą wysyłane do momentu ponownego włączenia. W tym czasie jazda po drogach płatnych może skutkować karą 1500 zł/dzień!\r\n\r\nZa 5 min wyłączymy wysyłanie danych do e-TOLL\r\n", DeactivateEtoll);
            }
            else
            {
                ActivateEtoll();
            }
        }

        /// <summary>
        /// Shared by subclasses for their own services. The positive button runs deactivateAction,
        /// and the negative button only closes the dialog.
        /// </summary>
        protected void ShowDeactivateAlert(string alertTitle, string alertText, Action deactivateAction)
        {
            var alert = new Android.App.AlertDialog.Builder(Activity);
            alert.SetTitle(alertTitle);
            alert.SetMessage(alertText);
            alert.SetPositiveButton("Wyłącz", (sender, args) => { deactivateAction(); });
            alert.SetNegativeButton("Anuluj", (sender, args) => { });

            var alertDialog = alert.Create();
            // The button colours are set in ShowEvent because the dialog's buttons are fetched
            // only once it is being shown.
            alertDialog.ShowEvent += (sender, args) =>
            {
                var btnPositive = (Button)alertDialog.GetButton((int)DialogButtonType.Positive);
                btnPositive.SetTextColor(Color.Red);
                var btnNegative = (Button)alertDialog.GetButton((int)DialogButtonType.Negative);
                btnNegative.SetTextColor(Color.LightGray);
            };

            alertDialog.Show();
        }

        private void ActivateEtoll()
        {
            (Activity as MainActivity)?.ShowIndicator();
            // The progress indicator stays up until ActivateEtollComplete hides it in one of its
            // three branches.
            CacheMgr.EtollActivationChanage(Vehicle.IdVehicle, true, ActivateEtollComplete);
        }
        /// <summary>
        /// The callback may arrive off the UI thread, so all handling is posted to it. A
        /// communication failure offers a retry that calls ActivateEtoll again. A non-Ok result
        /// code shows that code. Success updates the local flag.
        /// </summary>
        private void ActivateEtollComplete(AppsLibrary.Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                if (request.RequestResult == AppsLibrary.ReqResult.CommunicationException)
                {
                    MainActivity.Log("Timeout");
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), ActivateEtoll);
                    (Activity as MainActivity)?.HideIndicator();
                    return;
                }

                if (request.ResultCode != ResultCodes.Ok)
                {
                    MessageCenter.ShowMessage(Activity, request.ResultCode);
                    (Activity as MainActivity)?.HideIndicator();
                    return;
                }

                // Only the local flag changes here; EtollState itself is not touched, so the
                // status icon keeps its previous value.
                Vehicle.Vehicle.SendToEtoll = true;
                SetContent();
                (Activity as MainActivity)?.HideIndicator();
            });
        }

        private void DeactivateEtoll()
        {
            (Activity as MainActivity)?.ShowIndicator();
            // Mirrors ActivateEtoll with false, and is reached only through the confirmation
            // dialog's positive button.
            CacheMgr.EtollActivationChanage(Vehicle.IdVehicle, false, DeactivateEtollComplete);
        }
        private void DeactivateEtollComplete(AppsLibrary.Request request)
        {
            Activity.RunSafeOnUiThread(() =>
                {
                    if (request.RequestResult == AppsLibrary.ReqResult.CommunicationException)
                    {
                        MainActivity.Log("Timeout");
                        MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), DeactivateEtoll);
                        (Activity as MainActivity)?.HideIndicator();
                        return;
                    }

                    if (request.ResultCode != ResultCodes.Ok)
                    {
                        MessageCenter.ShowMessage(Activity, request.ResultCode);
                        (Activity as MainActivity)?.HideIndicator();
                        return;
                    }

                    // wyłączanie etoll = karze
                    Vehicle.Vehicle.SendToEtoll = false;
                    SetContent();
                    (Activity as MainActivity)?.HideIndicator();
                }
            );
        }

        public override void OnPause()
        {
            base.OnPause();
            // Stopping the timer here, and restarting it in OnResume, keeps ticks from updating
            // views while the fragment is not in the foreground.
            UpdateTimeTimer.Stop();
        }

        public override void OnResume()
        {
            base.OnResume();
            UpdateTimeTimer.Start();
        }
    }
}
