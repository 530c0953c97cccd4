/*
 * Runs the app's main screen. On each resume it checks the static login flag: if the user is not
 * logged in it launches the login activity, and if they are it swaps fragments into the content
 * container as the user taps tiles in the drag-and-drop functions grid or the top-bar buttons. A
 * sliding bottom panel holds that grid. Fullscreen mode animates the content up over the top
 * action bar and hides the panel, and Minimalize reverses it. A five-second timer runs only
 * between OnResume and OnPause and refreshes three badge counters from CacheMgr on the UI thread.
 * Static flags carry login and layout state across activity instances.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidTest;
using AppsLibrary.ApiRequests;
using AppsLibrary.Cache;
using DataObjects;
using DataObjects.Components;
using DataObjects.ResponsesObj;
using Java.Lang;
using Java.Net;
using Rooms.Client.Utilities;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Timers;
using Debug = System.Diagnostics.Debug;

namespace MyCar.Droid
{
	[Activity(Label = "MyCar Business", Icon = "@drawable/ic_mycar_2", WindowSoftInputMode = Android.Views.SoftInput.AdjustPan)]
	public class MainActivity : BaseActivity, View.IOnClickListener
	{
		public static int CurrentAPIVersion = 0;

		private Context Context;
		private SlidingUpPanelLayout SlidingPanel;
		private OnSliderVisibilityChange onSliderVisibilityChange;
		private ActionsDragDropGridAdapter FunctionsPanelAdapter;
		private PagedDragDropGrid FunctionsPanel;
		private LinearLayout TopFunctionsBar;
		private TextView AlarmsCounter;
		private TextView NewPlacesCounter;
		private TextView NoticeCounter;
		private LinearLayout Container;
		private bool SliderCanBeExpanded;
		private bool IsTopFunctionActive;
		private CustomSpinner Indicator;
		private System.Timers.Timer UpdateTimer;
		private int topActionbarHeight;
		private int bottomActionbarHeight;
		private int PageSwitchCount;

		public static void Log(string text, TTools.Log.Logs.LogLevel logLevel = TTools.Log.Logs.LogLevel.INFO, System.Exception ex = null, bool fatal = false,
			[CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			if (ex == null)
				TTools.Log.Logs.Log(fatal ? (byte) 1 : (byte) 0, logLevel, string.Format("@Android {0}\n\t{1}.{2}():{3}", text, System.IO.Path.GetFileName(file), member, line));
			else
				TTools.Log.Logs.Log(fatal ? (byte) 1 : (byte) 0, logLevel, ex);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Main);

			this.Indicator = new CustomSpinner(this);


			var metrics = new DisplayMetrics();
			WindowManager.DefaultDisplay.GetMetrics(metrics);
			// Status bar height is taken as 25 dp rounded up: at density 2.75, 25 × 2.75 = 68.75
			// becomes 69 pixels.
			DisplayDimens.StatusbarHeight = (int) Java.Lang.Math.Ceil(25 * metrics.Density);

			DisplayDimens.SetDimensions(metrics.WidthPixels, metrics.HeightPixels, metrics.Density, Resources.DisplayMetrics);

			FindViewById(Resource.Id.tvInfo).LongClick += (sender, e) => {
			};

			// A long press on logout signs out at once with no confirmation, pauses the cache
			// thread and restarts this activity from its own Intent. Because IsLoggedIn is now
			// false, OnResume of the new instance opens the login screen.
			FindViewById(Resource.Id.tvLogout).LongClick += (sender, e) =>
			{
				CacheMgr.Logout();
				CacheMgr.PauseBackgroundThread();
				IsLoggedIn = false;
				LoginActivity.AfterRelogin = true;
				Finish();
				StartActivity(Intent);
			};

			Context = this;

			SlidingPanel = (SlidingUpPanelLayout)FindViewById(Resource.Id.panel);
			// CanAnimate stays false while the sliding panel is moving, and is restored when the
			// slide ends.
			SlidingPanel.AnimationStart += (s, e) => { CanAnimate = false; };
			SlidingPanel.AnimationEnd += (s, e) => { CanAnimate = true; };
			SlidingPanel.setOverlayed(true);

			TopFunctionsBar = (LinearLayout)FindViewById(Resource.Id.llTopFunctionsBar);

			FindViewById(Resource.Id.ibNotifications).SetOnClickListener(this);
			FindViewById(Resource.Id.ibSendFeedback).SetOnClickListener(this);
			FindViewById(Resource.Id.ibMessage).SetOnClickListener(this); 
			FindViewById(Resource.Id.tvLogout).SetOnClickListener(this);

			FindViewById(Resource.Id.tvCEO).Click += (sender, e) => {

				AlertDialog.Builder alert = new AlertDialog.Builder(this);
				alert.SetTitle("Biuro obsługi klienta");


				// The first item dials the support number and the second composes an email,
				// selected by index in the handler below.
				string[] items = new string[] { "Zadzwoń", "Napisz" };
				alert.SetItems(items, (s, args) => {
					switch (args.Which)
					{
						case 0:
							MakeCall();
							break;
						case 1:
							SendEmail();
							break;
					}
				});

				alert.Create();
				alert.Show();
			};

			//ADAPTER
			Container = FindViewById<LinearLayout>(Resource.Id.llContent);
			FunctionsPanel = (PagedDragDropGrid)FindViewById(Resource.Id.pdGridView);
			// The adapter is built here only when already logged in; otherwise OnResume builds it
			// after a successful login, and that is also where the first fragment is shown.
			if (IsLoggedIn)
			{

				FunctionsPanelAdapter = new ActionsDragDropGridAdapter(Context, FunctionsPanel, this);
				FunctionsPanel.setAdapter(FunctionsPanelAdapter);
			}

			var functionsPanel = (LinearLayout)FindViewById(Resource.Id.llBottomFunctionsBar);
			topActionbarHeight = (int)Resources.GetDimension(Resource.Dimension.topActionbarHeight);
			bottomActionbarHeight = (int)Resources.GetDimension(Resource.Dimension.functionsActionbarHeight);
			functionsPanel.LayoutParameters.Height = bottomActionbarHeight;
			// The grid is six bottom-bar heights tall, while the collapsed panel shows one bar
			// height.
			FunctionsPanel.LayoutParameters.Height = bottomActionbarHeight * 6;

			SlidingPanel.setPanelHeight(bottomActionbarHeight);

			AlarmsCounter = (TextView)FindViewById(Resource.Id.tvTopFunctionAlarmsNotifier);
			NewPlacesCounter = (TextView)FindViewById(Resource.Id.tvFunctionNewPlacesNotifier);
			NoticeCounter = (TextView)FindViewById(Resource.Id.tvTopFunctionNoticeNotifier);
			// The alarm and visit badges open the lists they count; ibMessage opens the notifications.
			AlarmsCounter.Click += (s, e) => ReplaceFragment(new FragmentAlarmsList(DataObjects.AlarmUserType.Alarms));
			NewPlacesCounter.Click += (s, e) => ReplaceFragment(new FragmentAlarmsList(DataObjects.AlarmUserType.Visits));

			// Elapsed fires on a pool thread, so the badge updates are posted to the UI thread.
			// The timer is enabled in OnResume and disabled in OnPause, so polling happens only
			// while the screen is in front.
			UpdateTimer = new System.Timers.Timer(5000);
			UpdateTimer.Elapsed += (sender, e) =>
			{
				RunOnUiThread(() => {
					var alarmsCount = CacheMgr.GetAlarmsCnt();
					SetNewPlacesCount(alarmsCount.Reply.AreaAlarms);
					SetAlarmsCount(alarmsCount.Reply.Alarms);
					SetNotificationsCount(alarmsCount.Reply.Notifications);
				});	
			};
		}

		protected override void OnResume()
		{
			base.OnResume();

			// When logged in, panels are adjusted for orientation. On the first resume after
			// login, the back stack is cleared, the adapter is rebuilt, its first fragment is
			// shown and afterLogin is reset so this runs only once. When not logged in, the login
			// activity starts with request code LOGIN and OnActivityResult handles the reply.
			if (IsLoggedIn)
			{

				HidePanelsOnLandscape();
				if (Container != null && afterLogin)
				{
					this.FragmentManager.PopBackStack(null, PopBackStackFlags.Inclusive);
					this.RequestedOrientation = ScreenOrientation.Portrait;
					this.FunctionsPanelAdapter = new ActionsDragDropGridAdapter(Context, FunctionsPanel, this);
					FunctionsPanel.setAdapter(FunctionsPanelAdapter);
					var firstFragment = FunctionsPanelAdapter.GetFirstFragment();
					FragmentManager.BeginTransaction().Replace(Resource.Id.llContent, firstFragment).Commit();

					ActiveWindow = -1;
					afterLogin = false;

				}

				CacheMgr.ResumeBackgroundThread();
				UpdateTimer.Enabled = true;
				return;
			}
			Intent loginIntent = new Intent(this, typeof(LoginActivity));
			StartActivityForResult(loginIntent, MainActivity.LOGIN);
		}

		protected override void OnPause()
		{		
			UpdateTimer.Enabled = false;
			// Setting -2, like -1 elsewhere, matches no generated resource id, so the first tile
			// tap after returning is never ignored as a repeat.
			ActiveWindow = -2;
			CacheMgr.PauseBackgroundThread();
			base.OnPause();
		}

		protected override void OnStart()
		{
			base.OnStart();
		}

		private DateTime? LastTimBackPressed = null;
		public override void OnBackPressed()
		{
			// The steps run in a fixed order. An open panel is collapsed and nothing else happens.
			// Fullscreen is left, but the back press still continues. At the root of the back
			// stack, a second press within 2.5 s logs out and closes the app.
			if (SlidingPanel != null && (SlidingPanel.isPanelExpanded() || SlidingPanel.isPanelAnchored()))
			{
				SlidingPanel.collapsePanel();
				return;
			}

			if (IsFullscreen)
			{
				Minimalize();
			}

			if (this.FragmentManager.BackStackEntryCount == 0)
			{
				var current = DateTime.Now;
				// For presses at 0 s and 2 s, the span is 2 s, which is ≤ 2.5 s, so the app
				// closes. For presses at 0 s and 3 s, the toast shows again and the reference time
				// moves to 3 s.
				var span = LastTimBackPressed != null ? current - (DateTime)LastTimBackPressed : (TimeSpan?)null;
				if (span != null && span <= TimeSpan.FromSeconds(2.5))
				{
					CacheMgr.Logout();
					CacheMgr.PauseBackgroundThread();
					IsLoggedIn = false;
					base.OnBackPressed();
				}


				else
				{
					LastTimBackPressed = current;
					Toast.MakeText(this, "Naciśnij ponownie przycisk \"Wstecz\" aby zamknąć aplikację", ToastLength.Short).Show();
				}
				return;
			}

			base.OnBackPressed();
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Menu) // disable menu button
			{
				return true;
			}
			return base.OnKeyDown(keyCode, e);
		}


		protected override void OnActivityResult(int requestCode, [GeneratedEnumAttribute] Result resultCode, Intent data)
		{
			// Ok only sets the flags, which OnResume then consumes, since it runs after this
			// callback. Canceled logs out and finishes. Any other result leaves IsLoggedIn false,
			// so OnResume launches the login screen again.
			if (requestCode == LOGIN)
			{
				if (resultCode == Result.Ok)
				{
					IsLoggedIn = true;
					afterLogin = true;
				}

				else if (resultCode == Result.Canceled)
				{
					CacheMgr.Logout();
					CacheMgr.PauseBackgroundThread();
					Finish();
				}
			}
		}

		/// <summary>
		/// Holds the id of the last tile that opened a fragment, and makes a repeated tap on the
		/// same tile do nothing. Buttons that open activities or dialogs store -1 instead, so they
		/// can be tapped again.
		/// </summary>
		private static int ActiveWindow = -1;
		public void OnClick(View v)
		{
			if (SlidingPanel.isPanelExpanded())
			{
				SlidingPanel.collapsePanel();
			}

			if (ActiveWindow == v.Id)
			{
				return;
			}

			if (v.Id != Resource.Id.ibNotifications && v.Id != Resource.Id.ibSendFeedback && v.Id != Resource.Id.ibMessage
				&& v.Id != Resource.Id.tvLogout)
			{
				ActiveWindow = v.Id;
			}
			else
			{
				ActiveWindow = -1;
			}

			RequestedOrientation = ScreenOrientation.Portrait;
			// Every fragment chosen in this switch replaces the content without a back stack entry
			// and clears any existing stack.
			Fragment newFragment = null;
			bool addToBackstack = false;
			bool clearBackstack = true;

			switch (v.Id)
			{
				case Resource.Id.fragment_current_position:
					// Current position needs Google Play services. If they are unavailable, the
					// error dialog is shown, newFragment stays null and the content is not
					// replaced.
					int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Context);
					if (resultCode != ConnectionResult.Success)
					{
						Dialog dialog = GoogleApiAvailability.Instance.GetErrorDialog((Activity)Context, resultCode, 0);
						dialog.Show();
					}
					else
					{
						newFragment = new FragmentCurrentPosition();
					}
					break;
				case Resource.Id.fragment_route_report:
					newFragment = new FragmentRouteReport();
					break;
				case Resource.Id.fragment_vat_report:
					TTools.Log.Logs.Log(TTools.Log.Logs.LogLevel.ERROR, new NullReferenceException());
					newFragment = new FragmentVATReport();
					break;
				case Resource.Id.fragment_parameter_graph:
					newFragment = new FragmentParametersGraph2();
					break;
				case Resource.Id.fragment_notifications_settings:
					newFragment = new FragmentNotificationsSettings();
					break;
				case Resource.Id.fragment_current_parameters:
					newFragment = new FragmentCurrentParameters();
					break;
				case Resource.Id.fragment_limits_graph:
					newFragment = new FragmentLimitsGraph();
					break;
				case Resource.Id.fragment_statistics:
					newFragment = new FragmentStatistics(StatsType.Exploatation);
					break;
				case Resource.Id.fragment_stats_exceeds_cat2_5:
					newFragment = new FragmentStatistics(StatsType.Exceeding);
					break;
				case Resource.Id.fragment_areas_list:
					newFragment = new FragmentAreasList();
					break;
				case Resource.Id.fragment_person_list:
					newFragment = new FragmentPersonList();
					break;
				case Resource.Id.tvLogout:
					// The tap path asks for confirmation first. The return skips the fragment swap
					// and the final panel collapse.
					MessageCenter.ShowConfirmationMessage(this, GetString(Resource.String.LOGOUT_CONFIRM), () => {
						CacheMgr.Logout();
						CacheMgr.PauseBackgroundThread();
						IsLoggedIn = false;
						LoginActivity.AfterRelogin = true;
						Finish();
						StartActivity(Intent);
					});
					return;
				case Resource.Id.fragment_settings:
					newFragment = new FragmentSettings();
					break;
				case Resource.Id.fragment_vehicles_list:
					newFragment = new FragmentVehiclesList();
					break;
				case Resource.Id.fragment_ecodriving:
					newFragment = new FragmentEcoDriving();
					break;
				case Resource.Id.fragment_help:
					newFragment = new FragmentHelp();
					break;
				case Resource.Id.ibNotifications:
					Intent i = new Intent(this, typeof(NotificationActivity));
					StartActivity(i);
					return;
				case Resource.Id.ibSendFeedback:
					Intent iAppRating = new Intent(this, typeof(AppRatingActivity));
					StartActivity(iAppRating);
					return;
				case Resource.Id.ibMessage:
					// Hiding the badge does not reset NotificationsCount, so SetNotificationsCount
					// returns early and the badge stays hidden until the polled count changes.
					NoticeCounter.Visibility = ViewStates.Gone;
					newFragment = new FragmentAlarmsList(DataObjects.AlarmUserType.INFO);
					break;
				// These tiles return here and do nothing on this screen.
				case Resource.Id.EmailReportManagementFragmentTile:
				case Resource.Id.CCReportListFragmentTile:
				case Resource.Id.AppInfoFragmentTile:
				case Resource.Id.AlarmListFragmentTile:
					return;
				// The Continue tiles pop the entry pushed for an active top function. newFragment
				// stays null, so only the panel collapse below runs.
				case Resource.Id.ContinueFragmentTile:
				case Resource.Id.ccContinueFragmentTileOrange:
					if (IsTopFunctionActive)
					{
						FragmentManager.PopBackStack();
						IsTopFunctionActive = false;
					}
					break;
				default:
					return;
			}

			if (newFragment != null)
			{
				ReplaceFragment(newFragment, addToBackstack, clearBackstack);

				// PageSwitchCount counts fragment swaps for this instance. From the third swap
				// onward, each swap asks AppRatingActivity whether to show its page.
				if (++PageSwitchCount >= 3 && AppRatingActivity.ShouldShowAppRatingPage(this))
				{
					var iAppRating = new Intent(this, typeof(AppRatingActivity));
					StartActivity(iAppRating);
				}
			}

			if (SlidingPanel.isPanelExpanded())
			{
				SlidingPanel.collapsePanel();
			}
		}
		private void MakeCall()
		{
			Android.Net.Uri number = Android.Net.Uri.Parse("tel:555010100");
			Intent callIntent = new Intent(Intent.ActionDial, number);
			StartActivity(callIntent);
		}
		private void SendEmail()
		{
			Intent emailIntent = new Intent(Intent.ActionSend);

			emailIntent.PutExtra(Intent.ExtraEmail, new string[] { "office@helpdesk.example" });
			emailIntent.PutExtra(Intent.ExtraSubject, "");
			emailIntent.PutExtra(Intent.ExtraText, "");
			emailIntent.SetType("message/rfc822");

			StartActivity(emailIntent);
		}

		/// <summary>
		/// Sets progress to -1 before showing. If the spinner has been disposed, a new one is
		/// created and shown in its place, and later calls use that new spinner.
		/// </summary>
		public void ShowIndicatorMethod()
		{
			try
			{
				if (!Indicator.IsShowing)
				{
					Indicator.ProgressValue = -1;

					Indicator.Show();
				}
			}
			catch (System.ObjectDisposedException)
			{
				this.Indicator = new CustomSpinner(this);

				Indicator.ProgressValue = -1;
				Indicator.Show();
			}

		}

		/// <summary>
		/// Only dismisses a spinner that is showing; a disposed spinner is ignored.
		/// </summary>
		public void HideIndicatorMethod()
		{
			try
			{
				if (Indicator.IsShowing)
				{
					Indicator.Dismiss();
				}
			}
			catch (System.ObjectDisposedException) { }
		}

		public void UpdateIndicatorMethod(double progress)
		{
			Indicator.ProgressValue = progress;
		}


		/// <summary>
		/// Toggles the panel, but refuses to show it while in fullscreen.
		/// </summary>
		private void ChangeSlidingPanelVisibility()
		{
			if (SlidingPanel.isPanelHidden())
			{
				if (IsFullscreen)
					return;

				ShowSlider();
			}
			else
			{
				HideSlider();
			}
		}

		public void HideSlider()
		{
			// The registered fragment's view is asked to lay out again before the panel hides or
			// shows.
			if (onSliderVisibilityChange != null)
				this.onSliderVisibilityChange.GetView().RequestLayout();

			SlidingPanel.hidePanel();
			IsPanelHidden = true;
		}

		public void ShowSlider()
		{

			// In landscape, SliderCanBeExpanded is false, so this call does nothing and
			// IsPanelHidden stays true.
			if (!SliderCanBeExpanded)
				return;

			if (onSliderVisibilityChange != null)
				this.onSliderVisibilityChange.GetView().RequestLayout();

			SlidingPanel.showPanel();
			IsPanelHidden = false;
		}

		/// <summary>
		/// Landscape removes the content's bottom margin and hides the top bar and the panel.
		/// Portrait restores a bottom margin equal to the bottom bar height, so the collapsed panel
		/// does not cover the content, and shows both bars again.
		/// </summary>
		private void HidePanelsOnLandscape()
		{
			if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
			{
				SliderCanBeExpanded = false;
				((LinearLayout.LayoutParams)Container.LayoutParameters).BottomMargin = 0;
				TopFunctionsBar.Visibility = ViewStates.Gone;


				if (!IsPanelHidden)
				{
					HideSlider();
				}
			}
			else
			{
				SliderCanBeExpanded = true;
				((LinearLayout.LayoutParams)Container.LayoutParameters).BottomMargin = bottomActionbarHeight;
				TopFunctionsBar.Visibility = ViewStates.Visible;

				if (IsPanelHidden)
				{
					ShowSlider();
				}
			}
		}

		public void SetOnSliderVisibilityChange(OnSliderVisibilityChange onSliderVisibilityChange)
		{
			this.onSliderVisibilityChange = onSliderVisibilityChange;
		}

		/// <summary>
		/// A fragment registers this through SetOnSliderVisibilityChange. ReplaceFragment clears
		/// it, so each new fragment has to register again. GetWeight is not called in this class.
		/// </summary>
		public interface OnSliderVisibilityChange
		{
			View GetView();

			float GetWeight();
		}

		/// <summary>
		/// The three badge setters follow one pattern. Starting at -1 forces the first call to
		/// apply. An unchanged count returns early, 0 hides the badge, and any other value shows it
		/// with padded text. For example, 3 shows "  3  ", a second 3 does nothing, and 0 hides the
		/// badge.
		/// </summary>
		private int NewPlacesCount = -1;
		public void SetNewPlacesCount(int count)
		{
			if(count == NewPlacesCount)
			{
			    return;	
			}

			if (count == 0)
			{
				NewPlacesCounter.Visibility = ViewStates.Gone;
			}
			else
			{
				if(NewPlacesCounter.Visibility == ViewStates.Gone)
				{
				    this.NewPlacesCounter.Visibility = ViewStates.Visible;
				}
                this.NewPlacesCounter.Text = $"  {count}  ";
			}

			NewPlacesCount = count;
		}

		private int AlarmsCount = -1;
		public void SetAlarmsCount(int count)
		{

			if(count == AlarmsCount)
			{
			    return;	
			}

			if (count == 0)
			{
				AlarmsCounter.Visibility = ViewStates.Gone;
			}
			else
			{
			    if(AlarmsCounter.Visibility == ViewStates.Gone)
			    {
			        this.AlarmsCounter.Visibility = ViewStates.Visible;
			    }
			    
			    AlarmsCounter.Text = $"  {count}  ";
			}

			AlarmsCount = count;	
		}

		private int NotificationsCount = -1;
		public void SetNotificationsCount(int count)
		{
			if(count == NotificationsCount)
			{
			    return;	
			}

			if(count == 0)
			{
				NoticeCounter.Visibility = ViewStates.Gone;
			}
			else
			{

				if(NoticeCounter.Visibility == ViewStates.Gone)
				{
					NoticeCounter.Visibility = ViewStates.Visible;
				}

				NoticeCounter.Text = $"  {count}  ";
			}
			NotificationsCount = count;
		}

		/// <summary>
		/// Applies each animated integer frame as the container's height and reassigns the layout
		/// params so the change takes effect.
		/// </summary>
		private void Anim_Update(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
		{
			int val = (int)e.Animation.AnimatedValue;
			ViewGroup.LayoutParams layoutParams = Container.LayoutParameters;
			layoutParams.Height = val;
			Container.LayoutParameters = layoutParams;
		}

		/// <summary>
		/// Over 300 ms, slides the content up by the top bar height while its height grows by both
		/// bar heights. For example, with a measured height of 1500, a top bar of 150 and a bottom
		/// bar of 120, the height goes from 1500 to 1770 while translationY goes from 0 to -150.
		/// start runs as the animation begins. At the end, IsFullscreen is set and the panel is
		/// hidden.
		/// </summary>
		public void CollapseTopActionbar(Action start)
		{
			ObjectAnimator objT = ObjectAnimator.OfFloat(Container, "translationY", 0, -topActionbarHeight);
			objT.SetDuration(300);

			ValueAnimator anim = ValueAnimator.OfInt(Container.MeasuredHeight,
				Container.MeasuredHeight + topActionbarHeight + bottomActionbarHeight);
	
			anim.Update += Anim_Update;
			anim.SetDuration(300);

			AnimatorSet set = new AnimatorSet();
			set.PlayTogether(objT, anim);
			set.SetDuration(300);
			set.AnimationStart += (sender, args) =>
			{
				start?.Invoke();
			};

			set.AnimationEnd += (sender, args) =>
			{
				CanAnimate = true;
				IsFullscreen = true;
				SlidingPanel.hidePanel();
			};
			CanAnimate = false;
			set.Start();
		}

		/// <summary>
		/// Reverses the collapse from the current measured height, so it expects the collapse to
		/// have finished: 1770 shrinks back to 1500 and translationY returns from -150 to 0. The
		/// end handler is attached to the height animator. It restores the panel and then runs
		/// complete.
		/// </summary>
		public void ExpandTopActionbar(Action complete)
		{
			ObjectAnimator objT = ObjectAnimator.OfFloat(Container, "translationY", -topActionbarHeight, 0);
			objT.SetDuration(300);

			ValueAnimator anim = ValueAnimator.OfInt(Container.MeasuredHeight,
				Container.MeasuredHeight - topActionbarHeight - bottomActionbarHeight);
			anim.Update += Anim_Update;
			anim.SetDuration(300);

			AnimatorSet set = new AnimatorSet();
			set.PlayTogether(objT, anim);
			set.SetDuration(300);

			anim.AnimationEnd += (sender, args) =>
			{
				CanAnimate = true;
				IsFullscreen = false;
				SlidingPanel.showPanel();
				complete?.Invoke();
			};

			CanAnimate = false;
			set.Start();
		}

		public void ChangeSize()
		{
			if (IsFullscreen)
			{
				Minimalize();
			}
			else
			{
				Fullscreen();
			}
		}

		/// <summary>
		/// Does nothing while the panel is animating or when already fullscreen. The slider is
		/// hidden before the top bar collapses.
		/// </summary>
		public void Fullscreen(Action start = null)
		{
			if (!SlidingPanel.AnimationEnds)
				return;

			if (!IsFullscreen)
			{
				if (!IsPanelHidden)
				{
					HideSlider();
				}
				CollapseTopActionbar(start);
			}
		}

		/// <summary>
		/// Shows the slider before the top bar expands. In landscape, that ShowSlider call does
		/// nothing.
		/// </summary>
		public void Minimalize(Action complete = null)
		{
			if (!SlidingPanel.AnimationEnds)
				return;

			if (IsFullscreen)
			{
				if (IsPanelHidden)
				{
					ShowSlider();
				}
				ExpandTopActionbar(complete);
			}
		}

		/// <summary>
		/// Request codes for started activities; LOGIN is matched in OnActivityResult.
		/// </summary>
		public static int CAMERA = 1, GALLERY = 2, LOGIN = 3;
		/// <summary>
		/// These flags are static, so they outlive a recreated activity and are shared with
		/// anything that reads them.
		/// </summary>
		public static bool IsFullscreen = false,
			IsPanelHidden = false,
			afterLogin = false,
			IsLoggedIn = false;


		/// <summary>
		/// Clears the click trace for the new fragment's type name and drops the slider listener.
		/// It optionally adds a fade, and when clearBackstack is set it pops the whole back stack
		/// before the replace. When the back stack is allowed, it pushes the current fragment under
		/// its type name and resets ActiveWindow so the originating tile can be reopened.
		/// Fullscreen is left before the commit.
		/// </summary>
		public void ReplaceFragment(Fragment newFragment, bool addToBackStack = true, bool clearBackstack = false, bool animate = true)
		{
			ClickCounter.ClearTrace(newFragment.GetType().Name);
			onSliderVisibilityChange = null;
			FragmentManager fm = FragmentManager;
			var transaction = fm.BeginTransaction();
			if (animate)
				transaction.SetTransition(FragmentTransit.FragmentFade);

			if (clearBackstack)
				fm.PopBackStack(null, PopBackStackFlags.Inclusive);
			
			if (addToBackStack && transaction.IsAddToBackStackAllowed == true)
			{
				// Expects a fragment to be in llContent already, because its type name becomes the
				// back stack entry's name.
				var oldFragment = FragmentManager.FindFragmentById(Resource.Id.llContent);
				transaction.AddToBackStack(oldFragment.GetType().Name);

				ActiveWindow = -1;
			}

			transaction.Replace(Resource.Id.llContent, newFragment);

			if (IsFullscreen)
			{
				Minimalize();
			}
			transaction.Commit();

		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnumAttribute] Android.Content.PM.Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		/// <summary>
		/// False while a sliding-panel or top-bar animation is running.
		/// </summary>
		public bool CanAnimate = true;
	}
	/// <summary>
	/// Takes its width from the measure spec and forces its height to width × ratio height / ratio
	/// width, with both sizes set as exact. For example, a width of 1080 at 16:9 gives 1080 × 9 /
	/// 16 = 607, because integer division drops the .5.
	/// </summary>
	public class AspectRatioFrameLayout : FrameLayout
	{
		private int mAspectRatioWidth;
		private int mAspectRatioHeight;

		public AspectRatioFrameLayout(Context context) : base(context)
		{
		}

		public AspectRatioFrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			init(context, attrs);
		}

		public AspectRatioFrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			init(context, attrs);
		}

		private void init(Context context, IAttributeSet attrs)
		{
			var styledAttrs = context.ObtainStyledAttributes(attrs, Resource.Styleable.AspectRatioFrameLayout);
			// Each ratio side defaults to 1 when the attribute is missing, which makes the layout
			// square.
			mAspectRatioWidth = styledAttrs.GetInt(Resource.Styleable.AspectRatioFrameLayout_aspect_ratio_width, 1);
			mAspectRatioHeight = styledAttrs.GetInt(Resource.Styleable.AspectRatioFrameLayout_aspect_ratio_height, 1);
			// The styled attribute array is recycled once both values are read.
			styledAttrs.Recycle();
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int originalWidth = MeasureSpec.GetSize(widthMeasureSpec);
			int originalHeight = MeasureSpec.GetSize(heightMeasureSpec);

			int calculatedHeight = originalWidth * mAspectRatioHeight / mAspectRatioWidth;

			int finalWidth, finalHeight;

			finalWidth = originalWidth;
			finalHeight = calculatedHeight;

			base.OnMeasure(MeasureSpec.MakeMeasureSpec(finalWidth, MeasureSpecMode.Exactly),
					MeasureSpec.MakeMeasureSpec(finalHeight, MeasureSpecMode.Exactly));
		}



	}

}
