/*
 * Configures the data form on a car edit page. On attach it looks up the form and its buttons by
 * name, installs a custom layout manager and source provider, and registers a picker for Brand and
 * drop-downs for Model and Color. Each time the form's binding context changes, it takes the
 * CarViewModel, switches new entries into an editable add mode, and binds the selected car to the
 * form. Field generation sets icons, labels and placeholders, and hides CarImage, ID and UserID. A
 * Brand change reloads the Model choices from CarService.
 */
using System;
using MyCar.Languages;
using MyCar.Models;
using MyCar.Services;
using MyCar.ViewModels;
using MyCar.Views;
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;

namespace MyCar.Helpers
{
    public class CarDataFormBehavior : Behavior<CarDataForm>
    {
        /// <summary>
        /// These are looked up by name in OnAttachedTo and used by the handlers below.
        /// </summary>
        SfDataForm dataForm;
        /// <summary>
        /// Set on attach from the page's binding context, then replaced on every binding context
        /// change of the form.
        /// </summary>
        CarViewModel viewModel;
        Button contactLabel;
        Button editAndDoneButton;

        protected override void OnAttachedTo(CarDataForm bindable)
        {
            dataForm = bindable.FindByName<SfDataForm>("dataForm");
            dataForm.LayoutManager = new DataFormLayoutManagerExt(dataForm);
            contactLabel = bindable.FindByName<Button>("carLabel");
            editAndDoneButton = bindable.FindByName<Button>("editButton");
            // This is subscribed before the view model is read, so a later context change replaces
            // the view model and rebinds the form.
            dataForm.BindingContextChanged += OnBindingContextChanged;
            viewModel = bindable.BindingContext as CarViewModel;
            dataForm.AutoGeneratingDataFormItem += OnAutoGeneratingDataFormItem;
            dataForm.Validating += OnValidating;
            base.OnAttachedTo(bindable);
            dataForm.SourceProvider = new SourceProviderExt();
            // The field generation code casts Brand to DataFormPickerItem and Model and Color to
            // DataFormDropDownItem, so these editor names must match those casts.
            dataForm.RegisterEditor("Brand", "Picker");
            dataForm.RegisterEditor("Model", "DropDown");
            dataForm.RegisterEditor("Color", "DropDown");
        }

        void OnValidating(object sender, ValidatingEventArgs e)
        {
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Reads the new context, which is expected to be a CarViewModel.
            viewModel = dataForm.BindingContext as CarViewModel;
            viewModel.RefreshLayout = false;

            // Only a new car opens in editable add mode: the form becomes writable, the title and
            // button change, and IsVisible is cleared.
            if (viewModel.IsNewContact)
            {
                //change form to editable only for new contact
                dataForm.IsReadOnly = false;
                viewModel.IsVisible = false;
                contactLabel.Text = AppResources.AddCar;
                // Clearing the flag means this setup runs once per new car, not on every later
                // context change.
                viewModel.IsNewContact = false;
                editAndDoneButton.Image = (FileImageSource)"done.png";
            }
            // This is subscribed before DataObject is set, so Brand edits made in the form reach
            // SelectedItem_PropertyChanged.
            viewModel.SelectedItem.PropertyChanged += SelectedItem_PropertyChanged;
            dataForm.DataObject = viewModel.SelectedItem;
        }

        /// <summary>
        /// One service instance serves both places that load model lists.
        /// </summary>
        CarService carService = new CarService();

        /// <summary>
        /// Reacts only to Brand changes. It replaces the items of the already generated Model
        /// drop-down with the models the service returns for the new brand, for example after a
        /// brand is picked.
        /// </summary>
        async void SelectedItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Brand")
            {
                // Looks up the existing Model item by its property name.
                DataFormItem dataFormItem = dataForm.ItemManager.DataFormItems["Model"];
                CarModel model = sender as CarModel;
                var drowdownItem = dataFormItem as DataFormDropDownItem;
                var lst = await carService.GetCarsModelsAsync(model.Brand);
                drowdownItem.ItemsSource = lst;
            }
        }

        /// <summary>
        /// The handler is async only for the Model branch. Everything set before the await takes
        /// effect while the form is still generating the item, and the list is filled in after it.
        /// </summary>
        async void OnAutoGeneratingDataFormItem(object sender, AutoGeneratingDataFormItemEventArgs e)
        {
            if (e.DataFormItem != null)
            {
                if (e.DataFormItem.Name == "Name")
                {
                    e.DataFormItem.ShowLabel = true;
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_car.png");
                    e.DataFormItem.PlaceHolderText = AppResources.Name;
                }
                else if (e.DataFormItem.Name == "Model")
                {
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_model.png");
                    (e.DataFormItem as DataFormDropDownItem).LabelText = AppResources.Model;
                    (e.DataFormItem as DataFormDropDownItem).PlaceHolderText = AppResources.Model;
                    var drowdownItem = e.DataFormItem as DataFormDropDownItem;
                    // This uses the brand of the currently selected car, so an existing car opens
                    // with the models of its own brand.
                    var lst = await carService.GetCarsModelsAsync(viewModel.SelectedItem.Brand);
                    drowdownItem.ItemsSource = lst;
                }
                else if (e.DataFormItem.Name == "Engine")
                {
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_engine.png");
                    e.DataFormItem.PlaceHolderText = AppResources.Engine;
                }
                else if (e.DataFormItem.Name == "Color")
                {
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_color.png");
                    (e.DataFormItem as DataFormDropDownItem).LabelText = AppResources.Color;
                    (e.DataFormItem as DataFormDropDownItem).PlaceHolderText = AppResources.Color;
                    e.DataFormItem.PlaceHolderText = AppResources.Color;
                }
                else if (e.DataFormItem.Name == "Brand")
                {
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_brand.png");
                    (e.DataFormItem as DataFormPickerItem).Title = AppResources.Brand;
                    e.DataFormItem.PlaceHolderText = AppResources.Brand;
                }
                else if (e.DataFormItem.Name == "CarImage")
                {
                    // Cancelling a field keeps that property out of the form; CarImage, ID and
                    // UserID are not edited here.
                    e.Cancel = true;
                }
                else if (e.DataFormItem.Name == "ID")
                {
                    e.Cancel = true;
                }
                else if (e.DataFormItem.Name == "UserID")
                {
                    e.Cancel = true;
                }
            }

            if (e.DataFormGroupItem != null)
            {
                // Group headers are kept fixed open.
                e.DataFormGroupItem.AllowExpandCollapse = false;
            }
        }

        /// <summary>
        /// Resets the view model's edit flag and the title text back to the edit wording, then
        /// unsubscribes the form events wired in OnAttachedTo.
        /// </summary>
        protected override void OnDetachingFrom(CarDataForm bindable)
        {
            base.OnDetachingFrom(bindable);
            viewModel.IsEditOrAdd = false;
            contactLabel.Text = AppResources.EditCar;
            dataForm.AutoGeneratingDataFormItem -= OnAutoGeneratingDataFormItem;
            dataForm.BindingContextChanged -= OnBindingContextChanged;
            dataForm.Validating -= OnValidating;
        }
    }
}
