/*
 * Implements the application settings screen. The view is built on the first OnCreateView and
 * reused afterwards. It shows the login from shared preferences and the logged-in owner from
 * CacheMgr. From it the user can save the e-mail, change the password, log in again, report a
 * problem with zipped logs, or test the connection. Each asynchronous CacheMgr call finishes in a
 * callback that moves to the UI thread and hides the busy indicator. On a timeout or a non-OK
 * result code, the callback offers to retry through the method that started the request.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;
using System;
using System.IO;
using System.IO.Compression;

namespace MyCar.Droid
{
    public class FragmentSettings : BaseFragment
    {
        public override string Name { get; set; } = "Ustawienia aplikacji";
        /// <summary>
        /// Problem description from the report dialog; SendLogs appends it to the mail body after
        /// the word "Logi".
        /// </summary>
        string Message = "";
        /// <summary>
        /// Starts at DateTime.MinValue, so the first report is never held back by the 10-second
        /// limit.
        /// </summary>
        DateTime LastSent = DateTime.MinValue;
        View fragment;
        ISharedPreferences Settings;
        /// <summary>
        /// One request object is shared by the dialog and ChangePassword, so a retry resends the
        /// same old and new passwords.
        /// </summary>
        PasswordChangeRequest Req = new PasswordChangeRequest();

        /// <summary>
        /// Kept in a field so that ChangePasswordComplete can dismiss the dialog once the change
        /// succeeds.
        /// </summary>
        Dialog dialog;

        EditText emial;
        TextView name, surname, phone;

        Person Owner;
        ScrollView ScrollLayout;
        ProgressBar mainText;

        /// <summary>
        /// Counts taps on the version label; the fifth tap opens the diagnostic screen.
        /// </summary>
        private int VerLblClickCount = 0;

        /// <summary>
        /// Shows the busy indicator and sends Req; ChangePasswordComplete hides the indicator
        /// again.
        /// </summary>
        private void ChangePassword()
        {
            (Activity as MainActivity).ShowIndicator();
            CacheMgr.PasswordChangeAsync(Req, ChangePasswordComplete);
        }

        /// <summary>
        /// Runs when the password request finishes. On a timeout or an error code, the retry action
        /// is ChangePassword, which resends the same Req.
        /// </summary>
        private void ChangePasswordComplete(AppsLibrary.Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();
                var req = request as AppsLibrary.Cache.CacheRequest;
                if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout");
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), ChangePassword);
                }
                else if (request.ResultCode == ResultCodes.OK)
                {
                    MessageCenter.ShowMessage(Activity, "Hasło pomyślnie zmienione");
                    // The new password is stored in encrypted form under "Pass", so the saved
                    // credentials match the server after the change; Commit writes it
                    // synchronously.
                    Settings.Edit().PutString("Pass", TTools.PsswdSupport.Encrypt(Req.NewPsswd)).Commit();
                    dialog.Dismiss();
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), ChangePassword);
                }
                (Activity as MainActivity).HideIndicator();
            });

        }

        /// <summary>
        /// Sends the whole Owner object, whose Mail field the e-mail editor action has already
        /// updated.
        /// </summary>
        private void ModPerson()
        {            
            CacheMgr.ModPersonsAsync(Owner, ModPersonComplete);
        }

        /// <summary>
        /// Runs when the person update finishes and confirms the saved e-mail on OK; any failure
        /// offers a retry that resends Owner as it is at that moment.
        /// </summary>
        private void ModPersonComplete(AppsLibrary.Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();
                var req = request as AppsLibrary.Cache.CacheRequest;
                if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout");
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), ModPerson);
                }
                else if (request.ResultCode == ResultCodes.OK)
                {
                    MessageCenter.ShowMessage(Activity, "Email zapisany");
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), ModPerson);
                }
                (Activity as MainActivity).HideIndicator();
            });

        }

        /// <summary>
        /// Hands over the same Owner instance, and OnResume copies its fields back into the labels
        /// when this fragment returns.
        /// </summary>
        private void PersonEditClick(object sender, System.EventArgs e)
        {
            (Activity as MainActivity).ReplaceFragment(new FragmentPersonEdit(Owner));
        }

        /// <summary>
        /// Builds a new dialog on every call; tapping outside it does not close it, so it closes
        /// only through Cancel or a successful change.
        /// </summary>
        private void ShowChangePassDialog()
        {
            dialog = new Dialog(Activity);
            dialog.SetContentView(Resource.Layout.password_change);
            dialog.SetTitle("Zmiana hasła");
            dialog.SetCanceledOnTouchOutside(false);

            var oldPass = dialog.FindViewById<EditText>(Resource.Id.edit_old_pass);
            var newPass = dialog.FindViewById<EditText>(Resource.Id.edit_new_pass);
            var btnOk = dialog.FindViewById<Button>(Resource.Id.password_dialog_button_ok);
            var btnCancel = dialog.FindViewById<Button>(Resource.Id.password_dialog_button_cancel);

            btnOk.Click += (sender, e) =>
            {
                // The only check is that both fields are non-empty; if either is empty, a message
                // is shown and nothing is sent.
                if (!oldPass.Text.Equals("") && !newPass.Text.Equals(""))
                {
                    Req.OldPsswd = oldPass.Text;
                    Req.NewPsswd = newPass.Text;
                    ChangePassword();
                }
                else
                {
                    MessageCenter.ShowMessage(Activity, Activity.GetString(Resource.String.NewPassError));
                }
            };
            btnCancel.Click += (sender, e) =>
            {
                dialog.Dismiss();
            };

            dialog.Show();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Because of this guard, the view and its listeners are created once; later calls
            // return the cached view with the same handlers.
            if (fragment == null)
            {
                Settings = PreferenceManager.GetDefaultSharedPreferences(Activity);
                // Owner must not be null here, because its Mail is read below and OnResume reads
                // its other fields.
                Owner = CacheMgr.GetPerson(CacheMgr.IdLoggedUser, -1);
                fragment = inflater.Inflate(Resource.Layout.fragment_settings, container, false);

                ScrollLayout = (ScrollView)fragment.FindViewById(Resource.Id.scroll_main_layout);
                var version_name = (TextView)fragment.FindViewById(Resource.Id.version_name);
                try
                {
                    PackageInfo info = Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0);
                    // The label joins the package version name with MyCarVersion.Version; if the
                    // package lookup throws NameNotFoundException, the label keeps its layout
                    // text.
                    version_name.Text = "v." + info.VersionName + "." + Autolog.Requests.MyCarVersion.Version;
                }
                catch (PackageManager.NameNotFoundException)
                {
                }
                version_name.Click += Version_name_Click;
                name = (TextView)fragment.FindViewById(Resource.Id.settings_edit_name);
                surname = (TextView)fragment.FindViewById(Resource.Id.settings_edit_surname);
                phone = (TextView)fragment.FindViewById(Resource.Id.settings_edit_phone);
                name.Click += PersonEditClick;
                surname.Click += PersonEditClick;
                phone.Click += PersonEditClick;

                TextView login = (TextView)fragment.FindViewById(Resource.Id.text_login);
                login.Text = Settings.GetString("Login", "");

                emial = (EditText)fragment.FindViewById(Resource.Id.settings_edit_mail);
                emial.Text = Owner.Mail;
                emial.EditorAction += (sender, e) =>
                {
                    // Only the IME Done action saves; other editor actions leave Owner.Mail
                    // unchanged.
                    if (e.ActionId == ImeAction.Done)
                    {
                        Owner.Mail = emial.Text;
                        ModPerson();
                    }
                };

                fragment.FindViewById(Resource.Id.password_change).Click += (sender, e) =>
                {
                    ShowChangePassDialog();
                };
                fragment.FindViewById(Resource.Id.relogin).Click += (sender, e) =>
                {
                    MessageCenter.ShowConfirmationMessage(Activity, GetString(Resource.String.relogin), () => Relogin());

                };
                fragment.FindViewById(Resource.Id.report_problem).Click += (sender, e) =>
                {
                    var delta = (DateTime.Now - LastSent);
                    // Limits reports to one every 10 seconds. For example, if the last report was
                    // sent 3.2 s ago, the remaining 6.8 s is rounded up and "7sec." is shown.
                    if (delta < TimeSpan.FromSeconds(10))
                    {
                        MessageCenter.ShowMessage(Activity, "Ponowne zgłoszenie dostępne za " + Math.Ceiling((TimeSpan.FromSeconds(10) - delta).TotalSeconds) + "sec.");
                        return;
                    }

                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Activity);
                    EditText input = new EditText(Activity);
                    input.SetLines(4);
                    alert.SetPositiveButton("Wyslij", (s, args) =>
                    {
                        Message = input.Text;
                        SendLogs();
                        // LastSent is set after SendLogs returns, so the limit applies even when
                        // zipping failed and nothing was sent.
                        LastSent = DateTime.Now;
                    });
                    alert.SetNegativeButton("Anuluj", (s, args) =>
                    {
                        return;
                    });
                    input.Hint = "Opisz problem";
                    alert.SetView(input);
                    alert.Show();
                };

                mainText = (ProgressBar)fragment.FindViewById(Resource.Id.progressTest);

                fragment.FindViewById(Resource.Id.btn_test_connection_settings).Click += (sender, e) =>
                {
                    // Starts a connection test that reports its progress through the fragment's
                    // progress bar.
                    var test = new iTekConnect(Activity, mainText);
                    test.CheckNow();
                };
            }
            return fragment;
        }

        private void Version_name_Click(object sender, EventArgs e)
        {
            // The counter is pre-incremented, so taps one to four do nothing and the fifth opens
            // DiagnosticActivity and sets the count back to 0.
            if (++VerLblClickCount >= 5)
            {
                Intent intent = new Intent(Activity, typeof(DiagnosticActivity));
                StartActivity(intent);
                VerLblClickCount = 0;
            }
        }

        /// <summary>
        /// Logs out in CacheMgr and pauses its background thread before clearing IsLoggedIn and
        /// setting AfterRelogin. It then finishes MainActivity and starts it again with the same
        /// intent.
        /// </summary>
        private void Relogin()
        {
            CacheMgr.Logout();
            CacheMgr.PauseBackgroundThread();
            var activity = Activity as MainActivity;
            MainActivity.IsLoggedIn = false;
            LoginActivity.AfterRelogin = true;
            activity.Finish();
            activity.StartActivity(activity.Intent);
        }

        /// <summary>
        /// On OK, restarts MainActivity just as Relogin does; on a timeout or an error code, the
        /// retry action is Relogin.
        /// </summary>
        private void ReloginComplete(AppsLibrary.Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();
                var req = request as AppsLibrary.Cache.CacheRequest;
                if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout");
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), Relogin);
                }
                else if (request.ResultCode == ResultCodes.OK)
                {
                    var activity = Activity as MainActivity;
                    MainActivity.IsLoggedIn = false;
                    LoginActivity.AfterRelogin = true;
                    activity.Finish();
                    activity.StartActivity(activity.Intent);
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), Relogin);
                }
            });
        }

        public override void OnResume()
        {
            base.OnResume();
            // Refreshes the labels from Owner every time the fragment resumes, so edits from
            // FragmentPersonEdit appear. It relies on OnCreateView having already set these
            // fields.
            name.Text = Owner.Name;
            surname.Text = Owner.LastName;
            phone.Text = Owner.MobilePhone;
        }

        /// <summary>
        /// Zips every file in the log folder into Logs.zip inside that folder and reads it into the
        /// attachment. It deletes the zip and sends the mail asynchronously. The login and Id from
        /// preferences go into the subject. If zipping fails, nothing is sent and no message is
        /// shown.
        /// </summary>
        void SendLogs()
        {
            Autolog.Requests.SendMailRequest sendLogs = new Autolog.Requests.SendMailRequest();
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Activity);
            string Login = prefs.GetString("Login", null);
            string Id = prefs.GetString("Id", null);
            string pathToFolder = LoginActivity.GetLogFolderPath();
            string pathToZip = "Logs.zip";
            string resultPath = System.IO.Path.Combine(pathToFolder, pathToZip);
            string[] filesToAttach;
            filesToAttach = System.IO.Directory.GetFiles(pathToFolder);
            if (QuickZip(filesToAttach, resultPath))
            {
                sendLogs.AttachmentName = pathToZip;
                sendLogs.Attachment = System.IO.File.ReadAllBytes(resultPath);
                sendLogs.Email = "logs@mail.example";
                sendLogs.Subject = "MyCar Biznes - LOG File Android " + Login + " " + Id;
                sendLogs.MailBody = "Logi" + System.Environment.NewLine + Message;
                // The zip is deleted as soon as its bytes are in memory, so no archive stays in
                // the log folder.
                System.IO.File.Delete(resultPath);
                var Activity = this.Activity as MainActivity;
                Activity.ShowIndicator();
                // A retry from SendEmailComplete calls SendLogs again, which builds a new zip from
                // the current log files.
                CacheMgr.SendMailAsynch(sendLogs, SendEmailComplete);
            }
        }

        /// <summary>
        /// Returns true only if the archive file exists after writing. An existing file at the
        /// destination is deleted first, and entries are stored without compression.
        /// </summary>
        public bool QuickZip(string[] filesToZip, string destinationZipFullPath)
        {
            try
            {
                if (System.IO.File.Exists(destinationZipFullPath))
                {
                    System.IO.File.Delete(destinationZipFullPath);
                }

                using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.Open(destinationZipFullPath, System.IO.Compression.ZipArchiveMode.Create))
                {
                    foreach (string file in filesToZip)
                    {
                        try
                        {
                            // Each entry is named by file name only, without the folder. A file
                            // that cannot be added is skipped silently, so the archive can hold
                            // fewer entries than the input list.
                            archive.CreateEntryFromFile(file, Path.GetFileName(file), System.IO.Compression.CompressionLevel.NoCompression);
                        }
                        catch
                        {
                        }

                    }
                }

                return System.IO.File.Exists(destinationZipFullPath);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
                return false;
            }
        }

        private void SendEmailComplete(AppsLibrary.Request request)
        {
            var req = request as AppsLibrary.Cache.CacheRequest;
            // Moves to the UI thread, hides the indicator and reports the mail result; a timeout
            // or an error code offers SendLogs as the retry.
            Activity.RunSafeOnUiThread(() =>
            {
                var Activity = this.Activity as MainActivity;
                Activity.HideIndicator();
                if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), SendLogs);
                }
                else if (request.ResultCode == ResultCodes.OK)
                {
                    MessageCenter.ShowMessage(Activity, "Wiadomość wysłana");

                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), SendLogs);
                }
            });
        }
    }
}
