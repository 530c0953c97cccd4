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
			((RegistarationActivity)Activity).SetPrevBtnVisibility(ViewStates.Invisible);
			((RegistarationActivity)Activity).SetNextBtnEnabled(true);
			((RegistarationActivity)Activity).SetNextBtnFocus(true);

			var layout = new LinearLayout(Activity) { Orientation = Orientation.Vertical };
			layout.AddView(new TextView(Activity) { Text = "Rejestracja zakończona", TextSize = 22 });
			layout.AddView(new TextView(Activity)
			{
				Text = $"Identyfikator klienta: {RegisterInformation.ClientId}\nLogin: {RegisterInformation.Login}\nPojazd: {RegisterInformation.CarDesc} {RegisterInformation.VehicleRegNum}\n\nNaciśnij \"Dalej\", aby się zalogować.",
				TextSize = 16
			});
			return layout;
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
