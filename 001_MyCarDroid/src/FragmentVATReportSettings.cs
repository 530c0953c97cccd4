/*
 * A settings screen for the VAT report config: six checkboxes and a minimum route length, kept in
 * metres and shown in km. OnCreateView inflates the layout once and caches it, binds the widgets,
 * and fills them from Config through SetConfig. The minus and plus buttons change the length by
 * 100 m per tap; while a button is held, a System.Timers.Timer repeats the step, and its updates
 * are sent back to the UI thread. Saving sends cloned copies of Config and GlobalConfig through
 * CacheMgr. Only an Ok reply makes SaveConfig write the values into the live objects and go back.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Autolog.Requests;
using DataObjects;
using AppsLibrary.Cache;
using AppsLibrary;
using System;

namespace MyCar.Droid
{
    public class FragmentVATReportSettings : BaseFragment, View.IOnKeyListener
	{

		//=========================================================================================//
		private View fragmentLayout;
		//=========================================================================================//

		private bool AddKm;
		private View BtnRouteLenLeft;
		private View BtnRouteLenRight;
		private CheckBox CheckboxAutoEmail;
		private CheckBox CheckboxFillStreet;
		private CheckBox CheckboxFillDriverName;
		private CheckBox CheckboxShowKMCount;
		private CheckBox CheckboxShowDriverName;
		private CheckBox CheckboxShowDriverSign;
		/// <summary>
		/// Shared config object given to the constructor. It is changed only by SaveConfig, after
		/// the server accepts the save.
		/// </summary>
		private RepVatCfg Config;
		private GlobalConfig GlobalConfig;
		/// <summary>
		/// Minimum route length in metres. The buttons step it by 100: the add step runs only below
		/// 10000, so 9901 can still become 10001. The subtract step runs only above 100, so 101 can
		/// drop to 1 but 1 cannot drop further.
		/// </summary>
		private int MinRouteLen = 1;
		/// <summary>
		/// Repeat timer for held buttons. It is built in OnCreateView; each Down press sets its
		/// first interval, and RouteLenTimer_Elapsed then switches it to 50 ms.
		/// </summary>
		private System.Timers.Timer RouteLenTimer;
		/// <summary>
		/// Set once the timer has fired during a hold and cleared on the next Down. BtnClick reads
		/// it to ignore the Click raised on release, so a hold does not add one extra step.
		/// </summary>
		private bool RouteLenTicked;
		private TextView TextRouteLen;
		//=========================================================================================//
		public override string Name { get; set; } = "Ustawienia raportu VAT";

		//=========================================================================================//
		public FragmentVATReportSettings() : base() {}
		//=========================================================================================//
		public FragmentVATReportSettings(RepVatCfg config, GlobalConfig globalConfig)
		{
			// Both fields must be set this way before the view is created, since SetConfig and
			// both save paths read them.
			Config = config;
			GlobalConfig = globalConfig;
		}
		//=========================================================================================//
		private void AddRouteLen(int distance = 100)
        {
            // Example: 1101 m plus 100 gives 1201, shown as "1.2 km". The decimal separator
            // follows the current culture.
            if(this.MinRouteLen < 10000)
            {
                this.MinRouteLen += distance;
                TextRouteLen.Text = string.Format("{0:F1} km", this.MinRouteLen / 1000d);
            }
            else
            {
                // Reaching the limit also ends a running hold, so the timer stops firing.
                RouteLenTimer.Stop();
            }
        }	//=========================================================================================//
		private void BtnClick(object sender, EventArgs e)
		{
			View view = sender as View;
			// After a hold, the Click that Android raises when the finger lifts is dropped here.
			if (this.RouteLenTicked)
			{
				return;
			}
			// Both buttons share this handler and are told apart by view id.
			switch (view.Id)
			{
				case (Resource.Id.btnMinus):
					ReduceRouteLen();
					break;
				case (Resource.Id.btnPlus):
					AddRouteLen();
					break;
			}
		}
		//=========================================================================================//
		private void BtnRouteLenLeft_Touch(object sender, View.TouchEventArgs e)
		{
			View view = sender as View;
			// Holding a button starts a repeat timer, first after the long-press timeout and then
			// every 50 ms, whose direction is taken from the button pressed.
			this.AddKm = view.Id == Resource.Id.btnPlus;
			// Leaving the event unhandled lets Android still raise Click, so a short tap goes
			// through BtnClick.
			e.Handled = false;
			switch (e.Event.Action)
			{
				case MotionEventActions.Down:
					this.RouteLenTicked = false;
					// The first repeat waits the system long-press delay, so a quick tap never
					// reaches the timer.
					RouteLenTimer.Interval = ViewConfiguration.LongPressTimeout;
					RouteLenTimer.Start();
					break;

				case MotionEventActions.Up:
					RouteLenTimer.Stop();
					break;
			}
		}
		//=========================================================================================//
		private void ReduceRouteLen(int distance = 100)
        {
            // The length must stay above the step, so it never reaches zero or below: 150 becomes
            // 50, then stops.
            if (this.MinRouteLen > distance)
            {
                this.MinRouteLen -= distance;
                TextRouteLen.Text = string.Format("{0:F1} km", this.MinRouteLen / 1000d);
            }
            else
            {
                RouteLenTimer.Stop();
            }
        }
		//=========================================================================================//
		private void RouteLenTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // After the first, long-press delay, repeats come every 50 ms for the rest of the
            // hold.
            RouteLenTimer.Interval = 50;
            // Elapsed fires on a thread-pool thread, so the TextView update goes through
            // Activity.RunSafeOnUiThread.
            Activity.RunSafeOnUiThread(() =>
            {
                this.RouteLenTicked = true;
                if(this.AddKm)
                {
                    AddRouteLen();
                }
                else
                {
                    ReduceRouteLen();
                }
            });
            
        }

		//=========================================================================================//
		private void  SaveConfig()
		{
			// Writes the checked values into the live Config and its XML into GlobalConfig. It is
			// called only from the Ok branch of SaveGlobalCfgComplete, so a failed save leaves
			// both objects as they were.
			Config.DriverNameFillEmpty = CheckboxFillDriverName.Checked;
			Config.AutoSendMail        = CheckboxAutoEmail.Checked;
			Config.StreetName          = CheckboxFillStreet.Checked;
			Config.ShowDriverName      = CheckboxShowDriverName.Checked;
			Config.ShowCounterEndRoute = CheckboxShowKMCount.Checked;
			Config.EmptyColSignature   = CheckboxShowDriverSign.Checked;
            Config.HideRoutesShorter   = this.MinRouteLen;
			GlobalConfig.ConfigXml     = Config.ToXml();
		}
		//=========================================================================================//
		private void SaveGlobalCfg()
		{
			// Work on clones so nothing changes in the live objects until the server confirms. A
			// retry rebuilds the clones from the checkboxes as they are at that moment.
			var newConfig                    = Config.Clone();
			newConfig.DriverNameFillEmpty    = CheckboxFillDriverName.Checked;
			newConfig.AutoSendMail           = CheckboxAutoEmail.Checked;
			newConfig.StreetName             = CheckboxFillStreet.Checked;
			newConfig.ShowDriverName         = CheckboxShowDriverName.Checked;
			newConfig.ShowCounterEndRoute    = CheckboxShowKMCount.Checked;
			newConfig.EmptyColSignature      = CheckboxShowDriverSign.Checked;
			newConfig.HideRoutesShorter      = this.MinRouteLen;
			newConfig.Mail              = Config.Mail;
			var request = new GlobalCfgSaveRequest();
			GlobalConfig globalConfig        = GlobalConfig.Clone();
			globalConfig.ConfigXml           = newConfig.ToXml();
			request.Config       = globalConfig;
			(Activity as MainActivity).ShowIndicator();
			// SaveGlobalCfgComplete receives the result; the indicator shown above is hidden
			// there.
			CacheMgr.SaveGlobalCfgAsync(request, this.SaveGlobalCfgComplete);
		}

		//=========================================================================================//
		private void SaveGlobalCfgComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var cRequest = (CacheRequest)request;
				// A runtime error offers a retry that runs SaveGlobalCfg again, with fresh copies.
				if (request.RequestResult == ReqResult.RuntimeError)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Warn);
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), this.SaveGlobalCfg);
				}
				else if (cRequest.ResultCode == ResultCodes.Ok)
				{
					// On success, the live objects are updated first, then the screen closes.
					MessageCenter.ShowMessage(Activity, "Konfiguracja zapisana");
					this.SaveConfig();
					(Activity as MainActivity).HideIndicator(); // after going back the fragment has no Activity
					this.Activity.OnBackPressed();
				}
				else
				{
					// Any other result code also offers a retry through SaveGlobalCfg.
					MessageCenter.ShowTryAgainMessage(Activity, cRequest.ResultCode.ToString(), this.SaveGlobalCfg);
				}
				(Activity as MainActivity).HideIndicator();
			});
		}
		//=========================================================================================//
		private void SetConfig()
		{
			// Copies Config into the widgets and into MinRouteLen. The widgets must already be
			// bound, which OnCreateView does before calling this.
			CheckboxFillDriverName.Checked = Config.DriverNameFillEmpty;
			CheckboxAutoEmail.Checked      = Config.AutoSendMail;
			CheckboxFillStreet.Checked     = Config.StreetName;
			CheckboxShowDriverName.Checked = Config.ShowDriverName;
			CheckboxShowKMCount.Checked    = Config.ShowCounterEndRoute;
			CheckboxShowDriverSign.Checked = Config.EmptyColSignature;
            this.MinRouteLen               = Config.HideRoutesShorter;
            TextRouteLen.Text              = string.Format("{0:F1} km", Config.HideRoutesShorter / 1000d);;
		}
		//=========================================================================================//
		private void View_KeyPress(object sender, View.KeyEventArgs e)
		{
			if (e.Event.Action == KeyEventActions.Up)
			{
				switch (e.KeyCode)
				{
				}
			}
		}

		//=========================================================================================//
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The view is built only once and reused when the fragment comes back. Unsaved edits
			// stay on screen, and the handlers below are attached only once.
			if (fragmentLayout == null)
			{
				fragmentLayout = inflater.Inflate(Resource.Layout.layout_vat_report_settings, container, false);
				CheckboxAutoEmail = fragmentLayout.FindViewById<CheckBox>(Resource.Id.checkbox_autoemail);
				CheckboxFillStreet = fragmentLayout.FindViewById<CheckBox>(Resource.Id.checkboxFillStreetName);
				CheckboxFillDriverName = fragmentLayout.FindViewById<CheckBox>(Resource.Id.cbxFillDriverName);
				CheckboxShowKMCount = fragmentLayout.FindViewById<CheckBox>(Resource.Id.cbxShowKMCount);
				CheckboxShowDriverName = fragmentLayout.FindViewById<CheckBox>(Resource.Id.cbxShowDriverName);
				CheckboxShowDriverSign = fragmentLayout.FindViewById<CheckBox>(Resource.Id.cbxShowDriver);

				this.BtnRouteLenLeft = fragmentLayout.FindViewById(Resource.Id.btnMinus);
				this.BtnRouteLenRight = fragmentLayout.FindViewById(Resource.Id.btnPlus);
				this.TextRouteLen = fragmentLayout.FindViewById<TextView>(Resource.Id.tvMinusKM);

				// Both buttons get the same Click and Touch handlers; the view id decides the
				// direction.
				this.BtnRouteLenLeft.Click += this.BtnClick;
				this.BtnRouteLenRight.Click += this.BtnClick;
				this.BtnRouteLenLeft.Touch += this.BtnRouteLenLeft_Touch;
				this.BtnRouteLenRight.Touch += this.BtnRouteLenLeft_Touch;
				// The 50 ms interval here is overwritten on each Down before the timer starts.
				this.RouteLenTimer = new System.Timers.Timer(50);
				this.RouteLenTimer.Elapsed += this.RouteLenTimer_Elapsed;


				var spinner1 = (Spinner)fragmentLayout.FindViewById(Resource.Id.spinner1);
				var spinner2 = (Spinner)fragmentLayout.FindViewById(Resource.Id.spinner2);
				var spinner3 = (Spinner)fragmentLayout.FindViewById(Resource.Id.spinner3);
				var spinner4 = (Spinner)fragmentLayout.FindViewById(Resource.Id.spinner4);
				var arrayAdap = new ArrayAdapter<string>(Activity, Resource.Layout.layout_spinner_item, new string[] { "dsadasdas", "sdasdada" });
				arrayAdap.SetDropDownViewResource(Resource.Layout.layout_spinner_item_dropdown);
				// All four spinners share one adapter and one list of items.
				spinner1.Adapter = arrayAdap;
				spinner2.Adapter = arrayAdap;
				spinner3.Adapter = arrayAdap;
				spinner4.Adapter = arrayAdap;

				fragmentLayout.Focusable = true;
				// Runs after all widgets are found, since it writes into them.
				SetConfig();
				fragmentLayout.FindViewById(Resource.Id.save_button).Click += (object sender, EventArgs e) => {
					this.SaveGlobalCfg();
				};
			}
			return fragmentLayout;
		}

		//=========================================================================================//
		public bool OnKey(View v, Keycode keyCode, KeyEvent e)
		{
			// Only the release of Back returns false, so another handler can act on Back. Every
			// other key event is reported as consumed.
			if (e.Action == KeyEventActions.Up)
			{
				if (keyCode == Keycode.Back)
				{
					return false;
				}
			}
			return true;
		}

		//=========================================================================================//
		public override void OnPause()
		{
			base.OnPause();
		}

		//=========================================================================================//
		public override void OnResume()
		{
			base.OnResume();
			// Each resume locks the screen to portrait and registers this fragment as key listener
			// on its root view.
			Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			View.SetOnKeyListener(this);
		}

		//=========================================================================================//
		public void SaveConfiguration()
		{
		}

	}
}
