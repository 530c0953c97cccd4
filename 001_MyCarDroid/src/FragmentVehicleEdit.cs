/*
 * Edits a saved vehicle or adds a new one, and attaches, detaches and controls the buzzer of a
 * device linked to that vehicle. OnCreateView builds the form once and wires its listeners, and
 * OnResume loads the marks. Choosing a mark fetches its models, choosing a model rebuilds the year
 * list, and choosing a year enables the OBD info label. Each server action is an async CacheMgr
 * call whose *Complete callback switches to the UI thread, hides the busy indicator and, on
 * timeout or failure, offers a retry that re-runs the starting method. Buzzer progress is tracked
 * in CurrentBuzzerState and polled by a 30-second timer until the state settles.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using System;
using System.Collections.Generic;
using ZXing.Mobile;
using DataObjects;
using LogLevel = TTools.Log.Logs.LogLevel;
using Alfa.DataTypes;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Views.InputMethods;
using Autolog.Requests.Exceptions;
using AppsLibrary.UI;
using System.Linq;
using System.Timers;

namespace MyCar.Droid
{
    public class FragmentVehicleEdit : BaseFragment, View.IOnClickListener
	{
		#region parameters

		/// <summary>
		/// Set by the brand spinner when a non-zero position is chosen; GetModelsComplete reads it
		/// to decide whether the new models adapter starts unfocused.
		/// </summary>
		private bool MarkSelected = false;
		/// <summary>
		/// True once a non-zero model position is chosen; the year handler only unfocuses the years
		/// adapter on a parse failure while this is set.
		/// </summary>
		private bool ModelSelected = false;
		/// <summary>
		/// The vehicle being edited. A positive IdMeasureObject means it is already saved, which
		/// switches the form, save and cancel into edit mode; SetVehicleInfo copies form values
		/// into it before every add or modify request.
		/// </summary>
		private Vehicle Vehicle = null;
		/// <summary>
		/// The last array returned by GetRange, assigned inside the model handler; its indexes
		/// match SpinnerYear positions, which SetProdYearSelecion relies on.
		/// </summary>
		private string[] Years;

		public override string Name { get; set; } = "Edycja pojazdu";

		/// <summary>
		/// The device attached to the vehicle, or null when none is. It is read from the cache for
		/// saved vehicles, replaced by the connect reply and cleared on disconnect; every buzzer
		/// request dereferences it.
		/// </summary>
		private Device Dev;
		/// <summary>
		/// Unallocated devices with a placeholder at index 0 whose IdDevice is -1, so list
		/// positions match SpinnerDevices positions.
		/// </summary>
		private List<Device> devices;
		/// <summary>
		/// Brands and Models back the mark and model spinners, so a spinner position indexes
		/// straight into these lists.
		/// </summary>
		private List<VehicleMark> Brands;
		private List<VehicleModel> Models;
		private VehicleMark SelectedMark;
		private VehicleModel SelectedModel;
		/// <summary>
		/// Zero when the year spinner shows its non-numeric first entry.
		/// </summary>
		private short SelectedProdYear;

		/// <summary>
		/// Kept so later OnCreateView calls return the same view without inflating or wiring
		/// listeners again.
		/// </summary>
		private View fragmentLayout;

		private ProgressBar BuzzerProgress;

		/// <summary>
		/// Polls the buzzer state; started only while a change is in progress and stopped once
		/// Inactive or Active is reported.
		/// </summary>
		private Timer CheckBuzzerStateTimer;

		private TextView BtnBuzzer;
		private EditText EditRegCode;
		private EditText EditVehicleName;
		private EditText EditVehicleRegCode;
		private EditText EditRegNum;
		private Spinner SpinnerBrand;
		private Spinner SpinnerDevices;
		private Spinner SpinnerModel;
		private Spinner SpinnerYear;
		private TextView TextConnectiTek;

		private View labelOBD;
		private View layoutBuzzer;
		private View layoutName;
		private View layoutRegCode1;
		private View layoutRegCode2;
		private View layoutRegCode3;
		private View layoutSaveCancel;
		private View layoutVehicleRegCode1;
		private View layoutVehicleRegCode2;
		private ListAdapterMarks MarksAdapter;
		private ListAdapterModels ModelsAdapter;
		private RadioGroup RadioDevice;
		private ListAdapterYears YearsAdapter;

		/// <summary>
		/// Last state reported by the server. SetBuzzerState reads it to pick enable or disable,
		/// and SetBuzzerStateComplete still sees the state from before the request when it picks
		/// the in-progress label.
		/// </summary>
		private BuzzerState CurrentBuzzerState;
		#endregion

		#region constructors

		/// <summary>
		/// A fresh Vehicle; it is handled as new unless its IdMeasureObject is positive.
		/// </summary>
		public FragmentVehicleEdit()
		{
			Vehicle = new Vehicle();
		}

		/// <summary>
		/// Used to edit an existing vehicle; its fields prefill the form in OnCreateView.
		/// </summary>
		public FragmentVehicleEdit(Vehicle vehicle)
		{
			Vehicle = vehicle;
		}
		#endregion


		#region methods

		/// <summary>
		/// Sends a combined add of vehicle and device. The device is identified by the spinner
		/// selection when the first radio option is checked, otherwise by the typed activation
		/// code; IdOwner is sent as -1.
		/// </summary>
		private void AddVehicleAndDevice()
		{
			// An empty registration number stops here, before the form is copied or a request is
			// made.
			if (EditRegNum.Text.Equals(""))
			{
				MessageCenter.ShowMessage(Activity, "Proszę podać numer rejestracyjny pojazdu");
				return;
			}

			SetVehicleInfo();

			var req = new AddVehicleAndDeviceRequest()
			{
				IdOwner = -1,
				Mark = Vehicle.Mark,
				Model = Vehicle.Model,
				ProdYear = Vehicle.ProdYear,
				RegistrationNumber = Vehicle.RegistrationNr,
			};

			// Only one of IdDevice or ActivationCode is filled, depending on the checked radio
			// button.
			if (RadioDevice.CheckedRadioButtonId == Resource.Id.radio_obd1)
			{
				req.IdDevice = devices[SpinnerDevices.SelectedItemPosition].IdDevice;
			}
			else
			{
				req.ActivationCode = EditRegCode.Text;
			}

			CacheMgr.AddVehiclesAndDeviceAsync(req, AddVehicleAndDeviceComplete);

			(Activity as MainActivity).ShowIndicator();
		}

		/// <summary>
		/// Timeout and any non-success code offer a retry that calls AddVehicleAndDevice again, so
		/// the form is re-read and re-validated; success navigates back. The indicator is hidden in
		/// every branch.
		/// </summary>
		private void AddVehicleAndDeviceComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var rq = request as CacheRequest;
				// The timeout test reads the base Request; the success test needs the CacheRequest
				// cast for ResultCode.
				if (request.RequestResult == ReqResult.NetworkTimeout)
				{
					MessageCenter.ShowTryAgainMessage(
						Activity,
						request.RequestResult.ToString(),
						AddVehicleAndDevice,
						null);
				}
				else if (rq.ResultCode == ResultCodes.Success)
				{
					Activity.OnBackPressed();
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(
						Activity,
						request.ResultCode.ToString(),
						AddVehicleAndDevice,
						null);
				}

				(Activity as MainActivity).HideIndicator();
			});
		}

		/// <summary>
		/// True only when both a mark and a model are chosen and neither id is 0; ShowOBD needs
		/// SelectedModel to be usable.
		/// </summary>
		private bool CheckAll()
		{
			if (SelectedMark != null && SelectedModel != null &&
				SelectedMark.IdMark != 0 && SelectedModel.IdModel != 0)
				return true;
			return false;
		}

		/// <summary>
		/// Timer-driven poll with no busy indicator; it only starts the request, and the UI is
		/// updated in the callback.
		/// </summary>
		private void CheckBuzzerState()
		{
			CacheMgr.GetBuzzerStateAsync(Dev.IdDevice, CheckBuzzerStateComplete);
		}

		/// <summary>
		/// Stops the timer once the state settles to Inactive or Active; the two in-progress states
		/// leave it running so the next tick polls again. A non-success result changes nothing, and
		/// polling continues.
		/// </summary>
		private void CheckBuzzerStateComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var rq = request as CacheRequest;
				if (rq.ResultCode == ResultCodes.Success)
				{
					var reply = rq.RequestReply as GetBuzzerStateReply;
					CurrentBuzzerState = reply.BuzzerState;

					switch (CurrentBuzzerState)
					{
						case BuzzerState.Inactive:
							BtnBuzzer.Text = "Włącz";
							BtnBuzzer.Enabled = true;

							CheckBuzzerStateTimer.Stop();

							BuzzerProgress.Visibility = ViewStates.Invisible;
							break;
						case BuzzerState.Active:
							BtnBuzzer.Text = "Wyłącz";
							BtnBuzzer.Enabled = true;

							CheckBuzzerStateTimer.Stop();

							BuzzerProgress.Visibility = ViewStates.Invisible;
							break;
						case BuzzerState.Disabling:
							BtnBuzzer.Text = "Wyłączanie...";
							BtnBuzzer.Enabled = false;
							break;

						case BuzzerState.Enabling:
							BtnBuzzer.Text = "Włączanie...";
							BtnBuzzer.Enabled = false;
							break;
					}
				}
			});
		}

		/// <summary>
		/// Elapsed fires on a thread-pool thread, which is why all UI work stays in the callback
		/// that runs through RunSafeOnUiThread.
		/// </summary>
		private void CheckBuzzerStateTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			CheckBuzzerState();
		}

		private void CheckCode()
		{
		}

		/// <summary>
		/// On success copies the form into Vehicle and starts AddVehicleAndDevice, which copies the
		/// form again itself.
		/// </summary>
		private void CheckCodeComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();
				var rq = request as CacheRequest;
				if (request.RequestResult == ReqResult.NetworkTimeout)
				{
					MainActivity.Log("Timeout", LogLevel.Error);
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), CheckCode, null);
				}
				else if (rq.ResultCode == ResultCodes.Success)
				{
					SetVehicleInfo();
					AddVehicleAndDevice();
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, rq.ResultCode.ToString(), CheckCode, null);
				}
			});
		}

		/// <summary>
		/// Links a device to the saved vehicle, using either the spinner choice or an activation
		/// code. Both inputs are checked before the request is sent.
		/// </summary>
		private void ConnectDevice2Car()
		{
			var req = new ConnectDevice2CarRequest()
			{
				IdVehicle = Vehicle.IdMeasureObject
			};

			if (RadioDevice.CheckedRadioButtonId == Resource.Id.radio_obd1)
			{
				req.IdDevice = devices[SpinnerDevices.SelectedItemPosition].IdDevice;
				// Spinner position 0 is the inserted placeholder with IdDevice -1, so it fails
				// this check and the user is prompted instead.
				if (req.IdDevice <= 0)
				{
					MessageCenter.ShowMessage(Activity, "Wybierz urządzenie");
					return;
				}
			}
			else
			{
				req.ActivationCode = EditRegCode.Text;
				if (req.ActivationCode == string.Empty)
				{
					MessageCenter.ShowMessage(Activity, "Wpisz numer aktywacyjny urządzenia");
					return;
				}
			}

			CacheMgr.ConnectDevice2CarAsync(req, ConnectDevice2CarComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		/// <summary>
		/// On success stores the returned device, shows its serial and hides the radio group and
		/// picker. Because the connect button's click handler chooses between connect and
		/// disconnect by RadioDevice visibility, hiding the group turns it into a disconnect
		/// button, which is also relabelled and coloured red here.
		/// </summary>
		private void ConnectDevice2CarComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var rq = request as CacheRequest;
				if (rq.RequestResult == ReqResult.NetworkTimeout)
				{
					(Activity as MainActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), ConnectDevice2Car, null);
				}
				else if (rq.ResultCode == ResultCodes.Success)
				{
					var reply = rq.RequestReply as ConnectDevice2CarReply;

					Dev = reply.Dev;

					EditVehicleRegCode.Text = reply.Dev.SerialNR;

					RadioDevice.Visibility = ViewStates.Gone;
					SpinnerDevices.Visibility = ViewStates.Gone;

					layoutRegCode2.Visibility = ViewStates.Gone;
					layoutRegCode3.Visibility = ViewStates.Gone;

					TextConnectiTek.Text = "Odłącz urządzenie";
					TextConnectiTek.SetBackgroundColor(Resources.GetColor(Resource.Color.CC_button_red));

					// Without the IsProVersion flag, the buzzer row appears with a blank disabled
					// button and a spinner until GetBuzzerState reports. GetBuzzerState keeps the
					// indicator up and hides it in its own callback.
					if (!CacheMgr.IsProVersion)
					{
						layoutBuzzer.Visibility = ViewStates.Visible;

						BtnBuzzer.Text = "";
						BtnBuzzer.Enabled = false;

						BuzzerProgress.Visibility = ViewStates.Visible;

						GetBuzzerState();
					}
					else
						(Activity as MainActivity).HideIndicator();
				}
				else
				{
					(Activity as MainActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), ConnectDevice2Car, null);
				}
			});
		}

		/// <summary>
		/// Deletes the saved vehicle; on success the completion callback replaces this fragment
		/// with the vehicle list.
		/// </summary>
		private void DelVehicle()
		{
			var req = new DelVehicleRequest()
			{
				IdVehicle = Vehicle.IdMeasureObject
			};

			CacheMgr.DelVehicleAsync(req, DelVehicleComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		private void DelVehicleComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();
				var rq = request as CacheRequest;
				if (request.RequestResult == ReqResult.NetworkTimeout)
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), DelVehicle, null);
				}
				else if (rq.ResultCode == ResultCodes.Success)
				{
					(Activity as MainActivity).ReplaceFragment(new FragmentVehiclesList(), false, true);
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), DelVehicle, null);
				}
			});
		}

		/// <summary>
		/// IdDevice is only filled when a device is known; the vehicle id is always sent.
		/// </summary>
		private void DisconnectDevice()
		{
			var req = new DisconnectDeviceRequest()
			{
				IdVehicle = Vehicle.IdMeasureObject
			};

			if (Dev != null)
				req.IdDevice = Dev.IdDevice;

			CacheMgr.DisconnectDeviceAsync(req, DisconnectDeviceComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		/// <summary>
		/// On success stops any buzzer polling, clears Dev, hides the buzzer row and restores the
		/// connect controls. The radio group is made visible again, which switches the connect
		/// button back to ConnectDevice2Car.
		/// </summary>
		private void DisconnectDeviceComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();
				var rq = request as CacheRequest;
				if (request.RequestResult == ReqResult.NetworkTimeout)
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), DisconnectDevice, null);
				}
				else if (rq.ResultCode == ResultCodes.Success)
				{
					var reply = rq.RequestReply as DisconnectDeviceReply;

					CheckBuzzerStateTimer.Stop();
					Dev = null;

					layoutBuzzer.Visibility = ViewStates.Gone;

					// Rebuilds the device picker as OnCreateView does: placeholder at index 0,
					// then one serial per unallocated device.
					devices = CacheMgr.UnallocatedDevs();
					devices.Insert(0, new Device() { SerialNR = "Wybierz urządzenie", IdDevice = -1 });
					List<string> list = new List<string>();
					foreach (Device d in devices)
					{
						list.Add(d.SerialNR);
					}

					ArrayAdapter<string> dataAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.spinner, Resource.Id.text1, list);
					dataAdapter.SetDropDownViewResource(Resource.Layout.spinner_row);
					SpinnerDevices.Adapter = dataAdapter;

					EditVehicleRegCode.Text = string.Empty;

					RadioDevice.Visibility = ViewStates.Visible;

					// Reapplies the layout for the currently checked radio option; unlike the
					// CheckedChange handler, this also sets layoutRegCode1.
					if (RadioDevice.CheckedRadioButtonId == Resource.Id.radio_obd1)
					{
						SpinnerDevices.Visibility = ViewStates.Visible;
						layoutRegCode1.Visibility = ViewStates.Gone;
						layoutRegCode2.Visibility = ViewStates.Gone;
						layoutRegCode3.Visibility = ViewStates.Invisible;
					}
					else
					{
						SpinnerDevices.Visibility = ViewStates.Gone;
						layoutRegCode1.Visibility = ViewStates.Visible;
						layoutRegCode2.Visibility = ViewStates.Visible;
						layoutRegCode3.Visibility = ViewStates.Visible;
					}

					TextConnectiTek.Text = "Podłącz urządzenie iTek - OBD";
					TextConnectiTek.SetBackgroundColor(Resources.GetColor(Resource.Color.CC_orange_primary));
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), DisconnectDevice, null);
				}
			});
		}

		/// <summary>
		/// One-off read of the buzzer state with the busy indicator shown. Unlike CheckBuzzerState,
		/// its callback starts polling when a change is in progress.
		/// </summary>
		private void GetBuzzerState()
		{
			var req = new GetBuzzerStateRequest();

			CacheMgr.GetBuzzerStateAsync(Dev.IdDevice, GetBuzzerStateComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		/// <summary>
		/// Inactive and Active enable the button with a toggle label. Disabling and Enabling
		/// disable it, show progress and start the timer so CheckBuzzerStateComplete can report
		/// when the change finishes.
		/// </summary>
		private void GetBuzzerStateComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();
				var rq = request as CacheRequest;
				if (request.RequestResult == ReqResult.NetworkTimeout)
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetBuzzerState, null);
				}
				else if (rq.ResultCode == ResultCodes.Success)
				{
					var reply = rq.RequestReply as GetBuzzerStateReply;
					CurrentBuzzerState = reply.BuzzerState;

					switch (CurrentBuzzerState)
					{
						case BuzzerState.Inactive:
							BtnBuzzer.Text = "Włącz";
							BtnBuzzer.Enabled = true;
							BuzzerProgress.Visibility = ViewStates.Invisible;
							break;
						case BuzzerState.Active:
							BtnBuzzer.Text = "Wyłącz";
							BtnBuzzer.Enabled = true;
							BuzzerProgress.Visibility = ViewStates.Invisible;
							break;
						case BuzzerState.Disabling:
							BtnBuzzer.Text = "Wyłączanie...";
							BtnBuzzer.Enabled = false;
							CheckBuzzerStateTimer.Start();

							BuzzerProgress.Visibility = ViewStates.Visible;
							break;

						case BuzzerState.Enabling:
							BtnBuzzer.Text = "Włączanie...";
							BtnBuzzer.Enabled = false;
							CheckBuzzerStateTimer.Start();

							BuzzerProgress.Visibility = ViewStates.Visible;
							break;
					}
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetBuzzerState, null);
				}
			});
		}

		/// <summary>
		/// Called from OnResume; a non-empty Brands list skips the request, so returning to the
		/// fragment keeps the loaded marks.
		/// </summary>
		private void GetMarkListIfNeeded()
		{
			if (Brands == null || Brands.Count == 0)
			{
				GetMarks();
			}
		}

		private void GetMarks()
		{
			(Activity as MainActivity).ShowIndicator();
			CacheMgr.GetVehiclesMarksAsync(GetMarksComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		/// <summary>
		/// The marks adapter is created only on the first successful load. When the vehicle already
		/// has a mark, it is selected by name, and the resulting ItemSelected fetches that mark's
		/// models.
		/// </summary>
		private void GetMarksComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var rq = request as CacheRequest;
				if (request.RequestResult == ReqResult.NetworkTimeout)
				{
					MainActivity.Log("Timeout", LogLevel.Error);
					(Activity as MainActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetMarks, null);
				}
				else if (rq.ResultCode == ResultCodes.Success)
				{
					Brands = rq.RequestReply as List<VehicleMark>;
					if (MarksAdapter == null)
					{
						MarksAdapter = new ListAdapterMarks(Activity, Brands, GravityFlags.Left);
						MarksAdapter.SetFocused(false);
						SpinnerBrand.Adapter = MarksAdapter;
					}

					if (Vehicle.Mark != "")
						SetBrandSelection();
				}
				else
				{
					(Activity as MainActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(Activity, rq.ResultCode.ToString(), GetMarks, null);
				}
				(Activity as MainActivity).HideIndicator();
			});
		}

		/// <summary>
		/// Model lists are fetched per mark id. The retries in GetModelsComplete re-read the brand
		/// spinner position rather than reusing idMark.
		/// </summary>
		private void GetModels(int idMark)
		{
			var req = new VehicleModelsRequest()
			{
				IdMark = idMark
			};

			CacheMgr.GetVehicleModelsAsync(req, GetModelsComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		/// <summary>
		/// A new models adapter is built on every load and the saved model is reselected. When a
		/// device is attached, GetBuzzerState is chained and takes over hiding the indicator;
		/// otherwise the indicator is hidden here.
		/// </summary>
		private void GetModelsComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var rq = request as CacheRequest;
				if (request.RequestResult == ReqResult.NetworkTimeout)
				{
					(Activity as MainActivity).HideIndicator();
					MainActivity.Log("Timeout", LogLevel.Error);
					MessageCenter.ShowTryAgainMessage(
						Activity,
						rq.ResultCode.ToString(),
						() => { GetModels(Brands[SpinnerBrand.SelectedItemPosition].IdMark); },
						null);
				}
				else if (rq.ResultCode == ResultCodes.Success)
				{
					Models = rq.RequestReply as List<VehicleModel>;
					ModelsAdapter = new ListAdapterModels(Activity, Models, GravityFlags.Left);
					if (MarkSelected)
					{
						ModelsAdapter.SetFocused(false);
					}
					SpinnerModel.Adapter = ModelsAdapter;

					if (Vehicle.Model != "")
						SetModelSelecion();

					if (Dev != null)
					{
						GetBuzzerState();
					}
					else
						(Activity as MainActivity).HideIndicator();
				}
				else
				{
					(Activity as MainActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(
						Activity,
						rq.ResultCode.ToString(),
						() => { GetModels(Brands[SpinnerBrand.SelectedItemPosition].IdMark); },
						null);
				}
			});
		}

		/// <summary>
		/// Sends all editable fields, including the vehicle name. Unlike the add path, the
		/// registration number is not checked for emptiness.
		/// </summary>
		private void ModVehicle()
		{
			SetVehicleInfo();

			var req = new ModVehicleRequest()
			{
				IdVehicle = Vehicle.IdMeasureObject,
				Mark = Vehicle.Mark,
				Model = Vehicle.Model,
				ProdYear = Vehicle.ProdYear,
				RegistrationNumber = Vehicle.RegistrationNr,
				VehicleName = Vehicle.UniqName
			};

			CacheMgr.ModVehicleAsync(req, ModVehicleComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		/// <summary>
		/// Success navigates back; timeout or failure offers a retry that re-reads the form through
		/// ModVehicle.
		/// </summary>
		private void ModVehicleComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();

				var rq = request as CacheRequest;
				if (request.RequestResult == ReqResult.NetworkTimeout)
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), ModVehicle, null);
				}
				else if (rq.ResultCode == ResultCodes.Success)
				{
					Activity.OnBackPressed();
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), ModVehicle, null);
				}
			});
		}

		/// <summary>
		/// Matches by exact name and takes the first hit; with no match the spinner selection is
		/// left as it was.
		/// </summary>
		private void SetBrandSelection()
		{
			for (int i = 0; i < Brands.Count; i++)
			{
				if (Brands[i].Name == Vehicle.Mark)
				{
					SpinnerBrand.SetSelection(i);
					break;
				}
			}
		}

		/// <summary>
		/// Toggles the buzzer: Inactive requests enable (true) and Active requests disable (false).
		/// The two in-progress states show a message and return before the indicator is shown, so
		/// no request is made for them.
		/// </summary>
		private void SetBuzzerState()
		{
			switch (CurrentBuzzerState)
			{
				case BuzzerState.Inactive:
					CacheMgr.SetBuzzerStateAsync(Dev.IdDevice, true, (Request request) => { SetBuzzerStateComplete(request); });
					break;
				case BuzzerState.Active:
					CacheMgr.SetBuzzerStateAsync(Dev.IdDevice, false, (Request request) => { SetBuzzerStateComplete(request); });
					break;
				case BuzzerState.Disabling:
					MessageCenter.ShowMessage(Activity, "Trwa wyłaczenie buzzera. Może to potrwac do 30 min.");
					return;
				case BuzzerState.Enabling:
					MessageCenter.ShowMessage(Activity, "Trwa włączanie buzzera. Może to potrwac do 30 min.");
					return;
			}

			(Activity as MainActivity).ShowIndicator();
		}

		/// <summary>
		/// CurrentBuzzerState still holds the state from before the toggle, so Active shows the
		/// disabling label and Inactive the enabling label. Polling then starts and runs every 30 s
		/// until a settled state stops it.
		/// </summary>
		private void SetBuzzerStateComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();

				var rq = request as CacheRequest;
				if (request.RequestResult == ReqResult.NetworkTimeout)
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), SetBuzzerState, null);
				}
				else if (rq.ResultCode == ResultCodes.Success)
				{
					var reply = rq.RequestReply as SetBuzzerStateReply;

					switch (CurrentBuzzerState)
					{
						case BuzzerState.Active:
							BtnBuzzer.Text = "Wyłączanie...";
							BtnBuzzer.Enabled = false;
							break;

						case BuzzerState.Inactive:
							BtnBuzzer.Text = "Włączanie...";
							BtnBuzzer.Enabled = false;
							break;
					}

					CheckBuzzerStateTimer.Start();

					BuzzerProgress.Visibility = ViewStates.Visible;
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), SetBuzzerState, null);
				}
			});
		}

		/// <summary>
		/// Builds "Name Generation", the same format SetVehicleInfo stores, and takes the first
		/// model whose text contains Vehicle.Model. For example, Name "Golf" and Generation "V"
		/// give "Golf V", which matches a stored "Golf V".
		/// </summary>
		private void SetModelSelecion()
		{
			for (int i = 0; i < Models.Count; i++)
			{
				if ((Models[i].Name + " " + Models[i].Generation).Contains(Vehicle.Model))
				{
					SpinnerModel.SetSelection(i);
					break;
				}
			}
		}

		/// <summary>
		/// Compares text, so a ProdYear of 0 matches no numeric entry and the current selection
		/// stays.
		/// </summary>
		private void SetProdYearSelecion()
		{
			for (int i = 0; i < Years.Length; i++)
			{
				if (Years[i] == Vehicle.ProdYear.ToString())
				{
					SpinnerYear.SetSelection(i);
					break;
				}
			}
		}

		/// <summary>
		/// Marks and models count only with a positive id; otherwise an empty string is stored.
		/// Model is stored as "Name Generation" so SetModelSelecion can find it again later.
		/// </summary>
		private void SetVehicleInfo()
		{
			Vehicle.RegistrationNr = EditRegNum.Text;
			Vehicle.Mark = SelectedMark != null && SelectedMark.IdMark > 0 ? SelectedMark.Name : "";
			Vehicle.Model = SelectedModel != null && SelectedModel.IdModel > 0 ? SelectedModel.Name + " " + SelectedModel.Generation : "";
			Vehicle.ProdYear = SelectedProdYear;
			Vehicle.UniqName = EditVehicleName.Text;
		}

		/// <summary>
		/// Needs a chosen mark and model (CheckAll). For a model with OBD it shows a popup whose
		/// image level is set from ObdLocation; otherwise it shows a no-information alert. A third
		/// alert covers the case where no selection has been made.
		/// </summary>
		private void ShowOBD()
		{
			if (CheckAll())
			{
				if (SelectedModel.HasOBD)
				{
					Dialog dialog = new Dialog(Activity);
					dialog.SetContentView(Resource.Layout.popup_obd_info);
					dialog.SetTitle("Lokalizacja gniazda OBD");
					dialog.SetCanceledOnTouchOutside(false);
					ImageView image = dialog.FindViewById<ImageView>(Resource.Id.popup_obd_image);
					image.SetImageLevel((int)SelectedModel.ObdLocation);
					dialog.FindViewById(Resource.Id.popup_obd_ok).Click += (object sender, EventArgs e) => { dialog.Dismiss(); };
					dialog.Show();
				}
				else
				{
					var dialog = new AlertDialog.Builder(Activity);
					dialog.SetMessage("Przepraszamy brak informacji o lokalizacji gniazda OBD w tym modelu");
					dialog.SetPositiveButton(Resource.String.button_ok, (sender, e) => { });
					dialog.Show();
				}
				labelOBD.SetBackgroundResource(Resource.Drawable.info_obd_dis);
			}
			else
			{
				var dialog = new AlertDialog.Builder(Activity);
				dialog.SetMessage(Resources.GetString(Resource.String.cant_show_obd_info));
				dialog.SetPositiveButton(Resource.String.button_ok, (sender, e) => { });
				dialog.Show();
			}
		}

		/// <summary>
		/// Builds the year list for a model: a prompt entry followed by each year from StartProd to
		/// stop inclusive. Stop is StopProd when it is non-zero, otherwise the current year, raised
		/// to StartProd if the current year is earlier. For example, StartProd 2010 and StopProd
		/// 2012 give size 3 and the array {prompt, "2010", "2011", "2012"}. A StartProd of 0
		/// returns the prompt alone.
		/// </summary>
		public string[] GetRange(VehicleModel model)
		{
			DateTime date = DateTime.Now;
			int year = date.Year;

			int start = model.StartProd;
			int stop = model.StopProd == 0 ? year < model.StartProd ? model.StartProd : year : model.StopProd;

			if (model.StartProd == 0)
				return new string[] { "Wybierz rok produkcji" };

			int size = stop - start + 1;
			// dodatkowy punkt na pierwszy element
			string[] range = new string[size + 1];
			range[0] = "Wybierz rok produkcji";
			for (int i = 0; i < size; i++)
			{
				range[i + 1] = (start + i).ToString();
			}

			return range;
		}

		/// <summary>
		/// The cancel button deletes a saved vehicle (after confirmation) unless the Pro flag
		/// is set; otherwise it just goes back. Save edits a vehicle with a positive id and adds
		/// one otherwise.
		/// </summary>
		public void OnClick(View v)
		{
			switch (v.Id)
			{
				case Resource.Id.vehicle_edit_cancel:
					if (Vehicle.IdMeasureObject > 0 && !CacheMgr.IsProVersion)
					{
						MessageCenter.ShowConfirmationMessage(
							Activity,
							"Czy na pewno chesz usunąć wybrany pojazd?",
							() => { DelVehicle(); });
					}
					else
					{
						Activity.OnBackPressed();
					}
					break;

				case Resource.Id.vehicle_edit_save:
					if (Vehicle.IdMeasureObject > 0)
					{
						ModVehicle();
					}
					else
					{
						AddVehicleAndDevice();
					}
					break;
			}
		}

		/// <summary>
		/// Inflates and wires the form only on the first call, then sets it up for edit mode
		/// (positive vehicle id) or add mode, fills the device picker and creates the polling
		/// timer.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (fragmentLayout != null)
			{
				return fragmentLayout;
			}

			fragmentLayout = inflater.Inflate(Resource.Layout.fragment_vehicle_edit, container, false);

			BuzzerProgress = fragmentLayout.FindViewById<ProgressBar>(Resource.Id.bar_fragment_vehicle_edit_wait);
			EditRegCode = fragmentLayout.FindViewById<EditText>(Resource.Id.txt_fragment_vehicle_edit_regcode);
			EditVehicleName = fragmentLayout.FindViewById<EditText>(Resource.Id.txt_fragment_vehicle_edit_name);
			EditVehicleRegCode = fragmentLayout.FindViewById<EditText>(Resource.Id.txt_fragment_vehicle_edit_regcode1);
			EditRegNum = fragmentLayout.FindViewById<EditText>(Resource.Id.txt_fragment_vehicle_edit_reg);
			BtnBuzzer = fragmentLayout.FindViewById<TextView>(Resource.Id.btn_fragment_vehicle_edit_buzzer);

			if (BtnBuzzer != null)
			{
				BtnBuzzer.Click += (object sender, EventArgs args) =>
				{
					SetBuzzerState();
				};
			}

			TextConnectiTek = fragmentLayout.FindViewById<TextView>(Resource.Id.textView_fragment_vehicle_manage_connect_texit);
			// RadioDevice visibility acts as the mode flag: visible means no device is attached,
			// so a click connects; hidden means a click disconnects.
			TextConnectiTek.Click += (object sender, EventArgs e) =>
			{
				if (RadioDevice.Visibility == ViewStates.Visible)
					ConnectDevice2Car();
				else
					DisconnectDevice();
			};

			HeaderView header = fragmentLayout.FindViewById<HeaderView>(Resource.Id.header_view_vehicle_edit);
			layoutName = fragmentLayout.FindViewById(Resource.Id.layout_fragment_vehicle_edit_name);

			layoutBuzzer = fragmentLayout.FindViewById(Resource.Id.layout_fragment_vehicle_edit_buzzer);

			layoutRegCode1 = fragmentLayout.FindViewById(Resource.Id.layout_fragment_vehicle_edit_regcode);
			layoutRegCode2 = fragmentLayout.FindViewById(Resource.Id.layout_fragment_vehicle_edit_connection);
			layoutRegCode3 = fragmentLayout.FindViewById(Resource.Id.layout_fragment_device_list_code);

			layoutSaveCancel = fragmentLayout.FindViewById(Resource.Id.layout_fragment_device_list_save_cancel);
			layoutVehicleRegCode1 = fragmentLayout.FindViewById(Resource.Id.layout_fragment_vehicle_edit_regcode1);
			layoutVehicleRegCode2 = fragmentLayout.FindViewById(Resource.Id.layout_fragment_vehicle_edit_regcode2);

			// Activation codes are forced to upper case and capped at 14 characters.
			EditRegCode.SetFilters(new IInputFilter[] { new InputFilterAllCaps(), new InputFilterLengthFilter(14) });

			SpinnerBrand = fragmentLayout.FindViewById<Spinner>(Resource.Id.spin_vehicle_edit_mark);
			// Position 0 is treated as no mark, but models are still fetched for whatever mark it
			// holds. Any mark change disables the OBD label until a year is parsed again.
			SpinnerBrand.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
			{
				SelectedMark = Brands[e.Position];
				if (e.Position != 0)
				{
					MarksAdapter.SetFocused(true);
					if (ModelsAdapter != null)
						ModelsAdapter.SetFocused(false);
					MarkSelected = true;
				}
				else
				{
					MarksAdapter.SetFocused(false);
					MarkSelected = false;
				}

				GetModels(Brands[e.Position].IdMark);

				labelOBD.Enabled = false;
				labelOBD.SetBackgroundResource(Resource.Drawable.info_obd_dis);
			};

			SpinnerModel = fragmentLayout.FindViewById<Spinner>(Resource.Id.spin_vehicle_edit_model);
			// Rebuilds the year list with GetRange for the chosen model, storing it in Years as a
			// side effect, then reapplies the vehicle's saved year. The OBD label stays disabled
			// until the year handler enables it.
			SpinnerModel.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
			{
				SelectedModel = Models[e.Position];
				if (e.Position != 0)
				{
					ModelsAdapter.SetFocused(true);
					YearsAdapter = new ListAdapterYears(Activity, Resource.Layout.spinner2, Years = GetRange(SelectedModel), GravityFlags.Left);
					ModelSelected = true;
				}
				else
				{
					ModelsAdapter.SetFocused(false);
					YearsAdapter = new ListAdapterYears(Activity, Resource.Layout.spinner2, Years = GetRange(SelectedModel), GravityFlags.Left);
					ModelSelected = false;
				}
				SpinnerYear.Adapter = YearsAdapter;
				SetProdYearSelecion();

				labelOBD.Enabled = false;
				labelOBD.SetBackgroundResource(Resource.Drawable.info_obd_dis);
			};

			SpinnerYear = fragmentLayout.FindViewById<Spinner>(Resource.Id.spin_vehicle_edit_year);
			// short.Parse throws on the non-numeric prompt entry, and the catch treats that as no
			// year: SelectedProdYear becomes 0 and the OBD label is disabled.
			SpinnerYear.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
			{
				try
				{
					SelectedProdYear = short.Parse(SpinnerYear.SelectedItem.ToString());
					labelOBD.Enabled = true;
					labelOBD.SetBackgroundResource(Resource.Drawable.info_obd);
					YearsAdapter.SetFocused(true);
				}
				catch (Exception)
				{
					SelectedProdYear = 0;
					labelOBD.Enabled = false;
					labelOBD.SetBackgroundResource(Resource.Drawable.info_obd_dis);
					if (ModelSelected)
						YearsAdapter.SetFocused(false);
				}
			};

			RadioDevice = fragmentLayout.FindViewById<RadioGroup>(Resource.Id.radio_type);
			// obd2 shows the activation-code rows and hides the picker; obd1 shows the picker and
			// only makes the code row invisible, so it still takes up its space.
			RadioDevice.CheckedChange += (object sender, RadioGroup.CheckedChangeEventArgs e) =>
			{
				switch (e.CheckedId)
				{
					case Resource.Id.radio_obd2:
						SpinnerDevices.Visibility = ViewStates.Gone;
						layoutRegCode2.Visibility = ViewStates.Visible;
						layoutRegCode3.Visibility = ViewStates.Visible;
						break;
					case Resource.Id.radio_obd1:
						SpinnerDevices.Visibility = ViewStates.Visible;
						layoutRegCode2.Visibility = ViewStates.Gone;
						layoutRegCode3.Visibility = ViewStates.Invisible;
						break;
				}
			};

			labelOBD = fragmentLayout.FindViewById(Resource.Id.info_obd);
			labelOBD.Click += (object sender, EventArgs e) =>
			{
				ShowOBD();
			};

			View buttomScan = fragmentLayout.FindViewById(Resource.Id.img_vehicle_edit_scan);
			buttomScan.Click += (object sender, EventArgs e) =>
			{
				// Scans continuously until the first non-null result. That result fills the
				// activation code and cancels the scanner on the UI thread.
				MobileBarcodeScanner.Initialize(Activity.Application);
				MobileBarcodeScanner scanner = new MobileBarcodeScanner();
				scanner.ScanContinuously((ZXing.Result result) =>
				{
					if (result != null)
					{
						Activity.RunSafeOnUiThread(() =>
						{
							EditRegCode.Text = result.Text;
							scanner.Cancel();
						});
					}
				});
			};

			TextView buttomCancel = (TextView)fragmentLayout.FindViewById(Resource.Id.vehicle_edit_cancel);
			TextView buttomSave = (TextView)fragmentLayout.FindViewById(Resource.Id.vehicle_edit_save);
			buttomCancel.SetOnClickListener(this);
			buttomSave.SetOnClickListener(this);

			// Edit mode: the form is prefilled and the device is looked up in the cache. With the
			// IsProVersion flag all device and buzzer controls are hidden; otherwise the row shown
			// depends on whether a device is attached.
			if (Vehicle.IdMeasureObject > 0)
			{
				layoutRegCode1.Visibility = ViewStates.Gone;
				layoutRegCode2.Visibility = ViewStates.Gone;
				layoutRegCode3.Visibility = ViewStates.Gone;

				header.Title = "Edycja pojazdu";

				EditVehicleName.Text = Vehicle.UniqName;
				EditRegNum.Text = Vehicle.RegistrationNr;

				Dev = CacheMgr.VehicleDevice(Vehicle.IdMeasureObject);
				EditVehicleRegCode.Text = Dev != null ? Dev.SerialNR : "";

				if (CacheMgr.IsProVersion)
				{
					RadioDevice.Visibility = ViewStates.Gone;
					layoutRegCode1.Visibility = ViewStates.Gone;
					layoutRegCode2.Visibility = ViewStates.Gone;
					layoutRegCode3.Visibility = ViewStates.Gone;
					TextConnectiTek.Visibility = ViewStates.Gone;
					layoutBuzzer.Visibility = ViewStates.Gone;
				}
				else
				{
					layoutRegCode1.Visibility = ViewStates.Visible;

					if (Dev != null)
					{
						layoutBuzzer.Visibility = ViewStates.Visible;
						TextConnectiTek.Text = "Odłącz urządzenie";
						TextConnectiTek.SetBackgroundColor(Resources.GetColor(Resource.Color.CC_button_red));
					}
					else
					{
						RadioDevice.Visibility = ViewStates.Visible;
						layoutRegCode2.Visibility = ViewStates.Visible;
						layoutRegCode3.Visibility = ViewStates.Visible;
						layoutBuzzer.Visibility = ViewStates.Gone;
					}
				}

				buttomCancel.SetText(Resource.String.dell);
				buttomSave.SetText(CacheMgr.IsProVersion ? Resource.String.save : Resource.String.send);
			}
			else
			{
				// Add mode: the name and buzzer rows are hidden and the radio group is shown.
				// Removing and re-adding the save/cancel row moves it to the end of the root
				// layout.
				layoutBuzzer.Visibility = ViewStates.Gone;
				layoutName.Visibility = ViewStates.Gone;
				RadioDevice.Visibility = ViewStates.Visible;

				LinearLayout layRoot = fragmentLayout.FindViewById<LinearLayout>(Resource.Id.layout_fragment_vehicle_edit);
				layRoot.RemoveView(layoutSaveCancel);
				layRoot.AddView(layoutSaveCancel);

				layoutVehicleRegCode1.Visibility = ViewStates.Gone;
				layoutVehicleRegCode2.Visibility = ViewStates.Gone;
				EditRegNum.RequestFocus();
			}

			SpinnerDevices = (Spinner)fragmentLayout.FindViewById(Resource.Id.spin_fragment_vehicle_edit_obd1);

			// The placeholder with IdDevice -1 is inserted at index 0 so spinner positions line up
			// with the devices list.
			devices = CacheMgr.UnallocatedDevs();
			devices.Insert(0, new Device() { SerialNR = "Wybierz urządzenie", IdDevice = -1 });
			List<string> list = new List<string>();
			foreach (Device d in devices)
			{
				list.Add(d.SerialNR);
			}

			ArrayAdapter<string> dataAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.spinner, Resource.Id.text1, list);
			dataAdapter.SetDropDownViewResource(Resource.Layout.spinner_row);
			SpinnerDevices.Adapter = dataAdapter;


			// The timer repeats every 30000 ms once started; it is not started here, only by the
			// buzzer callbacks.
			CheckBuzzerStateTimer = new Timer(30000);
			CheckBuzzerStateTimer.Elapsed += CheckBuzzerStateTimer_Elapsed;
			return fragmentLayout;
		}

		/// <summary>
		/// Stops polling while the fragment is paused; OnResume does not restart it.
		/// </summary>
		public override void OnPause()
		{
			base.OnPause();

			CheckBuzzerStateTimer.Stop();
		}

		/// <summary>
		/// Loads the marks if they are not loaded yet; everything else relies on the cached layout
		/// and its state.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();

			GetMarkListIfNeeded();
		}

		#endregion
	}
}
