/*
 * Drives the first step of a registration wizard hosted by RegistarationActivity: first name, last
 * name, client name and a device registration code that is typed or read with a barcode scanner.
 * The host calls OnNextStepClick and OnPreviousStepClick through the step interface once OnResume
 * has registered this fragment. Next validates the fields locally and asks CacheMgr asynchronously
 * to check the code. CheckCodeComplete then either copies the fields into the shared Registration
 * object and moves the wizard to step index 1, or offers a retry. The inflated view is kept in a
 * field, so returning to the step shows the same widgets with their text.
 */
using Android.Net.Wifi;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Views;
using Android.Widget;
using AppsLibrary.Cache;
using Autolog.Requests;
using MyCar.Droid;
using System;
using System.Net.NetworkInformation;
using ZXing.Mobile;

namespace MyCar.Droid
{
    public class Registration1Fragment : BaseFragment, RegistarationActivity.OnStepClick
    {
        #region Views
        View BtnScan = null;
        View fragment = null;

        EditText EditFName = null;
        EditText EditLName = null;
        EditText EditClient = null;
        EditText EditRegCode = null;
        #endregion
        public override String Name
        {
            get;
            set;
        } = "Rejestracja 1/4";

        bool IsLoginEddited = false;
        /// <summary>
        /// Shared with the later wizard steps; step two reads the Login proposed here. It stays
        /// null after the parameterless constructor until OnCreateView takes the activity's copy.
        /// </summary>
        Registration RegisterInformation = null;
        RegistrationStep Step;


        public Registration1Fragment() { }

        public Registration1Fragment(Registration regInfo)
        {
            this.RegisterInformation = regInfo;
        }

        /// <summary>
        /// Keeps scanning until the first non-null result. It then fills the code field on the UI
        /// thread, enables and focuses Next, and cancels the scanner, so one successful scan ends
        /// the session. The result callback is not assumed to run on the UI thread, hence the
        /// marshalling.
        /// </summary>
        void BtnScan_Click(object sender, EventArgs e)
        {
            MobileBarcodeScanner.Initialize(Activity.Application);
            MobileBarcodeScanner scanner = new MobileBarcodeScanner();
            scanner.TopText = "Zeskanuj kod rejestracyjny urządzenia";
            scanner.ScanContinuously(result =>
            {
                if (result != null)
                {
                    Activity.RunSafeOnUiThread(() =>
                    {
                        EditRegCode.Text = result.Text;
                        BtnScan.SetBackgroundResource(Resource.Drawable.scaner);
                        ((RegistarationActivity)Activity).SetNextBtnEnabled(true);
                        ((RegistarationActivity)Activity).SetNextBtnFocus(true);
                        scanner.Cancel();
                    });
                }
            });
        }

        /// <summary>
        /// Checks run in order and stop at the first failure with a single message: all four fields
        /// must be non-empty, then the client name must be 3 to 20 characters inclusive. Example:
        /// client "ab" passes the empty check but fails the length check.
        /// </summary>
        bool CheckAll()
        {
            if (EditFName.Text.Equals("") || EditLName.Text.Equals("") || EditRegCode.Text.Equals("") || EditClient.Text.Equals(""))
            {
                MessageCenter.ShowMessage(Activity, Resource.String.msg_emptyFields);
                return false;
            }

            if (EditClient.Text.Length < 3 || EditClient.Text.Length > 20)
            {
                MessageCenter.ShowMessage(Activity, Resource.String.msg_clientHint);
                return false;
            }
            return true;
        }

        void CheckCode()
        {
            String scanner = EditRegCode.Text.Replace("-", "");
        }

        /// <summary>
        /// Callback for CheckDeviceAsync. Every retry button calls OnNextStepClick, which validates
        /// again and sends a fresh request.
        /// </summary>
        void CheckCodeComplete(AppsLibrary.Request request)
        {
            if (request.RequestResult == AppsLibrary.ReqResult.TimeOut)
            {
                Activity.RunSafeOnUiThread(() =>
                {
                    ((Activity as RegistarationActivity)).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString().Translate(Activity),
                        () => { OnNextStepClick(); },
                        null);
                });
                return;
            }

