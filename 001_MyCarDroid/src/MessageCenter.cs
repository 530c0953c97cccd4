/*
 * Builds and shows alert dialogs for messages, confirmations, retries and emailing reports. The
 * public message overloads all reach the string BuildAndShowMessage. It checks the context, gets a
 * builder from BuildMessage and shows it, logging failures instead of throwing. The
 * ShowSendEmailMessage overloads share one flow: prefill the address saved for the current login,
 * check it on Send, save it and start the request. Resource ids become text through
 * GetResourceString, which falls back to the id's digits.
 */
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using Autolog.Requests;
using System;
using TTools.Log;

namespace MyCar.Droid
{
    public static class MessageCenter
    {
        public static void ShowMessage(Context ctx, ResultCodes resultCode)
        {
            // The cast to Action picks the string-message overload. A bare null would also fit the
            // (Context, string, string) overload and be ambiguous.
            ShowMessage(ctx, resultCode.ToString().Translate(ctx), (Action)null);
        }

        public static void ShowMessage(Context ctx, string message, Action action = null)
        {
            BuildAndShowMessage(ctx, null, message, "Ok", action, null, null);
        }

        public static void ShowMessage(Context ctx, int message)
        {
            // An int message selects the resource-id overload, which turns it into text first.
            BuildAndShowMessage(ctx, title: null, message: message, positiveButtonText: "Ok");
        }

        public static void ShowMessage(Context ctx, string title, string message)
        {
            BuildAndShowMessage(ctx, title: title, message: message);
        }

        public static void ShowConfirmationMessage(Context ctx, string message, Action confirm)
        {
            string positiveButtonText = GetResourceString(ctx, Resource.String.yes);
            string negativeButtonText = GetResourceString(ctx, Resource.String.no);
            // Confirm runs only on the positive button. The negative button just closes the
            // dialog.
            BuildAndShowMessage(ctx, null, message, positiveButtonText, confirm, negativeButtonText, null);
        }

        public static void ShowTryAgainMessage(this Context ctx, string message, Action again, Action cancel = null)
        {
            // The message passes through Translate here and again in BuildMessage.
            string ness = message.Translate(ctx);
            string positiveButtonText = GetResourceString(ctx, Resource.String.again);
            string negativeButtonText = GetResourceString(ctx, Resource.String.cancel);
            // The positive button runs again. Cancel may be null, and then the negative button
            // only closes the dialog.
            BuildAndShowMessage(ctx, null, ness, positiveButtonText, again, negativeButtonText, cancel);
        }

        private static void BuildAndShowMessage(Context ctx, int? title = null, int? message = null, string positiveButtonText = null, Action positiveAction = null, string negativeButtonText = null, Action negativeAction = null)
        {
            // Example: if lookup of message id 42 fails, the text becomes "42", so a dialog still
            // appears.
            string t = title != null ? GetResourceString(ctx, (int)title) : null;
            string m = message != null ? GetResourceString(ctx, (int)message) : null;
            BuildAndShowMessage(ctx, t, m, positiveButtonText, positiveAction, negativeButtonText, negativeAction);
        }


        private static void BuildAndShowMessage(Context ctx, string title = null, string message = null, string positiveButtonText = null, Action positiveAction = null, string negativeButtonText = null, Action negativeAction = null)
        {
            // A dialog cannot be built without a context, so the call is logged and dropped
            // instead of throwing.
            if (ctx == null)
            {
                Logs.Log(Logs.LogLevel.Error, "BuildAndShowMessage ctx is null");
                return;
            }

            var alert = BuildMessage(ctx, title, message, positiveButtonText, positiveAction, negativeButtonText, negativeAction);

            // Any exception from Show is logged and swallowed, so the caller's flow goes on.
            try
            {
                alert.Show();
            }
            catch (Exception e)
            {
                Logs.Log(Logs.LogLevel.Error, e, "BuildAndShowMessage alert.Show()");
            }
        }

        private static AlertDialog.Builder BuildMessage(Context ctx, string title = null, string message = null, string positiveButtonText = null, Action positiveAction = null, string negativeButtonText = null, Action negativeAction = null, View contentView = null)
        {
            var alert = new AlertDialog.Builder(ctx);
            // Each part is added only when it is given, so a null title, message or button text
            // leaves that part out.
            if (title != null)
            {
                alert.SetTitle(title);
            }
            if (message != null)
            {
                alert.SetMessage(message.Translate(ctx));
            }
            if (contentView != null)
            {
                alert.SetView(contentView);
            }
            if (positiveButtonText != null)
            {
                // AlertDialog also closes the dialog on these buttons by default, so a null action
                // leaves the button doing only that.
                alert.SetPositiveButton(positiveButtonText, (sender, e) =>
                {
                    if (positiveAction != null)
                        positiveAction();
                });
            }
            if (negativeButtonText != null)
            {
                alert.SetNegativeButton(negativeButtonText, (sender, e) =>
                {
                    if (negativeAction != null)
                        negativeAction();
                });
            }

            return alert;
        }

