/*
 * Third registration step: the user picks a brand, a model and a production year from three
 * chained spinners, types a registration number, and submits account creation. OnResume makes this
 * fragment the activity's step-click handler and loads brands if needed. Choosing a brand requests
 * its models, choosing a model fills the year spinner, and choosing a year enables the OBD-socket
 * label. Next and Previous copy the choices into the shared Registration. Register then sends them
 * and, on success, stores the login and moves to the next step. Every async reply is handled on
 * the UI thread and offers a retry on failure.
 */
using System;
using System.Collections.Generic;
using MyCar.Shared;
using AppsLibrary.Cache;
using AppsLibrary;
using AutologAPIRequests;
using TTools;
using Autolog.Requests;
using Android.Views;
using Android.Preferences;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.App;
using Android.Text;
using Android.Text.Style;
using Android.Graphics;
using DataObjects;
using Android.InputMethodServices;
using Android.Views.InputMethods;
using Android.Text.Method;
using Android.Net;

namespace MyCar.Droid
{
	public class Registration3Fragment : BaseFragment, RegistarationActivity.OnStepClick
	{
		/// <summary>
		/// Index-aligned with SpinnerBrand positions. The item at position 0 is treated as the
		/// "nothing chosen" entry.
		/// </summary>
		List<VehicleMark> Brands;
		TextView desc;
		/// <summary>
		/// Read by RoundedBackgroundSpan.Draw to pick the blue or gray background.
		/// </summary>
		bool DescFocused;
		EditText EditVehicleName;
		/// <summary>
		/// Inflated view kept so that later OnCreateView calls return it unchanged.
		/// </summary>
		View fragment;
		View labelOBD;
		ListAdapterMarks MarksAdapter;
		/// <summary>
		/// True once a brand other than position 0 is picked. It decides whether the model spinner
		/// gets the focus highlight.
		/// </summary>
		bool MarkSelected;
		List<VehicleModel> Models;
		ListAdapterModels ModelsAdapter;
		bool ModelSelected;
		Registration RegisterInformation;
		VehicleMark SelectedMark;
		VehicleModel SelectedModel;
		/// <summary>
		/// Zero while the year placeholder is selected.
		/// </summary>
		short SelectedProdYear;
		Spinner SpinnerBrand;
		Spinner SpinnerModel;
		Spinner SpinnerYear;

		ListAdapterYears YearsAdapter;
		RegistrationStep Step = RegistrationStep.Step3;

		public override string Name { get; set; } = "Rejestracja 3/4";

		public Registration3Fragment() { }
		public Registration3Fragment(Registration regInfo)
		{
			RegisterInformation = regInfo;
		}

		/// <summary>
		/// True only when both a brand and a model with nonzero ids are chosen. The production year
		/// is not checked.
		/// </summary>
		bool CheckAll()
		{
			return SelectedMark != null && SelectedModel != null && SelectedMark.IdMark != 0 && SelectedModel.IdModel != 0;
		}

		/// <summary>
		/// Brands are fetched only when none are loaded yet, so resuming the step reuses the list
		/// already loaded.
		/// </summary>
		void GetMarkListIfNeeded()
		{
			if (Brands == null || (Brands.Count == 0)) {
				GetMarks();
			}
		}

		void GetMarks()
		{
			(Activity as MainActivity).ShowIndicator();
			CacheMgr.GetVehiclesMarksAsync(GetMarksComplete);
            (Activity as RegistarationActivity).ShowIndicator();
        }

