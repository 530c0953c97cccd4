/*
 * Sets up the reminder form on a RepeatDataForm page. On attach it finds the SfDataForm and two
 * buttons by name, installs a custom layout manager and source provider, registers a Picker editor
 * for RepeatTypeStr and a Switch editor for IsRepeatBool, and hooks three form events. Field
 * generation hides RepeatType and IsRepeat and shows their string and bool counterparts. A binding
 * context change applies add mode for a new entry, and detaching undoes the edit state and
 * handlers.
 */
using System;
using Xamarin.Forms;
using Syncfusion.XForms.DataForm;
using MyCar.ViewModels;
using MyCar.Views;
using MyCar.Languages;

namespace MyCar.Helpers
{
	public class RepeatDataFormBehavior : Behavior<RepeatDataForm>
	{
		SfDataForm dataForm;
		RepeatPageViewModel viewModel;
		Button contactLabel;
		Button editAndDoneButton;

		protected override void OnAttachedTo(RepeatDataForm bindable)
		{
			this.dataForm = bindable.FindByName<SfDataForm>("dataForm");

			this.dataForm.LayoutManager = new DataFormLayoutManagerExt(this.dataForm);

			contactLabel = bindable.FindByName<Button>("repeatLabel");
			editAndDoneButton = bindable.FindByName<Button>("editButton");

			dataForm.BindingContextChanged += OnBindingContextChanged;
			viewModel = bindable.BindingContext as RepeatPageViewModel;
			dataForm.AutoGeneratingDataFormItem += OnAutoGeneratingDataFormItem;
			dataForm.Validating += OnValidating;
			// The data form asks its SourceProvider for the item lists of picker fields, which
			// pairs with the Picker editor registered for RepeatTypeStr.
			dataForm.SourceProvider = new SourceProviderExt();
			dataForm.RegisterEditor("RepeatTypeStr", "Picker");
			dataForm.RegisterEditor("IsRepeatBool", "Switch");
			base.OnAttachedTo(bindable);
		}

		/// <summary>
		/// The body is empty, so every value passes validation on this form.
		/// </summary>
		void OnValidating(object sender, ValidatingEventArgs e)
		{

		}

		void OnBindingContextChanged(object sender, EventArgs e)
		{
			viewModel = dataForm.BindingContext as RepeatPageViewModel;
			viewModel.RefreshLayout = false;
			viewModel.IsVisible = true;
			// IsNewContact is cleared here, so add mode (editable, no delete, add caption, done
			// icon) is applied once for each new entry.
			if (viewModel.IsNewContact)
			{
				dataForm.IsReadOnly = false;
				viewModel.IsVisibleDelete = false;
				contactLabel.Text = AppResources.AddRepeat;
				viewModel.IsNewContact = false;
				editAndDoneButton.Image = "done.png";
			}
		}

		void OnAutoGeneratingDataFormItem(object sender, AutoGeneratingDataFormItemEventArgs e)
		{
			if (e.DataFormItem != null)
			{
				if (e.DataFormItem.Name.Equals("Name"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_repeat.png");
					e.DataFormItem.PlaceHolderText = AppResources.Name;
				}
				else if (e.DataFormItem.Name.Equals("RepeatType"))
				{
					// RepeatType gets no editor; the user edits it through RepeatTypeStr, which is
					// shown with the registered picker.
					e.Cancel = true;
				}
				else if (e.DataFormItem.Name.Equals("RepeatTypeStr"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_brand.png");
					e.DataFormItem.PlaceHolderText = AppResources.RepeatTypeStr;
				}
				else if (e.DataFormItem.Name.Equals("Date"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_date.png");
					e.DataFormItem.PlaceHolderText = AppResources.Date;
					(e.DataFormItem as DataFormDateItem).Format = "MM/dd/yyyy";
				}
				else if (e.DataFormItem.Name.Equals("IsRepeat"))
				{
					// IsRepeat is hidden in the same way, and its IsRepeatBool counterpart is
					// shown with the registered Switch under the Active label.
					e.Cancel = true;
				}
				else if (e.DataFormItem.Name.Equals("IsRepeatBool"))
				{
					e.DataFormItem.LabelText = AppResources.Active;
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_repeat.png");
				}
				else if (e.DataFormItem.Name.Equals("Note"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_note.png");
					e.DataFormItem.PlaceHolderText = AppResources.Note;
				}

				else if (e.DataFormItem.Name.Equals("Time"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_time.png");
					e.DataFormItem.PlaceHolderText = AppResources.Time;
				}
				else if (e.DataFormItem.Name.Equals("ID"))
				{
					// ID, UserID and CarID keep their model values but get no editor.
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
			if (e.DataFormGroupItem != null)
			{
				e.DataFormGroupItem.AllowExpandCollapse = false;
			}
		}

		protected override void OnDetachingFrom(RepeatDataForm bindable)
		{
			base.OnDetachingFrom(bindable);

			// Clearing the edit flag and restoring the edit caption leave the shared view model
			// and page ready for a later edit.
			viewModel.IsEditOrAdd = false;

			contactLabel.Text = AppResources.EditRepeat;

			dataForm.AutoGeneratingDataFormItem -= OnAutoGeneratingDataFormItem;
			dataForm.BindingContextChanged -= OnBindingContextChanged;
			dataForm.Validating -= OnValidating;
		}
	}
}