        public static string GetResourceString(Context ctx, int resid)
        {
            if (ctx == null)
            {
                Logs.Log(Logs.LogLevel.Error, "GetResourceString ctx is null");
                // Returns the id's decimal digits instead of failing, here and when the lookup
                // throws.
                return resid.ToString();
            }

            try
            {
                return ctx.Resources.GetString(resid);
            }
            catch (Exception)
            {
                return resid.ToString();
            }
        }

        public static void ShowSendEmailMessage(Activity Activity, SendMailRequest req, AppsLibrary.Request.DResultFn complete)
        {
            LayoutInflater factory = Activity.LayoutInflater;

            var alertDialogView = factory.Inflate(Resource.Layout.AlertDialogEmailView, null);
            EditText editEmail = (EditText)alertDialogView.FindViewById(Resource.Id.email);
            editEmail.SetHint(Resource.String.e_mail);
            editEmail.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress;
            // GetEmail gives null when no address has been saved for this login, which leaves the
            // field empty.
            editEmail.Text = GetEmail(Activity);

            var alert = new AlertDialog.Builder(Activity);
            alert.SetTitle(Resource.String.ask_send_report);
            alert.SetView(alertDialogView);
            // The null handler only creates the button. Its click is attached after Show, so the
            // dialog does not close on its own.
            alert.SetPositiveButton(Resource.String.send, (EventHandler<DialogClickEventArgs>)null);
            alert.SetNegativeButton(Resource.String.cancel, (sender, e) =>
            {
                // Empty handler, so Cancel only does the dialog's default dismissal.
                return;
            });

            var dialog = alert.Create();
            dialog.Show();
            // GetButton returns the button only once the dialog is shown, so this comes after
            // Show. The handler replaces the default one, so an invalid address keeps the dialog
            // open, and it is dismissed only after the send starts.
            dialog.GetButton((int)DialogButtonType.Positive).Click += (sender, e) =>
            {
                if (!EmailCheck(editEmail.Text.Trim()))
                {
                    ShowMessage(Activity, Resource.String.bad_mail);
                    return;
                }

                req.Email = editEmail.Text;
                // Saved before sending, so the next report dialog for the same login is prefilled
                // with it.
                SaveEmail(Activity, req.Email);
                (Activity as MainActivity).ShowIndicator();
                // The caller's complete callback receives the send result.
                AppsLibrary.Cache.CacheMgr.SendMailAsynch(req, complete);
                dialog.Dismiss();
            };
        }

		/// <summary>
		/// Same flow as the SendMailRequest overload, but it sends through
		/// SendChartParamsMailAsynch.
		/// </summary>
		public static void ShowSendEmailMessage(Activity Activity, SendChartParamsMailRequest req, AppsLibrary.Request.DResultFn complete)
		{
			LayoutInflater factory = Activity.LayoutInflater;

			var alertDialogView = factory.Inflate(Resource.Layout.AlertDialogEmailView, null);
			EditText editEmail = (EditText)alertDialogView.FindViewById(Resource.Id.email);
			editEmail.SetHint(Resource.String.e_mail);
			editEmail.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress;
			editEmail.Text = GetEmail(Activity);

			var alert = new AlertDialog.Builder(Activity);
			alert.SetTitle(Resource.String.ask_send_report);
			alert.SetView(alertDialogView);
			alert.SetPositiveButton(Resource.String.send, (EventHandler<DialogClickEventArgs>)null);
			alert.SetNegativeButton(Resource.String.cancel, (sender, e) =>
			{
				return;
			});

			var dialog = alert.Create();
			dialog.Show();
			dialog.GetButton((int)DialogButtonType.Positive).Click += (sender, e) =>
			{
				if (!EmailCheck(editEmail.Text.Trim()))
				{
					ShowMessage(Activity, Resource.String.bad_mail);
					return;
				}

				req.Email = editEmail.Text;
				SaveEmail(Activity, req.Email);
				(Activity as MainActivity).ShowIndicator();
				AppsLibrary.Cache.CacheMgr.SendChartParamsMailAsynch(req, complete);
				dialog.Dismiss();
			};
		}

		/// <summary>
		/// Same flow, but it sends through SendRepVatMailAsync.
		/// </summary>
		public static void ShowSendEmailMessage(Activity Activity, RepVatMailRequest req, AppsLibrary.Request.DResultFn complete)
		{
			LayoutInflater factory = Activity.LayoutInflater;

			var alertDialogView = factory.Inflate(Resource.Layout.AlertDialogEmailView, null);
			EditText editEmail = (EditText)alertDialogView.FindViewById(Resource.Id.email);
			editEmail.SetHint(Resource.String.e_mail);
			editEmail.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress;
			editEmail.Text = GetEmail(Activity);

			var alert = new AlertDialog.Builder(Activity);
			alert.SetTitle(Resource.String.ask_send_report);
			alert.SetView(alertDialogView);
			alert.SetPositiveButton(Resource.String.send, (EventHandler<DialogClickEventArgs>)null);
			alert.SetNegativeButton(Resource.String.cancel, (sender, e) =>
			{
				return;
			});

			var dialog = alert.Create();
			dialog.Show();
			dialog.GetButton((int)DialogButtonType.Positive).Click += (sender, e) =>
			{
				if (!EmailCheck(editEmail.Text.Trim()))
				{
					ShowMessage(Activity, Resource.String.bad_mail);
					return;
				}

				req.Email = editEmail.Text;
				SaveEmail(Activity, req.Email);
				(Activity as MainActivity).ShowIndicator();
				AppsLibrary.Cache.CacheMgr.SendRepVatMailAsync(req, complete);
				dialog.Dismiss();
			};
		}