		/// <summary>
		/// On timeout or an error code it offers a retry that calls GetMarks again. On success it
		/// stores the list and restores an earlier brand choice.
		/// </summary>
		void GetMarksComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() => {
				var cacheRequest = request as CacheRequest;
				if (request.RequestResult == ReqResult.Timeout) {
					MainActivity.Log("Timeout");
					(Activity as RegistarationActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetMarks);
				} else if (cacheRequest.ResultCode == ResultCodes.NoError) {
					Brands = cacheRequest.RequestReply as List<VehicleMark>;
					// The adapter is built only on the first successful load.
					if (MarksAdapter == null) {
						MarksAdapter = new ListAdapterMarks(Activity, Brands);
						MarksAdapter.SetFocused(true);
						SpinnerBrand.Adapter = MarksAdapter;
					}
					// A nonzero IdMark means the step was visited before. Selecting that brand
					// fires the brand ItemSelected handler, which loads its models.
					if (RegisterInformation.IdMark != 0) {
						SetBrandSelection();
					}
				} else {
					(Activity as RegistarationActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(Activity, cacheRequest.ResultCode.ToString(), GetMarks);
				}
                (Activity as RegistarationActivity).HideIndicator();
            });
		}

		/// <summary>
		/// The reply arrives in GetModelsComplete.
		/// </summary>
		void GetModels(int idMark)
		{
			VehicleModelsRequest request = new VehicleModelsRequest();
			request.IdMark = idMark;
            CacheMgr.GetVehicleModelsAsync(request, GetModelsComplete);
            (Activity as RegistarationActivity).ShowIndicator();
        }

