/*
 * Edits the voltage and vehicle of one voltage-drop event. The event is kept in a static field, so
 * every instance works on the last event passed to the second constructor, including one built
 * with the parameterless constructor. OnCreateView fills the form and wires its handlers only when
 * that event is set. OnResume then fetches vehicles from the cache asynchronously, and the
 * completion fills the combo box on the UI thread. The voltage dialog writes straight into the
 * event, and save checks the range before handing the event to the base class overload.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;
using Boolean = System.Boolean;
using String = System.String;
namespace MyCar.Droid
{
	public class EventFragmentVoltageDrop : EventFragment
	{
		VehicleComboBox ComboBox;
		/// <summary>
		/// Static, so it outlives the fragment and is overwritten by each new instance made with an
		/// event; while it is null the form stays unfilled and no vehicles are loaded.
		/// </summary>
		static EventVoltageDrop Event;

		public EventFragmentVoltageDrop()
		{
		}
		public EventFragmentVoltageDrop(EventVoltageDrop VoltageDrop)
		{
			Event = VoltageDrop;
		}


		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View fragmentLayout = inflater.Inflate(Resource.Layout.EventFragmentNapiecieSpadek, container, false);
			if (Event != null) SetContent(fragmentLayout);
			return fragmentLayout;
		}

		public override void OnResume()
		{
			base.OnResume();
			// Runs on every resume, so returning to the fragment reloads the vehicle list and
			// re-initialises the combo box.
			if (Event != null) GetVehicles();
		}

		private void SetContent(View fragmentLayout)
		{
			TextView lblVoltage = (TextView)fragmentLayout.FindViewById(Resource.Id.txtVoltage);
			lblVoltage.PaintFlags = Android.Graphics.PaintFlags.UnderlineText;
			lblVoltage.Text = Event.Voltage.ToString();

			View BtnVoltage = fragmentLayout.FindViewById(Resource.Id.panelVoltage);
			BtnVoltage.Click += BtnVoltageClick;

			TextView lblSave = (TextView)fragmentLayout.FindViewById(Resource.Id.lblSave);
			TextView BtnCancel = (TextView)fragmentLayout.FindViewById(Resource.Id.btnCancel);

			// An IdEvent of 0 marks an event not yet saved; only then are the save and cancel
			// labels set here, otherwise the layout's own texts stay.
			if (Event.IdEvent == 0) //Nowe wydarzenie
			{
				lblSave.SetText(Resource.String.lblSave); //Dodaj
				BtnCancel.SetText(Resource.String.btnCancel); //Anuluj
			}

			// Cancel passes the shared static Event, not a copy; save checks the voltage first.
			BtnCancel.Click += (sender, e) => { BtnCancelClick(Event); };
			lblSave.Click += (sender, e) => { BtnSaveClick(); };

			ComboBox = (VehicleComboBox)fragmentLayout.FindViewById(Resource.Id.comboBoxVehicle);
			ComboBox.VehicleSelected += (sender, e) =>
			{
				// The chosen vehicle's id goes straight into the event; the all-vehicles entry
				// added in GetVehiclesComplete stores -1.
				Event.VehicleId = ComboBox.SelectedVehicle.IdMeasureObject;
			};
		}

		private void BtnSaveClick()
		{
			// Accepts only values strictly between 1 and 24: 12.6 passes, while 1, 24 or 0 show
			// the warning both as a message and as a dialog, and nothing is saved.
			if (Event.Voltage <= 1 || Event.Voltage >= 24) //Bledna wartosc
			{
				MessageCenter.ShowMessage(GetActivity(), Resource.String.warning_badVolatage);

				AlertDialog.Builder dialogPositive = new AlertDialog.Builder(GetActivity());
				dialogPositive.SetMessage(Resource.String.warning_badVolatage);
				dialogPositive.SetPositiveButton("Ok", (sender, e) => { });
				dialogPositive.Show();
				return;
			}
			BtnSaveClick(Event);
		}

		void BtnVoltageClick(object sender, EventArgs e)
		{
			LayoutInflater layoutInflater = base.Activity.LayoutInflater;
			View viewDialog = layoutInflater.Inflate(Resource.Layout.EndLayout, null);
			TextView input = (TextView)viewDialog.FindViewById(Resource.Id.tel_text_box);
			input.SetHint(Resource.String.lblVoltageHint);
			input.Text = Event.Voltage.ToString();
			// Input is limited to 4 characters, enough for a value such as 12.6.
			input.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(4) });

			// Cretae Dialog
			AlertDialog.Builder alert = new AlertDialog.Builder(base.Activity);
			alert.SetTitle(Resource.String.lblVoltageText);
			alert.SetView(viewDialog);

			// No handler is given here; one is attached to the button after Show, because the
			// button exists only once the dialog is shown, and this keeps the dialog open when the
			// input is rejected.
			alert.SetPositiveButton(Resource.String.btnOK, (System.EventHandler<DialogClickEventArgs>)null);

			alert.SetNegativeButton(Resource.String.btnCancel, (s, ev) => { });
			AlertDialog dialog = alert.Create();
			dialog.Show();
			dialog.GetButton((int)DialogButtonType.Positive).Click += (s, args) =>
			{
				string text = input.Text;
				// Parsing uses the current culture. On failure the event keeps its voltage and the
				// dialog stays open.
				if (Double.TryParse(input.Text, out _))
				{
					Event.Voltage = Convert.ToDouble(text);
					// Only the voltage label is refreshed; the rest of the form is left as it is.
					this.UpdateContent(this.View);//Zaaktualizuj widok
					dialog.Dismiss();
				}
				else
					MessageCenter.ShowMessage(base.Activity, "Nieprawidłowy format liczbowy");
			};
		}

		private void UpdateContent(View fragmentLayout)
		{
			TextView lblVoltage = (TextView)fragmentLayout.FindViewById(Resource.Id.txtVoltage);
			lblVoltage.Text = Event.Voltage.ToString();
		}

		private void GetVehicles()
		{
			(base.Activity as MainActivity).ShowIndicator();
			AppsLibrary.Cache.CacheMgr.GetVehiclesAsync(GetVehiclesComplete);
		}

		private void GetVehiclesComplete(Request request)
		{
			// Result handling runs on the UI thread, where the combo box and the dialogs may be
			// touched.
			base.Activity.RunSafeOnUiThread(() =>
			{
				CacheRequest cacheRequest = (CacheRequest)request;
				if (request.RequestResult == ReqResult.TimeOut)
				{
					MainActivity.Log("Timeout");
					// Timeouts and other failures both offer a retry that calls GetVehicles again,
					// which shows the indicator anew.
					MessageCenter.ShowTryAgainMessage(base.Activity, request.RequestResult.ToString(), GetVehicles, null);
				}
				else if (request.ResultCode == ResultCodes.OK)
				{
					CObjVehicles objVehicles = (CObjVehicles)cacheRequest.RequestReply;
					// A pseudo-vehicle with id -1 is put first in the reply's list before the
					// combo box selects Event.VehicleId in it.
					objVehicles.Vehicles.Insert(0, new Vehicle { IdMeasureObject = -1, UniqName = "Wszystkie pojazdy" });
					ComboBox.Initialize(objVehicles.Vehicles, Event.VehicleId);
				}
				else
				{
					//Wyswietl komunikat o bledzie
					MessageCenter.ShowTryAgainMessage(base.Activity, request.ResultCode.ToString(), GetVehicles, null);
				}
				(base.Activity as MainActivity).HideIndicator();
			});
		}
	}
}