		/// <summary>
		/// Same flow, but it sends through SendRoutesPersonMailAsync.
		/// </summary>
		public static void ShowSendEmailMessage(Activity Activity, RoutesPersonMailRequest req, AppsLibrary.Request.DResultFn complete)
		{
			LayoutInflater factory = Activity.LayoutInflater;

			var alertDialogView = factory.Inflate(Resource.Layout.AlertDialogEmailView, null);
			EditText editEmail = (EditText)alertDialogView.FindViewById(Resource.Id.email);
			editEmail.SetHint(Resource.String.e_mail);
			editEmail.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress;
			editEmail.Text = GetEmail(Activity);

			var alert = new AlertDialog.Builder(Activity);
			alert.SetTitle(Resource.String.ask_send_report);
			alert.SetView(alertDialogView);
			alert.SetPositiveButton(Resource.String.send, (EventHandler<DialogClickEventArgs>)null);
			alert.SetNegativeButton(Resource.String.cancel, (sender, e) =>
			{
				return;
			});

			var dialog = alert.Create();
			dialog.Show();
			dialog.GetButton((int)DialogButtonType.Positive).Click += (sender, e) =>
			{
				if (!EmailCheck(editEmail.Text.Trim()))
				{
					ShowMessage(Activity, Resource.String.bad_mail);
					return;
				}

				req.Email = editEmail.Text;
				SaveEmail(Activity, req.Email);
				(Activity as MainActivity).ShowIndicator();
				AppsLibrary.Cache.CacheMgr.SendRoutesPersonMailAsync(req, complete);
				dialog.Dismiss();
			};
		}

		/// <summary>
		/// Same flow, but it sends through SendRoutesMailAsync.
		/// </summary>
		public static void ShowSendEmailMessage(Activity Activity, RoutesMailRequest req, AppsLibrary.Request.DResultFn complete)
		{
			LayoutInflater factory = Activity.LayoutInflater;

			var alertDialogView = factory.Inflate(Resource.Layout.AlertDialogEmailView, null);
			EditText editEmail = (EditText)alertDialogView.FindViewById(Resource.Id.email);
			editEmail.SetHint(Resource.String.e_mail);
			editEmail.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress;
			editEmail.Text = GetEmail(Activity);

			var alert = new AlertDialog.Builder(Activity);
			alert.SetTitle(Resource.String.ask_send_report);
			alert.SetView(alertDialogView);
			alert.SetPositiveButton(Resource.String.send, (EventHandler<DialogClickEventArgs>)null);
			alert.SetNegativeButton(Resource.String.cancel, (sender, e) =>
			{
				return;
			});

			var dialog = alert.Create();
			dialog.Show();
			dialog.GetButton((int)DialogButtonType.Positive).Click += (sender, e) =>
			{
				if (!EmailCheck(editEmail.Text.Trim()))
				{
					ShowMessage(Activity, Resource.String.bad_mail);
					return;
				}

				req.Email = editEmail.Text;
				SaveEmail(Activity, req.Email);
				(Activity as MainActivity).ShowIndicator();
				AppsLibrary.Cache.CacheMgr.SendRoutesMailAsync(req, complete);
				dialog.Dismiss();
			};
		}

		/// <summary>
		/// All report dialogs share one address per login, kept under the login followed by "_email"
		/// in default preferences, the key that registration also writes.
		/// </summary>
		static string GetEmail(Activity activity)
		{
			ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(activity);
			// The key is built from the stored login. For example, login "demo" reads
			// "demo_email".
			return pref.GetString(pref.GetString("Login", "") + "_email", null);
		}

		static void SaveEmail(Activity activity, string email)
		{
			ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(activity);
			// Commit writes the value to storage before it returns.
			pref.Edit().PutString(pref.GetString("Login", "") + "_email", email).Commit();
		}

		static bool EmailCheck(string email)
		{
			// Accepts only a non-empty string that wholly matches Android's EmailAddress pattern.
			// Matches needs the full string to match, not just a part.
			if (!email.Equals(string.Empty) && Android.Util.Patterns.EmailAddress.Matcher(email).Matches())
			{
				return true;
			}

			return false;
		}

		public delegate bool Send();

	}
}
