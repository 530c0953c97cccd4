/*
 * A diagnostic screen with two buttons. One opens AppRatingActivity. The other resets the
 * app-rating values kept in default shared preferences: LastReviewDate, LoginCount and
 * FirstLaunch.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using Autolog.Requests;
using DataObjects;

namespace MyCar.Droid
{
    [Activity(Label = "Diagnostic")]
    public class DiagnosticActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.diagnostic_activity);
            FindViewById<Button>(Resource.Id.btnAppRating).Click += AppRating_Click;
            FindViewById<Button>(Resource.Id.btnAppRatingClear).Click += AppRatigClear_Click;
        }

        private void AppRatigClear_Click(object sender, System.EventArgs e)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            // The review date and login count go back to 0. FirstLaunch is stored as ticks of the
            // current time plus AppRatingHelper.AskFirstTimeAfterTime.
            prefs.Edit()
                .PutLong("LastReviewDate", 0)
                .PutInt("LoginCount", 0)
                .PutLong("FirstLaunch", System.DateTime.Now.Add(AppRatingHelper.AskFirstTimeAfterTime).Ticks)
                .Commit();
            // The button is disabled after one reset.
            FindViewById<Button>(Resource.Id.btnAppRatingClear).Enabled = false;
        }

        private void AppRating_Click(object sender, System.EventArgs e)
        {
            var intent = new Intent(this, typeof(AppRatingActivity));
            StartActivity(intent);
        }
    }
}
