/*
 * Hosts a four-step registration wizard. OnCreate builds four fragments that all share one
 * Registration object and shows the first of them, with Next disabled and Prev hidden. The
 * fragments then drive the buttons through the public setters and register an OnStepClick
 * listener, which ReplaceFragment clears on each step change. Next and Prev clicks go to that
 * listener, and Next only when a network is available. The static REGISTARATION_COMPLETE flag,
 * reset in OnDestroy, blocks going back and hides the navigation panels once set.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
	[Activity(Label = "Registration")]
	public class RegistarationActivity : BaseActivity
	{
		ImageView BtnNext;
		ImageView BtnPrev;

		/// <summary>
		/// Static, so it is shared across instances; while it is true, back navigation is ignored.
		/// </summary>
		public static bool REGISTARATION_COMPLETE = false;
		public static int REGISTARATION_RESULT = 4;

		public Registration RegisterInformation = new Registration();

		Fragment[] RegistrationFragments;
		OnStepClick onStepClick;

		CustomSpinner Indicator;

		public interface OnStepClick
		{
			void OnNextStepClick();
			void OnPreviousStepClick();
		}

		void BtnNextClick(object sender, EventArgs e)
		{
			if (isOnline())
			{
				// With no listener registered, for example right after ReplaceFragment, the click
				// does nothing.
				if (onStepClick != null)
				{
					onStepClick.OnNextStepClick();
				}
			}
			else
			{
				MessageCenter.ShowMessage(this, Resource.String.warning_noInternet);
			}
		}

		void BtnPrevClick(object sender, EventArgs e)
		{
			if (onStepClick != null)
			{
				onStepClick.OnPreviousStepClick();
			}
			// Back handling runs after the listener, so on the first step it asks whether to quit.
			OnBackPressed();
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RequestedOrientation = ScreenOrientation.Portrait;

			RegistrationFragments = new Fragment[]
			{
				new Registration1Fragment(RegisterInformation),
				new Registration2Fragment(RegisterInformation),
				new Registration3Fragment(RegisterInformation),
				new Registration4Fragment(RegisterInformation)
			};
			Indicator = new CustomSpinner(this);
			SetContentView(Resource.Layout.layout_base);

			BtnNext = (ImageView)FindViewById(Resource.Id.buttonNext);
			BtnNext.Click += BtnNextClick;
			BtnNext.Enabled = false;
			BtnPrev = (ImageView)FindViewById(Resource.Id.buttonPrev);
			BtnPrev.Click += BtnPrevClick;
			BtnPrev.Visibility = ViewStates.Invisible;

			if (FindViewById(Resource.Id.fragment_container) != null)
			{
				// After recreation the fragment manager restores the fragment that was shown, so
				// adding the first one again would stack a duplicate.
				if (savedInstanceState != null)
					return;// Fragment jest juz dodany.
				FragmentManager.BeginTransaction().Add(Resource.Id.fragment_container, RegistrationFragments[0]).Commit();
			}
		}

		protected override void OnDestroy()
		{
			REGISTARATION_COMPLETE = false;
			base.OnDestroy();
			Finish();
		}

		public void HideIndicator()
		{
			Indicator.Dismiss();
		}

		public bool isOnline()
		{
			ConnectivityManager cm = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
			NetworkInfo net = cm.ActiveNetworkInfo;
			// A network that is still connecting also counts as online.
			if (net != null && net.IsConnectedOrConnecting)
			{
				return true;
			}
			return false;
		}

		public override void OnBackPressed()
		{
			if (REGISTARATION_COMPLETE)
			{
				return;// Jesli rejestracja jest zakonczona nie mozna cofac.
			}

			// With nothing on the back stack, leaving the wizard needs confirmation; otherwise
			// back pops the previous step.
			if (FragmentManager.BackStackEntryCount == 0)
			{
				AlertDialog.Builder dialog = new AlertDialog.Builder(this);
				dialog.SetMessage(Resource.String.warning_quit);
				dialog.SetPositiveButton(Resource.String.btnYes, (sender, e) =>
				{
					base.OnBackPressed();
				});
				dialog.SetNegativeButton(Resource.String.btnNo, (sender, e) => { });
				dialog.Show();
			}
			else
			{
				base.OnBackPressed();
			}
		}

		public void ReplaceFragment(int fragmentNum, bool addToBackStack, bool clearBackstack = false)
		{
			// Clears the old step's listener so the outgoing fragment no longer gets button
			// clicks; the incoming fragment must call SetOnStepClick.
			onStepClick = null;
			// fragmentNum indexes the four steps, 0 to 3.
			Fragment newFragment = RegistrationFragments[fragmentNum];
			if (REGISTARATION_COMPLETE)
			{
				FindViewById(Resource.Id.goUp).Visibility = ViewStates.Invisible;
				FindViewById(Resource.Id.panel_main_links).Visibility = ViewStates.Invisible;
			}

			FragmentManager fragmentManager = FragmentManager;
			FragmentTransaction transaction = fragmentManager.BeginTransaction();
			transaction.SetCustomAnimations(Resource.Drawable.slide_in_right, Resource.Drawable.slide_out_left, Resource.Drawable.slide_in_left, Resource.Drawable.slide_out_right);
			if (clearBackstack)
			{
				// Pops every back-stack entry, so after this step back leads to the quit dialog
				// instead of to earlier steps.
				fragmentManager.PopBackStack(null, PopBackStackFlags.Inclusive);
			}
			if (addToBackStack)
			{
				if (transaction.IsAddToBackStackAllowed)
				{
					transaction.AddToBackStack(null);
				}
			}
			transaction.Replace(Resource.Id.fragment_container, newFragment);
			transaction.Commit();
		}

		public void SetNextBtnEnabled(bool enabled)
		{
			BtnNext.Enabled = enabled;
		}

		public void SetNextBtnFocus(bool focus)
		{
			// The metal image marks the focused state and the blue one the normal state;
			// SetPrevBtnFocus does the same with the right-facing images.
			BtnNext.SetImageResource(focus ? Resource.Drawable.backgroud_metal_left : Resource.Drawable.backgroud_blue_left);
		}

		public void SetNextBtnVisibility(ViewStates visibility)
		{
			BtnNext.Visibility = visibility;
		}

		public void SetOnStepClick(OnStepClick onStepClick)
		{
			this.onStepClick = onStepClick;
		}

		public void SetPrevBtnEnabled(bool enabled)
		{
			BtnPrev.Enabled = enabled;
		}

		public void SetPrevBtnFocus(bool focus)
		{
			BtnPrev.SetImageResource(focus ? Resource.Drawable.backgroud_metal_right : Resource.Drawable.backgroud_blue_right);
		}

		public void SetPrevBtnVisibility(ViewStates visibility)
		{
			BtnPrev.Visibility = visibility;
		}

		public void ShowIndicator()
		{
			Indicator.Show();
		}

	}
}