		/// <summary>
		/// Each successful reply installs a fresh models adapter. A retry reloads models for the
		/// brand currently shown in SpinnerBrand.
		/// </summary>
		void GetModelsComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() => {
				var cacheRequest = request as CacheRequest;
				if (request.RequestResult == ReqResult.Timeout) {
					MainActivity.Log("Timeout");
					MessageCenter.ShowTryAgainMessage(Activity, cacheRequest.ResultCode.ToString(), () => GetModels(Brands[SpinnerBrand.SelectedItemPosition].IdMark));
				} else if (cacheRequest.ResultCode == ResultCodes.NoError) {
					Models = cacheRequest.RequestReply as List<VehicleModel>;
					ModelsAdapter = new ListAdapterModels(Activity, Models);
					// The model spinner is highlighted only when a real brand is chosen.
					if (MarkSelected) {
						ModelsAdapter.SetFocused(true);
					}
					SpinnerModel.Adapter = ModelsAdapter;
					// Restores a model chosen on an earlier visit, which in turn rebuilds the year
					// list.
					if (RegisterInformation.IdModel != 0) {
						SetModelSelecion();
					}
				} else {
					MessageCenter.ShowTryAgainMessage(Activity, cacheRequest.ResultCode.ToString(), () => GetModels(Brands[SpinnerBrand.SelectedItemPosition].IdMark));
				}
                (Activity as RegistarationActivity).HideIndicator();
            });
		}

		/// <summary>
		/// Builds the account request from the collected Registration and sends it. Brand and model
		/// names are sent only when their ids are nonzero; otherwise they are left unset on the
		/// request.
		/// </summary>
		void Register()
		{
			CreateAccountRequest request = new CreateAccountRequest();
            request.FirstName = RegisterInformation.FirstName;
            request.LastName = RegisterInformation.LastName;
            request.ClientName = RegisterInformation.ClientName;
            // Dashes are removed, e.g. "AB12-CD34" becomes "AB12CD34".
            request.ActivationNumber = RegisterInformation.ActivationCode.Replace("-", "");
            request.Rfid = RegisterInformation.RFID;
			request.Login = RegisterInformation.Login;
			request.Password = RegisterInformation.Password;
			request.Phone = RegisterInformation.Mobile;
            request.Email = RegisterInformation.Email;
            request.VehicleName = RegisterInformation.VehicleName;
            if (RegisterInformation.IdMark != 0)
            {
                request.Mark = RegisterInformation.CarBrand;
            }
            if (RegisterInformation.IdModel != 0)
            {
                request.Model = RegisterInformation.CarModel;
            }
            request.ProdYear = RegisterInformation.ProdYear;
            request.RegistrationNumber = RegisterInformation.VehicleRegNum;
			CacheMgr.CreateAccountAsync(request, RegisterComplete);
			(Activity as RegistarationActivity).ShowIndicator();
		}

		/// <summary>
		/// On success it saves the client id, raises the static completion flag, stores the login
		/// and shows the fragment at index 3. Failures keep the user here with a retry that
		/// rebuilds the request from RegisterInformation.
		/// </summary>
		void RegisterComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() => {
				var cacheRequest = request as CacheRequest;
				if (request.RequestResult == ReqResult.Timeout) {
					MainActivity.Log("Timeout");
					MessageCenter.ShowTryAgainMessage(Activity, cacheRequest.RequestResult.ToString(), Register);
				} else if (cacheRequest.ResultCode == ResultCodes.NoError) {
					CreateAccountReply reply = cacheRequest.RequestReply as CreateAccountReply;
					RegisterInformation.ClientId = reply.ClientID;
					RegistarationActivity.REGISTARATION_COMPLETE = true;
					SaveLogin();
					((RegistarationActivity)Activity).ReplaceFragment(3, true, false);
				} else {
					MessageCenter.ShowTryAgainMessage(Activity, cacheRequest.ResultCode.ToString(), Register);
				}
				(Activity as RegistarationActivity).HideIndicator();
			});
		}

		/// <summary>
		/// Each value is committed with its own editor. The password is stored in the form
		/// PsswdSupport.Encrypt returns.
		/// </summary>
		void SaveLogin()
		{
			ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Activity);
			prefs.Edit().PutString("Id", RegisterInformation.ClientId).Commit();
			prefs.Edit().PutString("Login", RegisterInformation.Login).Commit();
			prefs.Edit().PutString("Pass", PsswdSupport.Encrypt(RegisterInformation.Password)).Commit();
			// The key is prefixed with the login, e.g. login "driver1" gives "driver1_email".
			prefs.Edit().PutString(RegisterInformation.Login + "_email", RegisterInformation.Email).Commit();
		}

		/// <summary>
		/// Selects the first brand whose id matches. If none matches, the spinner keeps its
		/// position.
		/// </summary>
		void SetBrandSelection()
		{
			for (int i = 0; i < Brands.Count; i++) {
				if (Brands[i].IdMark == RegisterInformation.IdMark) {
					SpinnerBrand.SetSelection(i);
					break;
				}
			}
		}

		/// <summary>
		/// Scans every model and selects each position whose id matches. If nothing matches, the
		/// selection is left as it is.
		/// </summary>
		void SetModelSelecion()
		{
			for (int i = 0; i < Models.Count; i++) {
				if (Models[i].IdModel == RegisterInformation.IdModel) {
					SpinnerModel.SetSelection(i);
				}
			}
		}

		/// <summary>
		/// Ids keep their earlier values when nothing is selected, but ProdYear is always
		/// overwritten and becomes 0 for the placeholder.
		/// </summary>
		void SetRegInfo()
		{
			RegisterInformation.IdMark = SelectedMark != null ? SelectedMark.IdMark : RegisterInformation.IdMark;
			RegisterInformation.IdModel = SelectedModel != null ? SelectedModel.IdModel : RegisterInformation.IdModel;
			RegisterInformation.ProdYear = SelectedProdYear;
			// -1 marks "no model", so there is no socket location.
			RegisterInformation.OBDLoc = SelectedModel != null && SelectedModel.IdModel != 0 ? SelectedModel.ObdLocation : -1;

			// For example, mark "M", model "X", generation "G2" and year 2010 give "M X G2 2010".
			RegisterInformation.CarDesc = $"{(SelectedMark != null ? SelectedMark.Name : "")} {(SelectedModel != null ? SelectedModel.Name + " " + SelectedModel.Generation : "")} {SelectedProdYear}";
			RegisterInformation.CarBrand = SelectedMark != null && SelectedMark.IdMark > 0 ? SelectedMark.Name : RegisterInformation.CarBrand;
			RegisterInformation.CarModel = SelectedModel != null && SelectedModel.IdModel > 0 ? SelectedModel.Name + " " + SelectedModel.Generation : RegisterInformation.CarModel;
            RegisterInformation.VehicleRegNum = EditVehicleName.Text;
		}

		/// <summary>
		/// One-button message dialog; Ok only closes it.
		/// </summary>
		void ShowAlert(string message)
		{
			var alert = new AlertDialog.Builder(Activity);
			alert.SetMessage(message);
			alert.SetPositiveButton("Ok", (sender, e) => {
			});
			alert.Show();
		}

		/// <summary>
		/// Needs a complete brand and model. Otherwise it only shows the NoVehicleSelected alert.
		/// </summary>
		void ShowOBD()
		{
			if (CheckAll()) {
				if (SelectedModel.HasOBD)
				{
					Dialog dialog = new Dialog(Activity);
					dialog.SetContentView(Resource.Layout.ObdLocation);
					dialog.SetTitle("Lokalizacja gniazda OBD");
					// Only the btDismiss button closes this dialog, not a tap outside it.
					dialog.SetCanceledOnTouchOutside(false);
					ImageView image = dialog.FindViewById<ImageView>(Resource.Id.imgOBD);
					// The image level selects which picture of the socket location is shown.
					image.SetImageLevel(SelectedModel.ObdLocation);
					dialog.FindViewById(Resource.Id.btDismiss).Click += (sender, e) => {
						dialog.Dismiss();
					};
					dialog.Show();
				}
				else {
					AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
					alert.SetMessage("Przepraszamy brak informacji o lokalizacji gniazda OBD w tym modelu");
					alert.SetPositiveButton(Resource.String.Ok, (sender, e) => {
					});
					alert.Show();
				}
				// After any OBD dialog the label turns gray and the description span switches to
				// the blue highlight.
				labelOBD.SetBackgroundResource(Resource.Drawable.InfoBlueGrey);
				SetDescFocus(true);
			} else {
				AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
				alert.SetMessage(Resources.GetString(Resource.String.NoVehicleSelected));
				alert.SetPositiveButton(Resource.String.Ok, (sender, e) => {
				});
				alert.Show();
			}
		}

		/// <summary>
		/// Returns the placeholder followed by every year from StartProd to the stop year. StopProd
		/// 0 means production continues, so the stop year becomes the current year, or StartProd if
		/// that lies ahead.
		/// </summary>
		public string[] GetRange(VehicleModel model)
		{
			int currentYear, stop;
			DateTime now = DateTime.Now;
			currentYear = now.Year;
			stop = model.StopProd == 0 ? (currentYear < model.StartProd ? model.StartProd : currentYear) : model.StopProd;
			if (model.StartProd == 0) {
				return new string[] { "Wybierz rok produkcji" };
			}
			// For example, StartProd 2015 and StopProd 2018 give count 4 and five entries: the
			// placeholder, then "2015" through "2018".
			int count = stop - model.StartProd + 1;
			string[] range = new string[count + 1];
			range[0] = "Wybierz rok produkcji";
			for (int i = 0; i < count; i++) {
				range[i + 1] = (model.StartProd + i).ToString();
			}
			return range;
		}

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A step that Android recreates comes without the registration; it takes the wizard's.
            if (RegisterInformation == null)
                RegisterInformation = ((RegistarationActivity)Activity).RegisterInformation;
            // Returning the cached view keeps the selections and avoids attaching the handlers
            // below a second time.
            if (fragment != null)
                return fragment;
			fragment = inflater.Inflate(Resource.Layout.Registration_3, container, false);
            (Activity as RegistarationActivity).SetNextBtnFocus(true);
			(Activity as RegistarationActivity).SetPrevBtnEnabled(true);
            desc = fragment.FindViewById<TextView>(Resource.Id.textView2);
			SpannableString spanText = new SpannableString(desc.Text);
			MyClickableSpan clickableSpan = new MyClickableSpan();
			clickableSpan.Click += obj => {
				Toast.MakeText(Activity, "Trwa wyszukiwanie...", ToastLength.Short).Show();
			};
			// The span covers fixed character offsets 129 to 134 of the layout's text, so changing
			// that text means changing these numbers. SetSpan throws if the text is shorter.
			spanText.SetSpan(clickableSpan, 129, 134, SpanTypes.ExclusiveExclusive);
			spanText.SetSpan(new RoundedBackgroundSpan(this), 129, 134, SpanTypes.ExclusiveExclusive);
			// Without LinkMovementMethod the ClickableSpan would not receive taps.
			desc.MovementMethod = LinkMovementMethod.Instance;
			desc.TextFormatted = spanText;
			EditVehicleName = fragment.FindViewById<EditText>(Resource.Id.editTextRegistarationNumber);
            EditVehicleName.Text = RegisterInformation.VehicleName;
            EditVehicleName.EditorAction += (sender, e) =>
            {
                // Done clears focus and hides the soft keyboard.
                if (e.ActionId == ImeAction.Done)
                {
                    EditVehicleName.ClearFocus();
                    var inputMethodManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                    inputMethodManager.HideSoftInputFromWindow(EditVehicleName.WindowToken, 0);
                }
            };
			SpinnerBrand = fragment.FindViewById<Spinner>(Resource.Id.spinnerBrand);
			// Every selection, position 0 included, reloads models for that brand and disables the
			// OBD label until a year is chosen.
			SpinnerBrand.ItemSelected += (sender, e) => {
				SelectedMark = Brands[e.Position];
				if (e.Position != 0) {
					MarksAdapter.SetFocused(false);
					if (ModelsAdapter != null)
						ModelsAdapter.SetFocused(true);
					MarkSelected = true;
				} else {
					MarksAdapter.SetFocused(true);
					MarkSelected = false;
				}
				GetModels(Brands[e.Position].IdMark);
				labelOBD.Enabled = false;
				labelOBD.SetBackgroundResource(Resource.Drawable.InfoBlueGrey);
			};
			SpinnerModel = fragment.FindViewById<Spinner>(Resource.Id.spinnerModel);
			// A new year adapter is built for each model, using the "selected" layout only for a
			// real model.
			SpinnerModel.ItemSelected += (sender, e) => {
				SelectedModel = Models[e.Position];
				if (e.Position != 0) {
					ModelsAdapter.SetFocused(false);
					YearsAdapter = new ListAdapterYears(Activity, Resource.Layout.SpinnerDropDownSelected, GetRange(SelectedModel));
					ModelSelected = true;
				} else {
					if (MarkSelected)
						ModelsAdapter.SetFocused(true);
					YearsAdapter = new ListAdapterYears(Activity, Resource.Layout.SpinnerDropDown, GetRange(SelectedModel));
					ModelSelected = false;
				}
				SpinnerYear.Adapter = YearsAdapter;
				labelOBD.Enabled = false;
				labelOBD.SetBackgroundResource(Resource.Drawable.InfoBlueGrey);
			};
			SpinnerYear = fragment.FindViewById<Spinner>(Resource.Id.spinnerYear);
			// The placeholder text fails short.Parse, so the catch branch sets the year to 0 and
			// disables the OBD label. Text such as "2015" enables the label instead.
			SpinnerYear.ItemSelected += (sender, e) => {
				try {
					SelectedProdYear = short.Parse(SpinnerYear.SelectedItem.ToString());
					labelOBD.Enabled = true;
					labelOBD.SetBackgroundResource(Resource.Drawable.InfoBlue);
					YearsAdapter.SetFocused(false);
				} catch (Exception) {
					SelectedProdYear = 0;
					labelOBD.Enabled = false;
					labelOBD.SetBackgroundResource(Resource.Drawable.InfoBlueGrey);
					if (ModelSelected)
						YearsAdapter.SetFocused(true);
				}
			};
			labelOBD = fragment.FindViewById(Resource.Id.linearLayout6);
			labelOBD.Click += (sender, e) => {
				ShowOBD();
			};
			return fragment;
		}

		/// <summary>
		/// An empty registration number blocks the step. Without a full brand and model, the
		/// dialog's Continue button registers anyway and its Ok button stays here.
		/// </summary>
		public void OnNextStepClick()
		{
			if (EditVehicleName.Text.Equals(""))
			{
				MessageCenter.ShowMessage(Activity, "Wprowadź numer rejestracyjny pojazdu");
				return;
			}
            if (!CheckAll())
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
                alert.SetMessage(Resources.GetString(Resource.String.AddNoCar));
                alert.SetPositiveButton(Resource.String.Continue, (sender, e) => {
                    SetRegInfo();
					Register();
                });
                alert.SetNegativeButton(Resource.String.Ok, (senderr, ee) => { });
                alert.Show();
            }
            else
            {
                SetRegInfo();
				Register();
            }
        }

		/// <summary>
		/// Saving on the way back lets a later visit restore the choices through IdMark and
		/// IdModel.
		/// </summary>
		public void OnPreviousStepClick()
		{
			SetRegInfo();
		}

		public override void OnResume()
		{
			base.OnResume();
			(Activity as RegistarationActivity).SetOnStepClick(this);
			GetMarkListIfNeeded();
		}

		/// <summary>
		/// Invalidate makes the description redraw, so the span picks up the new color.
		/// </summary>
		public void SetDescFocus(bool focus)
		{
			DescFocused = focus;
			desc.Invalidate();
		}

		/// <summary>
		/// Forwards span taps to the Click action, if one is set.
		/// </summary>
		class MyClickableSpan : ClickableSpan
		{
			public Action<View> Click;
			public override void OnClick(View widget)
			{
				Click?.Invoke(widget);
			}
		}

		/// <summary>
		/// Draws the spanned text in white on a rounded rectangle that is blue when DescFocused is
		/// set and gray otherwise. Both colors are read once in the constructor.
		/// </summary>
		public class RoundedBackgroundSpan : ReplacementSpan
		{
			Android.Graphics.Color Blue, Gray;
			float padding = 8;
			Registration3Fragment RegistrationFragment;

			public RoundedBackgroundSpan(Registration3Fragment fragment)
			{
				RegistrationFragment = fragment;
                Blue = RegistrationFragment.Resources.GetColor(Resource.Color.Highlight);
                Gray = RegistrationFragment.Resources.GetColor(Resource.Color.LightGray3);
            }

			/// <summary>
			/// Adds padding on both sides, e.g. 40 px of text gives 56.
			/// </summary>
			float measureText(Paint paint, Java.Lang.ICharSequence text, int start, int end)
			{
				float size = paint.MeasureText(text, start, end);
				return size + padding + padding;
			}

			public override void Draw(Canvas canvas, Java.Lang.ICharSequence text, int start, int end, float x, int top, int y, int bottom, Paint paint)
			{
				float half = (bottom - top) / 2f;
				// The rectangle starts half a line height above top and ends padding below bottom.
				RectF rect = new RectF(x, top - half, x + measureText(paint, text, start, end), bottom + padding);
				paint.Color = RegistrationFragment.DescFocused ? Blue : Gray;
				canvas.DrawRoundRect(rect, 5, 5, paint);
				paint.Color = RegistrationFragment.Resources.GetColor(Resource.Color.White);
				canvas.DrawText(text, start, end, x + padding, y + padding / 4, paint);
			}

			public override int GetSize(Paint paint, Java.Lang.ICharSequence text, int start, int end, Paint.FontMetricsInt fm)
			{
				// Scales the paint's text size by 1.5 before measuring, e.g. 20 becomes 30, so the
				// reported width fits the larger text.
				paint.TextSize *= 1.5f;
				return (int)Math.Round(measureText(paint, text, start, end));
			}
		}
	}
}
