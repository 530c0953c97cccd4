/*
 * A progress dialog that cannot be cancelled and shows a percentage in its own layout.
 * ProgressValue writes to that text only after OnCreate has found the view; values set before that
 * are dropped.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
    public class CustomSpinner : ProgressDialog
    {
        private TextView TextViewProgress;
        public CustomSpinner(Context context) : base(context) { }

        public double ProgressValue
        {
            set
            {
                if (TextViewProgress != null)
                    TextViewProgress.Text = value > 0 ? String.Format("{0}%", value.ToString("F1")) : "";
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.RepeatProgressDialog);
            TextViewProgress = FindViewById<TextView>(Resource.Id.progressText);
            SetCancelable(false);
        }
    }
}
