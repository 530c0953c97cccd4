/*
 * Drives the second wizard step: login, password, phone, e-mail and a numeric MAC or RFID id.
 * These are prefilled from the shared Registration object or, where it has no value, from the
 * device's phone number and Wi-Fi MAC. Next runs the field checks in order and stops at the first
 * failure with its message; when all pass, it stores the fields and asks the host to show step
 * index 2. Previous stores the fields without checking them. As in step one, the inflated view is
 * kept and reused when the step is shown again, and OnResume makes this fragment the target of the
 * host's step buttons.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using DataObjects;
using System;
using System.Text;
using System.Text.RegularExpressions;
using static Android.Provider.Settings;

namespace MyCar.Droid
{
    public class Registration2Fragment : BaseFragment, RegistarationActivity.OnStepClick
    {
        #region Views
        EditText EditPhone;
        EditText EditEmail;
        EditText EditMac;
        EditText EditLogin;
        EditText EditPassword;
        View fragment;
        #endregion 

        public override String Name
        {
            get;
            set;
        } = "Rejestracja 2/4";
        Registration RegisterInformation;
        RegistrationStep Step = RegistrationStep.Step2;

        public Registration2Fragment() { }

        public Registration2Fragment(Registration regInfo)
        {
            RegisterInformation = regInfo;
        }

        /// <summary>
        /// The order decides which message appears when several fields are wrong: login, password,
        /// phone, e-mail, then MAC.
        /// </summary>
        bool CheckAll()
        {
            if (!LoginCheck())
            {
                MessageCenter.ShowMessage(Activity, Resource.String.msg_requried_login);
                return false;
            }

            if (!PasswordCheck())
            {
                MessageCenter.ShowMessage(Activity, Resource.String.msg_requried_password);
                return false;
            }

            if (!PhoneCheck())
            {
                MessageCenter.ShowMessage(Activity, "Proszę podać 9-cio cyfrowy numer telefonu");
                return false;
            }

            if (!EmailCheck())
            {
                MessageCenter.ShowMessage(Activity, Resource.String.Invalid_email);
                return false;
            }

            if (!MacCheck())
            {
                MessageCenter.ShowMessage(Activity, "Nr Id MAC jest nieprawidłowy");
                return false;
            }
            return true;
        }

        bool EmailCheck()
        {
            string strRegex = @"^[a-z0-9_.-]+@[a-z0-9.-]+\.[a-z]{2,3}$";
            Regex re = new Regex(strRegex, RegexOptions.IgnoreCase);
            return re.IsMatch(EditEmail.Text);
        }

        long GetMacAddress()
        {
            WifiManager manager = (WifiManager)Activity.GetSystemService(Android.Content.Context.WifiService);
            WifiInfo info = manager.ConnectionInfo;
            long id = StringMACToLong(info.MacAddress);
            return id;
        }

        String GetPhoneNum()
        {
            var tm = (Android.Telephony.TelephonyManager)Activity.GetSystemService(Android.Content.Context.TelephonyService);

            if (tm != null)
                return tm.Line1Number;
            else
                return null;
        }

        bool LoginCheck()
        {
            // The login must be letters first, then optional digits, with nothing after the
            // digits, and 5 to 15 characters in all. "jan12" passes, "jan" is too short, and "j1k"
            // and "12abc" fail the pattern.
            Regex re = new Regex("^[a-z][a-z]*[0-9]*$", RegexOptions.IgnoreCase);
            return re.IsMatch(EditLogin.Text) && EditLogin.Text.Length >= 5 && EditLogin.Text.Length <= 15;
        }

        bool MacCheck()
        {
            // Accepts any text that parses as a signed 64-bit integer. The decimal id produced by
            // StringMACToLong passes, while a colon-separated MAC does not.
            return !EditMac.Text.Equals("") && long.TryParse(EditMac.Text, out _);
        }

        bool PasswordCheck()
        {
            return EditPassword.Text.Length >= 3;
        }

        bool PhoneCheck()
        {
            // Counts characters only, so any nine characters pass.
            return (EditPhone.Text.Length == 9);
        }

        void SetContent()
        {
            EditLogin.Text = RegisterInformation.Login != null ? RegisterInformation.Login : "";
            EditPassword.Text = RegisterInformation.Password != null ? RegisterInformation.Password : "";
            // With no stored mobile number, the phone's own line number is used. That value is
            // null when no TelephonyManager is returned.
            EditPhone.Text = RegisterInformation.Mobile != null ? RegisterInformation.Mobile : GetPhoneNum();
            EditEmail.Text = RegisterInformation.Email != null ? RegisterInformation.Email : "";
            // An RFID of zero or more is shown as stored. A negative one is replaced by the Wi-Fi
            // MAC in its decimal integer form.
            EditMac.Text = RegisterInformation.RFID >= 0 ? RegisterInformation.RFID.ToString() : GetMacAddress().ToString();
        }

        void SetReginfo()
        {
            RegisterInformation.Login = EditLogin.Text;
            RegisterInformation.Password = EditPassword.Text;
            RegisterInformation.Mobile = EditPhone.Text;
            RegisterInformation.Email = EditEmail.Text;
            // When the MAC text does not parse, the exception is caught and RFID keeps its
            // previous value, while the other four fields are still saved.
            try
            {
                RegisterInformation.RFID = long.Parse(EditMac.Text);
            }
            catch (Exception){ }
        }

        void ShowLoginExistMessage(string proposal)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetMessage(string.Format(Activity.GetString(Resource.String.loginalreadyexist), proposal));
           builder.SetNegativeButton(Resource.String.no, (object sender, DialogClickEventArgs e) =>
           {
               EditLogin.Text = proposal;
           });
            builder.SetNegativeButton(Resource.String.no, (object sender, DialogClickEventArgs e) => { });
            builder.Show();
        }

        /// <summary>
        /// Packs a colon-separated six-part hex MAC into the low 48 bits of a long, with the first
        /// part highest. Any other part count returns 0. Example: "00:00:00:00:01:02" gives 1
        /// &lt;&lt; 8 | 2 = 258.
        /// </summary>
        public static long StringMACToLong(string address)
        {
            var bytes = address.Split(':');
            if (bytes.Length != 6) return 0;
            var bts = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                var b = bytes[i];
                bts[i] = (byte)Java.Lang.Integer.ParseInt(b, 16);
            }
            long mac = 0;
            for (int i = 0; i < 6; i++)
            {
                long t = (bts[i] & 0xffL) << ((6 - 1 - i) * 8);
                mac |= t;
            }
            return mac;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A step that Android recreates comes without the registration; it takes the wizard's.
            if (RegisterInformation == null)
                RegisterInformation = ((RegistarationActivity)Activity).RegisterInformation;
            ((RegistarationActivity)Activity).SetPrevBtnVisibility(ViewStates.Visible);
            // A kept view means the step is shown again, so Next is enabled directly. A new view
            // starts with Next and Previous unfocused and Next disabled until Done is pressed on
            // the e-mail field.
            if (fragment != null)
            {
                ((RegistarationActivity)Activity).SetNextBtnEnabled(true);
                ((RegistarationActivity)Activity).SetNextBtnFocus(true);
                return fragment;
            }
            ((RegistarationActivity)Activity).SetNextBtnEnabled(false);
            ((RegistarationActivity)Activity).SetNextBtnFocus(false);
            ((RegistarationActivity)Activity).SetPrevBtnFocus(false);

            fragment = inflater.Inflate(Resource.Layout.reg_step2, container, false);

            #region inicjalizacja widoków
            EditPhone = (EditText)fragment.FindViewById(Resource.Id.editPhone);
            EditLogin = (EditText)fragment.FindViewById(Resource.Id.editLogin);
            EditPassword = (EditText)fragment.FindViewById(Resource.Id.editPassword);
            EditMac = (EditText)fragment.FindViewById(Resource.Id.editMac);
            EditEmail = (EditText)fragment.FindViewById(Resource.Id.editEmail);
            EditEmail.EditorAction += (object sender, TextView.EditorActionEventArgs e) =>
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    ((RegistarationActivity)Activity).SetNextBtnEnabled(true);
                    ((RegistarationActivity)Activity).SetNextBtnFocus(true);
                    EditEmail.ClearFocus();
                    Android.Views.InputMethods.InputMethodManager manager = (Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
                    manager.HideSoftInputFromWindow(EditEmail.WindowToken, 0);
                }
            };
            #endregion
            SetContent();

            return fragment;
        } 

        /// <summary>
        /// Saves the fields only after every check passes, then opens step index 2 with a
        /// back-stack entry.
        /// </summary>
        public void OnNextStepClick()
        {
            if (CheckAll())
            {
                SetReginfo();
                ((RegistarationActivity)Activity).ReplaceFragment(2, addToBackStack: true);
            }
        }

        /// <summary>
        /// Saves whatever was typed, even values that would fail CheckAll, so going back keeps the
        /// edits in the shared registration.
        /// </summary>
        public void OnPreviousStepClick()
        {
            SetReginfo();
        }

        public override void OnResume()
        {
            base.OnResume();
            ((RegistarationActivity)Activity).SetOnStepClick(this);
        }
    }
}
