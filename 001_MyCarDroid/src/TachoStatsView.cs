/*
 * Android view showing one tachograph slot's driver, card and driving, rest and work statistics
 * from a TachoSlotViewModel. The constructor stores the model and vehicle id, then init inflates
 * the layout, looks up every label and icon, fills them once through Update, and subscribes to the
 * model's PropertyChanged. Each later property change reruns Update through the activity's UI
 * thread, and Dispose removes that subscription. Tapping the position area opens the vehicle's
 * current-position fragment when Google Play services are available.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MyCar.ViewModels;
using System.ComponentModel;

namespace MyCar.Droid
{
    public class TachoStatsView : LinearLayout
    {
        /// <summary>
        /// Source of every value shown. It is set only in the constructor; when it is null, init
        /// stops early and no label field is assigned.
        /// </summary>
        TachoSlotViewModel ViewModel;
        /// <summary>
        /// Vehicle id passed to FragmentCurrentPosition when the position area is tapped.
        /// </summary>
        int IdVehicle;

        TextView LblAct_2Weeks;
        TextView LblAct_45h;
        TextView LblAct_DayMax10h;
        TextView LblAct_DayMax9h;
        TextView LblAct_DaysInWeek;
        TextView LblAct_DaysOver9h;
        TextView LblDayTime_Drive;
        TextView LblDayTime_Ready;
        TextView LblDayTime_Rest;
        TextView LblDayTime_Work;
        TextView LblRecommended_Rest11h;
        TextView LblRecommended_Rest9h;
        TextView LblRest_11hToday;
        TextView LblRest_2Weeks;
        TextView LblRest_45min;
        TextView LblRest_9hToday;
        TextView LblRest_PrevWeek;
        TextView LblRest_Week;
        TextView LblStartDay;
        TextView LblWork_13h;
        TextView LblWork_15h;
        TextView LblWork_6h;
        TextView LblWork_Weekly;
        ImageView ImgDrive;
        ImageView ImgRest;
        ImageView ImgWrok;
        ImageView ImgReady;
        TextView LblDriver;
        TextView LblCardID;


        /// <summary>
        /// Both fields are assigned before init runs, because init reads ViewModel and the click
        /// handler reads IdVehicle.
        /// </summary>
        public TachoStatsView(Context context, TachoSlotViewModel model, int idVehicle) : base(context)
        {
            ViewModel = model;
            IdVehicle = idVehicle;
            init();
        }

        protected virtual void init(IAttributeSet attrs = null)
        {
            // Inflating with this view as root attaches the layout's children here, so the
            // FindViewById calls below search them.
            Inflate(Context, Resource.Layout.tacho_stats_layout, this);
            // In the layout editor the view only shows the inflated layout; nothing is looked up,
            // filled or subscribed.
            if (!IsInEditMode)
            {
                // With a null model, the method returns before any field is set and before
                // subscribing, so Update would fail on its first line if it were called on such a
                // view.
                if (ViewModel == null)
                    return;

                LblDriver = FindViewById<TextView>(Resource.Id.tacho_slot_driver);
                LblCardID = FindViewById<TextView>(Resource.Id.tacho_slot_id_card);

                var layoutPosition = FindViewById(Resource.Id.layoutPosition);
                // The handler reads IdVehicle at click time and needs Context to be a MainActivity
                // to swap fragments.
                layoutPosition.Click += (sender, e) =>
                {
                    var x = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Context);
                    // 0 is ConnectionResult.Success; any other code is shown in Google's error
                    // dialog for Play services.
                    if (x == 0)
                    {
                        (Context as MainActivity).ReplaceFragment(new FragmentCurrentPosition(IdVehicle), true);
                    }
                    else
                        Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorDialog(Context as Android.App.Activity, x, 0).Show();

                };
                LblAct_2Weeks = FindViewById<TextView>(Resource.Id.Act_2Weeks);
                LblAct_45h = FindViewById<TextView>(Resource.Id.Act_45h);
                LblAct_DayMax10h = FindViewById<TextView>(Resource.Id.Act_DayMax10h);
                LblAct_DayMax9h = FindViewById<TextView>(Resource.Id.Act_DayMax9h);
                LblAct_DaysInWeek = FindViewById<TextView>(Resource.Id.Act_DaysInWeek);
                LblAct_DaysOver9h = FindViewById<TextView>(Resource.Id.Act_DaysOver9h);
                LblDayTime_Drive = FindViewById<TextView>(Resource.Id.DayTime_Drive);
                LblDayTime_Ready = FindViewById<TextView>(Resource.Id.DayTime_Ready);
                LblDayTime_Rest = FindViewById<TextView>(Resource.Id.DayTime_Rest);
                LblDayTime_Work = FindViewById<TextView>(Resource.Id.DayTime_Work);
                LblRecommended_Rest11h = FindViewById<TextView>(Resource.Id.Recommended_Rest11h);
                LblRecommended_Rest9h = FindViewById<TextView>(Resource.Id.Recommended_Rest9h);
                LblRest_11hToday = FindViewById<TextView>(Resource.Id.Rest_11hToday);
                LblRest_2Weeks = FindViewById<TextView>(Resource.Id.Rest_2Weeks);
                LblRest_45min = FindViewById<TextView>(Resource.Id.Rest_45min);
                LblRest_9hToday = FindViewById<TextView>(Resource.Id.Rest_9hToday);
                LblRest_PrevWeek = FindViewById<TextView>(Resource.Id.Rest_PrevWeek);
                LblRest_Week = FindViewById<TextView>(Resource.Id.Rest_Week);
                LblStartDay = FindViewById<TextView>(Resource.Id.StartDay);
                LblWork_13h = FindViewById<TextView>(Resource.Id.Work_13h);
                LblWork_15h = FindViewById<TextView>(Resource.Id.Work_15h);
                LblWork_6h = FindViewById<TextView>(Resource.Id.Work_6h);
                LblWork_Weekly = FindViewById<TextView>(Resource.Id.Work_Weekly);
                ImgDrive = FindViewById<ImageView>(Resource.Id.imgDrive);
                ImgRest = FindViewById<ImageView>(Resource.Id.imgRest);
                ImgWrok = FindViewById<ImageView>(Resource.Id.imgWork);
                ImgReady = FindViewById<ImageView>(Resource.Id.imgReady);

                // Update runs before the subscription, so the view is filled at once and refreshed
                // on each later change.
                Update();
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// The handler ignores which property changed and refreshes every field. Update is run
        /// through RunSafeOnUiThread because it sets widget properties, and the cast expects
        /// Context to be an Activity.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            (this.Context as Android.App.Activity).RunSafeOnUiThread(Update);
        }

        /// <summary>
        /// Copies each view-model string straight into its label, then sets the four state icons.
        /// It requires init to have finished with a non-null model, since every label field is
        /// dereferenced.
        /// </summary>
        public void Update()
        {
            LblDriver.Text = ViewModel.DriverName;
            LblCardID.Text = ViewModel.IDCard;

            LblAct_2Weeks.Text = ViewModel.Act_2Weeks;
            LblAct_45h.Text = ViewModel.Act_45h;
            LblAct_DayMax10h.Text = ViewModel.Act_DayMax10h;
            LblAct_DayMax9h.Text = ViewModel.Act_DayMax9h;
            LblAct_DaysInWeek.Text = ViewModel.Act_DaysInWeek;
            LblAct_DaysOver9h.Text = ViewModel.Act_DaysOver9h;
            LblDayTime_Drive.Text = ViewModel.DayTime_DriveDetails;
            LblDayTime_Ready.Text = ViewModel.DayTime_ReadyDetails;
            LblDayTime_Rest.Text = ViewModel.DayTime_RestDetails;
            LblDayTime_Work.Text = ViewModel.DayTime_WorkDetails;
            LblRecommended_Rest11h.Text = ViewModel.Recommended_Rest11h;
            LblRecommended_Rest9h.Text = ViewModel.Recommended_Rest9h;
            LblRest_11hToday.Text = ViewModel.Rest_11hToday;
            LblRest_2Weeks.Text = ViewModel.Rest_2Weeks;
            LblRest_45min.Text = ViewModel.Rest_45min;
            LblRest_9hToday.Text = ViewModel.Rest_9hToday;
            LblRest_PrevWeek.Text = ViewModel.Rest_PrevWeek;
            LblRest_Week.Text = ViewModel.Rest_Week;
            LblStartDay.Text = ViewModel.StartDay;
            LblWork_13h.Text = ViewModel.Work_13h;
            LblWork_15h.Text = ViewModel.Work_15h;
            LblWork_6h.Text = ViewModel.Work_6h;
            LblWork_Weekly.Text = ViewModel.Work_Weekly;

            // Exactly one icon gets its plain drawable for the current state, and the other three
            // get their _black variants. For Rest, ImgRest shows tacho_rest while the drive, work
            // and ready icons are black; any other state, such as Offline, shows all four black.
            switch (ViewModel.State)
            {
                case TachoViewModel.ETachoStatus.Driving:
                    ImgDrive.SetImageResource(Resource.Drawable.tacho_drive);
                    ImgRest.SetImageResource(Resource.Drawable.tacho_rest_black);
                    ImgWrok.SetImageResource(Resource.Drawable.tacho_work_black);
                    ImgReady.SetImageResource(Resource.Drawable.tacho_ready_black);
                    break;
                case TachoViewModel.ETachoStatus.Rest:
                    ImgDrive.SetImageResource(Resource.Drawable.tacho_drive_black);
                    ImgRest.SetImageResource(Resource.Drawable.tacho_rest);
                    ImgWrok.SetImageResource(Resource.Drawable.tacho_work_black);
                    ImgReady.SetImageResource(Resource.Drawable.tacho_ready_black);
                    break;
                case TachoViewModel.ETachoStatus.Work:
                    ImgDrive.SetImageResource(Resource.Drawable.tacho_drive_black);
                    ImgRest.SetImageResource(Resource.Drawable.tacho_rest_black);
                    ImgWrok.SetImageResource(Resource.Drawable.tacho_work);
                    ImgReady.SetImageResource(Resource.Drawable.tacho_ready_black);
                    break;
                case TachoViewModel.ETachoStatus.Ready:
                    ImgDrive.SetImageResource(Resource.Drawable.tacho_drive_black);
                    ImgRest.SetImageResource(Resource.Drawable.tacho_rest_black);
                    ImgWrok.SetImageResource(Resource.Drawable.tacho_work_black);
                    ImgReady.SetImageResource(Resource.Drawable.tacho_ready);
                    break;
                default:
                    ImgDrive.SetImageResource(Resource.Drawable.tacho_drive_black);
                    ImgRest.SetImageResource(Resource.Drawable.tacho_rest_black);
                    ImgWrok.SetImageResource(Resource.Drawable.tacho_work_black);
                    ImgReady.SetImageResource(Resource.Drawable.tacho_ready_black);
                    break;
            }
        }
        /// <summary>
        /// Unsubscribes so the model no longer references this view through the handler. The null
        /// check covers a view built with a null model, which never subscribed; removing a handler
        /// that was never added, as in edit mode, has no effect.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (ViewModel != null)
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.Dispose(disposing);
        }
    }
}
