/*
 * Attached directly to an SfDataForm, this gives the user profile fields their icons and localized
 * placeholders, hides ID and UserID, and keeps groups expanded. Only the auto-generation handler
 * does any work. The validation and binding context handlers are subscribed and unsubscribed with
 * it but have empty bodies.
 */
using System;
using MyCar.Languages;
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;

namespace MyCar.Helpers
{
	public class UserInfoDataFormBehavior : Behavior<SfDataForm>
	{
		SfDataForm dataForm;
		protected override void OnAttachedTo(SfDataForm bindable)
		{
			// The form is stored so that OnDetachingFrom can unhook the handlers added here.
			dataForm = bindable;
			dataForm.AutoGeneratingDataFormItem += OnAutoGeneratingDataFormItem;
			dataForm.BindingContextChanged += OnBindingContextChanged;

			dataForm.Validating += OnValidating;

			base.OnAttachedTo(bindable);
		}

		void OnValidating(object sender, ValidatingEventArgs e)
		{
		}

		void OnBindingContextChanged(object sender, EventArgs e)
		{

		}

		void OnAutoGeneratingDataFormItem(object sender, AutoGeneratingDataFormItemEventArgs e)
		{

			if (e.DataFormItem != null)
			{
				// Fields with names not listed here keep the data form's default editor, with no
				// icon or placeholder.
				if (e.DataFormItem.Name.Equals("FullName"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_name.png");
					e.DataFormItem.PlaceHolderText = AppResources.FullName;
				}
				else if (e.DataFormItem.Name.Equals("Address"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_address.png");
					e.DataFormItem.PlaceHolderText = AppResources.Address;
				}
				else if (e.DataFormItem.Name.Equals("Phone"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_phone.png");
					e.DataFormItem.PlaceHolderText = AppResources.Phone;
				}

				else if (e.DataFormItem.Name.Equals("Country"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_country.png");
					e.DataFormItem.PlaceHolderText = AppResources.Country;
				}

				else if (e.DataFormItem.Name.Equals("City"))
				{
					e.DataFormItem.ImageSource = ImageSource.FromFile("ic_city.png");
					e.DataFormItem.PlaceHolderText = AppResources.City;
				}

				else if (e.DataFormItem.Name.Equals("ID"))
				{
					// Cancelling keeps the ID and UserID values on the model but leaves them out
					// of the visible form.
					e.Cancel = true;
				}

				else if (e.DataFormItem.Name.Equals("UserID"))
				{
					e.Cancel = true;
				}
			}
			if (e.DataFormGroupItem != null)
			{
				// Groups cannot be collapsed, so all profile fields stay in view.
				e.DataFormGroupItem.AllowExpandCollapse = false;
			}
		}

		protected override void OnDetachingFrom(SfDataForm bindable)
		{
			base.OnDetachingFrom(bindable);

			// Each handler added in OnAttachedTo is removed here, so the form no longer calls into
			// this behavior.
			dataForm.AutoGeneratingDataFormItem -= OnAutoGeneratingDataFormItem;
			dataForm.BindingContextChanged -= OnBindingContextChanged;
			dataForm.Validating -= OnValidating;
		}
	}
}
