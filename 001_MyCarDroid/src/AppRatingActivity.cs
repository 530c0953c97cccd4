/*
 * Decides when to offer the rating page and records the user's answer. Both steps share two long
 * values in the default shared preferences. ShouldShowAppRatingPage is called before the activity
 * is started, and on its first call it only plants the FirstLaunch moment. After that it needs
 * three things: that moment has passed, enough logins are counted under LoginActivity's key, and
 * there is either no earlier answer or one old enough. Each of the three buttons goes through
 * Answered, which writes LastReviewDate and closes the page, so the next check sees the answer.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;

namespace MyCar.Droid
{
    /// <summary>
    /// Asks for a rating in the store or for feedback by e-mail. Any answer, including "later",
    /// stores LastReviewDate, so the page is not offered again before AskAgainAfterTime.
    /// </summary>
    [Activity(Label = "Oceń aplikację")]
    public class AppRatingActivity : BaseActivity
    {
        const string FirstLaunchPreferenceKey = "FirstLaunch";
        const string LastReviewDatePreferenceKey = "LastReviewDate";

        /// <summary>
        /// FirstLaunch holds the moment (ticks) from which the page may first be shown; the first
        /// call sets it AskFirstTimeAfterTime ahead and answers false.
        /// </summary>
        public static bool ShouldShowAppRatingPage(Context context)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(context);
            // Ticks of local time. FirstLaunch and LastReviewDate are written with the same clock,
            // so the comparisons below stay in one time base.
            long now = DateTime.Now.Ticks;
            long firstLaunch = prefs.GetLong(FirstLaunchPreferenceKey, 0);
            if (firstLaunch == 0)
            {
                prefs.Edit().PutLong(FirstLaunchPreferenceKey, DateTime.Now.Add(AppRatingHelper.AskFirstTimeAfterTime).Ticks).Commit();
                return false;
            }

            long lastReview = prefs.GetLong(LastReviewDatePreferenceKey, 0);
            // Example: with an answer stored at tick T, this is true only once now - T reaches
            // AskAgainAfterTime.Ticks. A stored 0 means no answer was ever given.
            return now >= firstLaunch
                && prefs.GetInt(LoginActivity.LoginCountPreferenceKey, 0) >= AppRatingHelper.MinLoginCount
                && (lastReview == 0 || now - lastReview >= AppRatingHelper.AskAgainAfterTime.Ticks);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.app_rating);

            FindViewById(Resource.Id.btnAppRatingRate).Click += (sender, e) =>
            {
                // Answered runs before the store is opened, so the answer is kept even if no app
                // handles the intent.
                Answered();
                try
                {
                    StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + PackageName)));
                }
                catch (ActivityNotFoundException)
                {
                    // No app handles the market scheme, so the store's web page is opened in a
                    // browser instead.
                    StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + PackageName)));
                }
            };

            FindViewById(Resource.Id.btnAppRatingFeedback).Click += (sender, e) =>
            {
                Answered();
                Intent emailIntent = new Intent(Intent.ActionSend);
                emailIntent.PutExtra(Intent.ExtraEmail, new string[] { "office@helpdesk.example" });
                emailIntent.PutExtra(Intent.ExtraSubject, "Opinia o aplikacji MyCar");
                // The MIME type marks the content as an e-mail message, so apps that handle mail
                // are offered.
                emailIntent.SetType("message/rfc822");
                StartActivity(emailIntent);
            };

            FindViewById(Resource.Id.btnAppRatingLater).Click += (sender, e) => { Answered(); };
        }

        void Answered()
        {
            PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutLong(LastReviewDatePreferenceKey, DateTime.Now.Ticks).Commit();
            Finish();
        }
    }
}
