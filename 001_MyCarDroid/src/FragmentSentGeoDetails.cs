/*
 * Reuses the e-TOLL detail screen for the SENT-GEO service. It overrides the virtual steps that
 * base OnCreateView, the timer and the button handlers already call. Rendering, the age label, the
 * help link and the toggle all read SentGeoState, SentGeoStateTime and SentgeoActive instead of
 * the e-TOLL fields. Toggling goes through CacheMgr.SentGeoActivationChanage, with the same
 * retry-and-error handling as the base class.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using DataObjects;
using Xamarin.Essentials;
using Exception = System.Exception;

namespace MyCar.Droid
{
    public class FragmentSentGeoDetails : FragmentEtollDetails
    {
        public override string Name { get; set; } = "Szczegóły SentGeo";
        /// <summary>
        /// The base constructor already stores the vehicle. Layout, timer and permission handling
        /// all come from base OnCreateView, including the check against EtollActivate.
        /// </summary>
        public FragmentSentGeoDetails(VehicleLisObject vehicle) : base(vehicle)
        {
            Vehicle = vehicle;
        }

        /// <summary>
        /// Replaces the base rendering entirely, with the same label layout and icons applied to
        /// SentGeoState.
        /// </summary>
        protected override void SetContent()
        {
            LblDriver.Text = Vehicle.DriverName;
            LblAddress.Text = Vehicle.Address;
            LblWarning.SetText(GetAttributedString("Pojazd nie wysyła danych do SENTGEO,", "\r\nistnieje ryzyko kary!"), TextView.BufferType.Spannable);

            // The warning banner is shown only for SentgeoState.Inactive.
            WarningLayout.Visibility = (Vehicle.SentGeoState == SentgeoState.Inactive ? ViewStates.Visible : ViewStates.Gone);

            LblBusinessInfo.Text = "Dane niezbędne do przypisania urządzenia do pojazdu w systemie SENT-GEO";

            switch (Vehicle.SentGeoState)
            {
                case SentgeoState.Active:
                    ImgState.SetImageResource(Resource.Drawable.icn_check);
                    LblState.SetText(GetAttributedString("Wysyła", " dane do SENT GEO"), TextView.BufferType.Spannable);
                    break;
                case SentgeoState.Inactive:
                    ImgState.SetImageResource(Resource.Drawable.icn_alert);
                    LblState.SetText(GetAttributedString("Nie wysyła", " danych do SENT GEO"), TextView.BufferType.Spannable);
                    break;
                case SentgeoState.Stopped:
                    ImgState.SetImageResource(Resource.Drawable.icn_wykrzyknik);
                    LblState.SetText(GetAttributedString("Nie wysyła", " danych do SENT GEO"), TextView.BufferType.Spannable);
                    break;
            }

            // The slider follows the requested SentgeoActive flag rather than the reported
            // SentGeoState.
            if (Vehicle.Vehicle.SentgeoActive)
            {
                ImgSwitchState.SetImageResource(Resource.Drawable.slider_pink_right);
            }
            else
            {
                ImgSwitchState.SetImageResource(Resource.Drawable.slider_pink_left);
            }
            LblBusinessNumber.Text = Vehicle.Vehicle.BusinessNumber;
            LblPin.Text = Vehicle.Vehicle.DevicePin;
        }

        protected override void BtnWarning_Click(object sender, EventArgs e)
        {
            GoToHelpPage("https://support.fleetvendor.example/portal/pl/kb/articles/sentgeomobilna");
        }

        /// <summary>
        /// Overrides the method the base timer calls every second, so the age shown comes from
        /// SentGeoStateTime. A null value shows " - ".
        /// </summary>
        protected override void UpdateStatusTime()
        {
            if (Vehicle.SentGeoStateTime != null)
                LblUpdateTime.Text = $"Dane pobrane {GetTimeFormat(DateTime.UtcNow - Tools.FromMyCarTime(Vehicle.SentGeoStateTime.Value))} temu";
            else
                LblUpdateTime.Text = " - ";
        }

        /// <summary>
        /// Because this override replaces the base handler, the base e-TOLL activation methods are
        /// never reached from this screen.
        /// </summary>
        protected override void StateChangeBtn_Click(object sender, EventArgs e)
        {
            if (Vehicle.Vehicle.SentgeoActive)
            {
                ShowDeactivateAlert("Czy na pewno wyłączyć wysyłanie danych do SENTGEO?", "\r\nDane nie będą wysyłane do momentu ponownego włączenia. W tym czasie przewóz towarów akcyzowych bez włączonej usługi grozi mandatem!\r\n\r\nWyłączenie wysyłania danych nastąpi za 5 min.\r\n", DeactivateSentGeo);
            }
            else
            {
                ActivateSentGeo();
            }
        }

        /// <summary>
        /// Shows the indicator and asks CacheMgr to enable SENT-GEO. The completion callback is
        /// responsible for hiding the indicator again.
        /// </summary>
        private void ActivateSentGeo()
        {
            (Activity as MainActivity)?.ShowIndicator();
            CacheMgr.SentGeoActivationChanage(Vehicle.IdVehicle, true, ActivateSentGeoComplete);
        }
        /// <summary>
        /// Handles the reply on the UI thread. A communication failure offers a retry through
        /// ActivateSentGeo, a non-Ok code is shown to the user, and success sets SentgeoActive and
        /// redraws.
        /// </summary>
        private void ActivateSentGeoComplete(AppsLibrary.Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                if (request.RequestResult == AppsLibrary.ReqResult.CommunicationException)
                {
                    MainActivity.Log("Timeout");
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), ActivateSentGeo);
                    (Activity as MainActivity)?.HideIndicator();
                    return;
                }

                // The code is fully qualified with the Autolog.Requests namespace, which this file
                // does not import.
                if (request.ResultCode != Autolog.Requests.ResultCodes.Ok)
                {
                    MessageCenter.ShowMessage(Activity, request.ResultCode);
                    (Activity as MainActivity)?.HideIndicator();
                    return;
                }

                Vehicle.Vehicle.SentgeoActive = true;
                SetContent();
                (Activity as MainActivity)?.HideIndicator();
            });
        }

        private void DeactivateSentGeo()
        {
            (Activity as MainActivity)?.ShowIndicator();
            CacheMgr.SentGeoActivationChanage(Vehicle.IdVehicle, false, DeactivateSentGeoComplete);
        }

        /// <summary>
        /// Mirrors ActivateSentGeoComplete. On success it clears SentgeoActive, and a retry calls
        /// DeactivateSentGeo without asking for confirmation again.
        /// </summary>
        private void DeactivateSentGeoComplete(AppsLibrary.Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                if (request.RequestResult == AppsLibrary.ReqResult.CommunicationException)
                {
                    MainActivity.Log("Timeout");
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), DeactivateSentGeo);
                    (Activity as MainActivity)?.HideIndicator();
                    return;
                }

                if (request.ResultCode != Autolog.Requests.ResultCodes.Ok)
                {
                    MessageCenter.ShowMessage(Activity, request.ResultCode);
                    (Activity as MainActivity)?.HideIndicator();
                    return;
                }

                Vehicle.Vehicle.SentgeoActive = false;
                SetContent();
                (Activity as MainActivity)?.HideIndicator();
            }
            );
        }
    }
}
