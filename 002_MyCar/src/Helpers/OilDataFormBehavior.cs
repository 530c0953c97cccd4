/*
 * Sets up the oil change form on an OilDataForm page. On attach it finds the SfDataForm and two
 * buttons by name, installs a custom layout manager, hooks three form events, and registers the
 * Bool editor for the two filter properties. Field generation assigns icons, localized
 * placeholders and labels, numeric keyboards, and a month-first date format, and it hides the key
 * fields. Validation rejects non-numeric Amount, Distance and Odometer values. A binding context
 * change applies add mode for a new entry. Detaching clears the edit flag, restores the edit
 * caption and unhooks the handlers.
 */
using System;
using MyCar.Languages;
using MyCar.ViewModels;
using MyCar.Views;
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;

namespace MyCar.Helpers
{
	public class OilDataFormBehavior : Behavior<OilDataForm>
	{

		SfDataForm dataForm;
		OilViewModel viewModel;
		Button contactLabel;
		Button editAndDoneButton;

		protected override void OnAttachedTo(OilDataForm bindable)
		{
			this.dataForm = bindable.FindByName<SfDataForm>("dataForm");

			this.dataForm.LayoutManager = new DataFormLayoutManagerExt(this.dataForm);

			contactLabel = bindable.FindByName<Button>("oilLabel");
			editAndDoneButton = bindable.FindByName<Button>("editButton");

			dataForm.BindingContextChanged += OnBindingContextChanged;
			// Replaced by OnBindingContextChanged whenever the form's context changes;
			// OnDetachingFrom uses the latest value.
			viewModel = bindable.BindingContext as OilViewModel;

			dataForm.AutoGeneratingDataFormItem += OnAutoGeneratingDataFormItem;

			dataForm.Validating += OnValidating;
			// OilFilter and AirFilter are shown with the data form's Bool editor rather than the
			// editor their types would otherwise get.
			dataForm.RegisterEditor("OilFilter", "Bool");
			dataForm.RegisterEditor("AirFilter", "Bool");
			base.OnAttachedTo(bindable);
		}

		void OnValidating(object sender, ValidatingEventArgs e)
		{
			// All three numeric fields share one rule: the value, turned to a string or null, must
			// pass Globals.IsNumeric, or the field is flagged with the shared alert message.
			if (e.PropertyName.Equals("Amount"))
			{
				if (!Globals.IsNumeric(e.Value?.ToString()))
				{
					e.IsValid = false;
					e.ErrorMessage = AppResources.AlertMsg;
				}
			}
			else if (e.PropertyName.Equals("Distance"))
			{
				if (!Globals.IsNumeric(e.Value?.ToString()))
				{
					e.IsValid = false;
					e.ErrorMessage = AppResources.AlertMsg;
				}
			}
			else if (e.PropertyName.Equals("Odometer"))
			{
				if (!Globals.IsNumeric(e.Value?.ToString()))
				{
					e.IsValid = false;
					e.ErrorMessage = AppResources.AlertMsg;
				}
			}
		}

		void OnBindingContextChanged(object sender, EventArgs e)
		{
			viewModel = dataForm.BindingContext as OilViewModel;
			viewModel.RefreshLayout = false;
			viewModel.IsVisible = true;
			// The flag is cleared after use, so only the first context change for a new entry
			// unlocks the form, hides delete, shows the add caption and swaps in the done icon.
			if (viewModel.IsNewContact)
			{
				dataForm.IsReadOnly = false;
				viewModel.IsVisibleDelete = false;
				contactLabel.Text = AppResources.AddOil;
				viewModel.IsNewContact = false;
				editAndDoneButton.Image = "done.png";
			}
		}

		void OnAutoGeneratingDataFormItem(object sender, AutoGeneratingDataFormItemEventArgs e)
		{
			if (e.DataFormItem != null)
			{
				if (e.DataFormItem.Name.Equals("Amount"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_oil.png");
					e.DataFormItem.PlaceHolderText = AppResources.Amount;
					(e.DataFormItem as DataFormTextItem).KeyBoard = Keyboard.Numeric;
				}
				else if (e.DataFormItem.Name.Equals("Odometer"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_odometer.png");
					// Odometer, Distance and both filters set their label as well as their
					// placeholder, so the caption is localized too.
					e.DataFormItem.LabelText = AppResources.Odometer;
					e.DataFormItem.PlaceHolderText = AppResources.Odometer;
					(e.DataFormItem as DataFormTextItem).KeyBoard = Keyboard.Numeric;
				}
				else if (e.DataFormItem.Name.Equals("Distance"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_distance.png");
					e.DataFormItem.LabelText = AppResources.Distance;
					e.DataFormItem.PlaceHolderText = AppResources.Distance;
					(e.DataFormItem as DataFormTextItem).KeyBoard = Keyboard.Numeric;
				}
				else if (e.DataFormItem.Name.Equals("AirFilter"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_airfilter.png");
					e.DataFormItem.PlaceHolderText = AppResources.AFilter;
					e.DataFormItem.LabelText = AppResources.AFilter;
				}
				else if (e.DataFormItem.Name.Equals("OilFilter"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_oilfilter.png");
					e.DataFormItem.PlaceHolderText = AppResources.OFilter;
					e.DataFormItem.LabelText = AppResources.OFilter;
				}
				else if (e.DataFormItem.Name.Equals("ServicePlace"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_serviceplace.png");
					e.DataFormItem.PlaceHolderText = AppResources.ServicePlace;
				}
				else if (e.DataFormItem.Name.Equals("Brand"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_brand.png");
					e.DataFormItem.PlaceHolderText = AppResources.Brand;
				}

				else if (e.DataFormItem.Name.Equals("Date"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_date.png");
					e.DataFormItem.PlaceHolderText = AppResources.Date;
					(e.DataFormItem as DataFormDateItem).Format = "MM/dd/yyyy";
				}

				else if (e.DataFormItem.Name.Equals("Note"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_note.png");
					e.DataFormItem.PlaceHolderText = AppResources.Note;
				}

				else if (e.DataFormItem.Name.Equals("ID"))
				{
					// ID, UserID and CarID are cancelled, so they keep their values on the model
					// but get no editor.
					e.Cancel = true;
				}

				else if (e.DataFormItem.Name.Equals("UserID"))
				{
					e.Cancel = true;
				}

				else if (e.DataFormItem.Name.Equals("CarID"))
				{
					e.Cancel = true;
				}

			}
			// Groups are kept fixed open so their fields cannot be hidden.
			if (e.DataFormGroupItem != null)
			{
				e.DataFormGroupItem.AllowExpandCollapse = false;
			}
		}

		protected override void OnDetachingFrom(OilDataForm bindable)
		{
			base.OnDetachingFrom(bindable);
			// Clearing IsEditOrAdd and restoring the edit caption return the shared view model and
			// page to their non-edit state.
			viewModel.IsEditOrAdd = false;

			contactLabel.Text = AppResources.EditOil;

			dataForm.AutoGeneratingDataFormItem -= OnAutoGeneratingDataFormItem;
			dataForm.BindingContextChanged -= OnBindingContextChanged;
			dataForm.Validating -= OnValidating;
		}
	}
}
