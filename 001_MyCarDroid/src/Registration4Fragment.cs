using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
	/// <summary>
	/// Last wizard step, shown after the account was created: a summary of the new account. Next
	/// returns Ok to LoginActivity, which then logs in with the stored account.
	/// </summary>
	public class Registration4Fragment : BaseFragment, RegistarationActivity.OnStepClick
	{
		Registration RegisterInformation;

		public override string Name { get; set; } = "Rejestracja 4/4";

		public Registration4Fragment() { }
		public Registration4Fragment(Registration regInfo)
		{
			RegisterInformation = regInfo;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// A step that Android recreates comes without the registration; it takes the wizard's.
			if (RegisterInformation == null)
				RegisterInformation = ((RegistarationActivity)Activity).RegisterInformation;
			((RegistarationActivity)Activity).SetPrevBtnVisibility(ViewStates.Invisible);
			((RegistarationActivity)Activity).SetNextBtnEnabled(true);
			((RegistarationActivity)Activity).SetNextBtnFocus(true);

			var fragment = inflater.Inflate(Resource.Layout.reg_step4, container, false);
			fragment.FindViewById<TextView>(Resource.Id.lblRegistrationSummary).Text = string.Format(GetString(Resource.String.registration_summary),
				RegisterInformation.ClientId, RegisterInformation.Login, RegisterInformation.CarDesc, RegisterInformation.VehicleRegNum);
			return fragment;
		}

		public void OnNextStepClick()
		{
			Activity.SetResult(Result.Ok);
			Activity.Finish();
		}

		public void OnPreviousStepClick()
		{
		}

		public override void OnResume()
		{
			base.OnResume();
			((RegistarationActivity)Activity).SetOnStepClick(this);
		}
	}
}