            // Hides the progress indicator before handling the result; the early timeout path
            // hides it before offering the retry.
            Activity.RunSafeOnUiThread(() =>
            {
                ((Activity as RegistarationActivity)).HideIndicator();
                // The cast assumes the request handed back is a CacheRequest; any other type would
                // throw here on the UI thread.
                CacheRequest cache = (CacheRequest)request;

                if (request.RequestResult == AppsLibrary.ReqResult.TimeOut)
                {
                    MainActivity.Log("Timeout");
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(),
                        () => { OnNextStepClick(); },
                        null);
                }
                else
                {
                    // Only a success code stores the fields and opens step index 1 with a
                    // back-stack entry, so Back returns here. Any other code shows its name with a
                    // retry.
                    if (cache.ResultCode == Autolog.Requests.ResultCodes.Success)
                    {
                        SetRegInfo();
                        ((RegistarationActivity)Activity).ReplaceFragment(1, addToBackStack: true);
                    }
                    else
                    {
                        MessageCenter.ShowTryAgainMessage(Activity, cache.ResultCode.ToString(),
                        () => { OnNextStepClick(); },
                        null);
                    }
                }
            });
        }
        void ClearFocus()
        {
            EditFName.ClearFocus();
            EditLName.ClearFocus();
            EditClient.ClearFocus();
            EditRegCode.ClearFocus();
        }

        /// <summary>
        /// Null registration fields are shown as empty text.
        /// </summary>
        void SetContent()
        {
            EditFName.Text = RegisterInformation.FirstName != null ? RegisterInformation.FirstName : "";
            EditLName.Text = RegisterInformation.LastName != null ? RegisterInformation.LastName : "";
            EditClient.Text = RegisterInformation.ClientName != null ? RegisterInformation.ClientName : "";
            EditRegCode.Text = RegisterInformation.ActivationCode != null ? RegisterInformation.ActivationCode : "";
        }

        /// <summary>
        /// Copies the four fields into the shared registration without validating them. It is used
        /// both after a successful check and when leaving backwards.
        /// </summary>
        private void SetRegInfo()
        {
            RegisterInformation.FirstName = EditFName.Text;
            RegisterInformation.LastName = EditLName.Text;
            RegisterInformation.ClientName = EditClient.Text;
            RegisterInformation.ActivationCode = EditRegCode.Text;

            // Proposes a login only when none is set yet, so a login chosen in step two is not
            // overwritten. Example: "Jan" and "Kowalski" give "jkowalski", and an empty first
            // name gives "kowalski".
            if (RegisterInformation.Login == "")
            {
                RegisterInformation.Login = (RegisterInformation.FirstName.Substring(0, Math.Min(1, RegisterInformation.FirstName.Length)) + RegisterInformation.LastName).ToLower();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A step that Android recreates comes without the registration; it takes the wizard's.
            if (RegisterInformation == null)
                RegisterInformation = ((RegistarationActivity)Activity).RegisterInformation;
            ((RegistarationActivity)Activity).SetPrevBtnVisibility(ViewStates.Invisible);

            // A kept view means the step is being shown again, so Next is enabled at once and the
            // widgets are not rebuilt. A fresh view starts with Next disabled until a code is
            // scanned or confirmed with Done.
            if (fragment != null)
            {
                ((RegistarationActivity)Activity).SetNextBtnEnabled(true);
                ((RegistarationActivity)Activity).SetNextBtnFocus(true);
                return fragment;
            }
            ((RegistarationActivity)Activity).SetNextBtnEnabled(false);

            fragment = inflater.Inflate(Resource.Layout.reg_step1, container, false);

            #region Inicjalize view
            BtnScan = fragment.FindViewById(Resource.Id.btnScan);
            BtnScan.Click += BtnScan_Click;

            EditFName = (EditText)fragment.FindViewById(Resource.Id.editFirstName);
            
            EditLName = (EditText)fragment.FindViewById(Resource.Id.editLastName);
            EditLName.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
            };

            EditClient = (EditText)fragment.FindViewById(Resource.Id.editPassword);
            // Done on the client field hides the keyboard, highlights the scan button and opens
            // the scanner straight away.
            EditClient.EditorAction += (object sender, TextView.EditorActionEventArgs e) =>
                {
                    if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                    {
                        EditClient.ClearFocus();
                        BtnScan.SetBackgroundResource(Resource.Drawable.scan_focused);
                        Android.Views.InputMethods.InputMethodManager manager = (Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
                        manager.HideSoftInputFromWindow(EditClient.WindowToken, 0);
                        BtnScan_Click(BtnScan, EventArgs.Empty);
                    }
                };

            EditRegCode = (EditText)fragment.FindViewById(Resource.Id.editRegCode);
            // Typed codes are forced to upper case and capped at 14 characters. OnNextStepClick
            // sends the text exactly as shown, including any dashes.
            EditRegCode.SetFilters (new Android.Text.IInputFilter[] {new Android.Text.InputFilterAllCaps() , new Android.Text.InputFilterLengthFilter(14)});
            EditRegCode.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
            };
            // Done on the code field is the manual alternative to scanning: it enables Next,
            // restores the normal scan button image and hides the keyboard.
            EditRegCode.EditorAction += (object sender, TextView.EditorActionEventArgs e) =>
                {
                    if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                    {
                        ((RegistarationActivity)Activity).SetNextBtnEnabled(true);
                        ((RegistarationActivity)Activity).SetNextBtnFocus(true);
                        EditRegCode.ClearFocus();
                        BtnScan.SetBackgroundResource(Resource.Drawable.scaner);
                        Android.Views.InputMethods.InputMethodManager manager = (Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
                        manager.HideSoftInputFromWindow(EditRegCode.WindowToken, 0);
                    }
                };
            #endregion

            SetContent();

            return fragment;
        }

        /// <summary>
        /// The request is sent before the indicator is shown, and CheckCodeComplete hides the
        /// indicator on each of its paths. When CheckAll fails nothing is sent, since it has
        /// already shown its message.
        /// </summary>
        public void OnNextStepClick()
        {
            if (CheckAll())
            {
                CheckDeviceRequest request = new CheckDeviceRequest();
                request.DeviceKey = EditRegCode.Text;
                CacheMgr.CheckDeviceAsync(request, CheckCodeComplete);
                (Activity as RegistarationActivity).ShowIndicator();
            }
        }

        /// <summary>
        /// Stores the current field values in the shared registration so they are kept when the
        /// wizard moves back.
        /// </summary>
        public void OnPreviousStepClick()
        {
            SetRegInfo();
        }

        /// <summary>
        /// Runs on every resume, so the host's Next and Previous buttons reach whichever step is
        /// visible.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            ((RegistarationActivity)Activity).SetOnStepClick(this);
        }
    }
}
