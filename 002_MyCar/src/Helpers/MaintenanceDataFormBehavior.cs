/*
 * Sets up the maintenance record form on a MaintenanceDataForm page. On attach it finds the
 * SfDataForm and two buttons by name, installs a custom layout manager, and hooks three form
 * events. Field generation assigns icons, localized placeholders and numeric keyboards, and hides
 * the key fields. Validation rejects non-numeric Cost and Odometer entries. A binding context
 * change switches the form to add mode when the view model flags a new entry. Detaching clears the
 * edit flag, resets the header caption and unhooks the same three handlers.
 */
using System;
using MyCar.Languages;
using MyCar.ViewModels;
using MyCar.Views;
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;

namespace MyCar.Helpers
{
	public class MaintenanceDataFormBehavior : Behavior<MaintenanceDataForm>
	{

		SfDataForm dataForm;
		MaintenancePageViewModel viewModel;
		Button contactLabel;
		Button editAndDoneButton;


		protected override void OnAttachedTo(MaintenanceDataForm bindable)
		{
			// These names must match elements named in the page; the fields set here are used by
			// every handler below.
			this.dataForm = bindable.FindByName<SfDataForm>("dataForm");

			this.dataForm.LayoutManager = new DataFormLayoutManagerExt(this.dataForm);

			contactLabel = bindable.FindByName<Button>("maintenanceLabel");
			editAndDoneButton = bindable.FindByName<Button>("editButton");

			dataForm.BindingContextChanged += OnBindingContextChanged;
			// This first view model comes from the page, but OnBindingContextChanged replaces it
			// from the form's own context, and OnDetachingFrom uses whichever one was set last.
			viewModel = bindable.BindingContext as MaintenancePageViewModel;
			dataForm.AutoGeneratingDataFormItem += OnAutoGeneratingDataFormItem;
			dataForm.Validating += OnValidating;
			base.OnAttachedTo(bindable);
		}

		void OnValidating(object sender, ValidatingEventArgs e)
		{
			if (e.PropertyName.Equals("Cost"))
			{
				// The null-conditional passes a null string to Globals.IsNumeric when the field is
				// empty, and any value it rejects marks the field invalid with the shared alert
				// text.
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
			viewModel = dataForm.BindingContext as MaintenancePageViewModel;
			viewModel.RefreshLayout = false;
			viewModel.IsVisible = true;
			// IsNewContact is reset inside this branch, so add mode is applied once per new entry.
			// Add mode means an editable form, a hidden delete option, the add caption and the
			// done icon.
			if (viewModel.IsNewContact)
			{
				dataForm.IsReadOnly = false;
				viewModel.IsVisibleDelete = false;
				contactLabel.Text = AppResources.AddMaintenance;
				viewModel.IsNewContact = false;
				editAndDoneButton.Image = "done.png";
			}
		}

		void OnAutoGeneratingDataFormItem(object sender, AutoGeneratingDataFormItemEventArgs e)
		{
			if (e.DataFormItem != null)
			{
				if (e.DataFormItem.Name.Equals("Item"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_item.png");
					e.DataFormItem.PlaceHolderText = AppResources.Item;
				}
				else if (e.DataFormItem.Name.Equals("Odometer"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_odometer.png");
					e.DataFormItem.PlaceHolderText = AppResources.Odometer;
					(e.DataFormItem as DataFormTextItem).KeyBoard = Keyboard.Numeric;
				}
				else if (e.DataFormItem.Name.Equals("Distance"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_distance.png");
					e.DataFormItem.PlaceHolderText = AppResources.Distance2;
					(e.DataFormItem as DataFormTextItem).KeyBoard = Keyboard.Numeric;
				}
				else if (e.DataFormItem.Name.Equals("Cost"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_cost.png");
					e.DataFormItem.PlaceHolderText = AppResources.Cost;
					(e.DataFormItem as DataFormTextItem).KeyBoard = Keyboard.Numeric;
				}
				else if (e.DataFormItem.Name.Equals("ServicePlace"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_serviceplace.png");
					e.DataFormItem.PlaceHolderText = AppResources.ServicePlace;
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
					// Cancelling generation keeps ID, UserID and CarID values on the model but
					// gives them no editor on screen.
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
			// Group headers are kept expanded so no group of fields can be collapsed away.
			if (e.DataFormGroupItem != null)
			{
				e.DataFormGroupItem.AllowExpandCollapse = false;
			}
		}

		protected override void OnDetachingFrom(MaintenanceDataForm bindable)
		{
			base.OnDetachingFrom(bindable);

			// Restoring the edit caption means the next use of the page starts with the edit label
			// unless a new entry switches it to add again.
			viewModel.IsEditOrAdd = false;

			contactLabel.Text = AppResources.EditMaintenance;

			dataForm.AutoGeneratingDataFormItem -= OnAutoGeneratingDataFormItem;
			dataForm.BindingContextChanged -= OnBindingContextChanged;
			dataForm.Validating -= OnValidating;
		}
	}
}
