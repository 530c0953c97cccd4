/*
 * Configures the data form on a fuel entry page. On attach it finds the form and buttons by name,
 * installs the custom layout manager and source provider, and registers a picker for GasTypeStr.
 * On each binding context change it takes the GasViewModel, switches new entries into editable add
 * mode, and binds the selected entry. A GasType change sets viewModel.IsVisible, which field
 * generation reads to show or cancel GasTypeOther. Validation rejects Amount and PricePerLiter
 * values that Globals.IsNumeric does not accept.
 */
using System;
using System.ComponentModel;
using MyCar.Languages;
using MyCar.Models;
using MyCar.ViewModels;
using MyCar.Views;
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;

namespace MyCar.Helpers
{
    public class GasDataFormBehavior : Behavior<GasDataForm>
    {
        /// <summary>
        /// These are looked up by name in OnAttachedTo and used by the handlers below.
        /// </summary>
        SfDataForm dataForm;
        /// <summary>
        /// Taken from the page on attach and replaced on every binding context change of the form.
        /// </summary>
        GasViewModel viewModel;
        Button contactLabel;
        Button editAndDoneButton;

        protected override void OnAttachedTo(GasDataForm bindable)
        {
            dataForm = bindable.FindByName<SfDataForm>("dataForm");
            dataForm.LayoutManager = new DataFormLayoutManagerExt(dataForm);
            contactLabel = bindable.FindByName<Button>("gasLabel");
            editAndDoneButton = bindable.FindByName<Button>("editButton");
            // This is subscribed before the view model is read, so a later context change rebinds
            // the form to the new GasViewModel.
            dataForm.BindingContextChanged += OnBindingContextChanged;
            viewModel = bindable.BindingContext as GasViewModel;
            dataForm.AutoGeneratingDataFormItem += OnAutoGeneratingDataFormItem;
            dataForm.Validating += OnValidating;
            dataForm.SourceProvider = new SourceProviderExt();
            // The field generation code casts GasTypeStr to DataFormPickerItem, so this picker
            // registration must stay in step with that cast.
            dataForm.RegisterEditor("GasTypeStr", "Picker");
            base.OnAttachedTo(bindable);
        }

        /// <summary>
        /// Reacts only to notifications named GasType. It sets IsVisible from whether GasType
        /// equals "9", then asks the form to update the GasTypeOther editor. Both branches call
        /// UpdateEditor; only the flag differs.
        /// </summary>
        void SelectedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GasType")
            {
                if ((sender as GasModel).GasType == "9")
                {
                    viewModel.IsVisible = true;
                    dataForm.UpdateEditor("GasTypeOther");

                }
                else
                {
                    viewModel.IsVisible = false;
                    dataForm.UpdateEditor("GasTypeOther");
                }
            }
        }

        /// <summary>
        /// Checks only Amount and PricePerLiter. Values that pass leave e.IsValid untouched, and
        /// other fields are not checked here.
        /// </summary>
        void OnValidating(object sender, ValidatingEventArgs e)
        {
            if (e.PropertyName == "Amount")
            {
                // A null value reaches IsNumeric as a null string, so Globals.IsNumeric decides
                // how empty input is treated.
                bool isadjust = Globals.IsNumeric(e.Value?.ToString());

                if (isadjust==false)
                {
                    // The invalid result and the shared alert message are set together, so the
                    // form can show the error on the field.
                    e.IsValid = false;
                    e.ErrorMessage = AppResources.AlertMsg;
                }
            }
            else if (e.PropertyName == "PricePerLiter")
            {
                bool isadjust = Globals.IsNumeric(e.Value?.ToString());
                if (isadjust == false)
                {
                    e.IsValid = false;
                    e.ErrorMessage = AppResources.AlertMsg;
                }
            }
        }

        /// <summary>
        /// Runs whenever the form's context changes and expects a GasViewModel.
        /// </summary>
        void OnBindingContextChanged(object sender, EventArgs e)
        {
            viewModel = dataForm.BindingContext as GasViewModel;
            viewModel.RefreshLayout = false;

            // Only new entries open writable. The delete control is hidden, the title and button
            // switch to add mode, and the flag is cleared so this setup runs once per new entry.
            if (viewModel.IsNewContact)
            {
                //change form to editable only for new contact
                dataForm.IsReadOnly = false;
                viewModel.IsVisibleDelete = false;
                contactLabel.Text = AppResources.AddGas;
                viewModel.IsNewContact = false;
                editAndDoneButton.Image = (FileImageSource)"done.png";
            }
            // This is subscribed before DataObject is set, so GasType changes reach
            // SelectedItem_PropertyChanged.
            viewModel.SelectedItem.PropertyChanged += SelectedItem_PropertyChanged;
            dataForm.DataObject = viewModel.SelectedItem;
        }

        /// <summary>
        /// Sets icon, placeholder and keyboard per field by property name. GasType, ID, UserID and
        /// CarID are cancelled so they never show as fields.
        /// </summary>
        void OnAutoGeneratingDataFormItem(object sender, AutoGeneratingDataFormItemEventArgs e)
        {
            if (e.DataFormItem != null)
            {
                if (e.DataFormItem.Name == "GasTypeStr")
                {
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_gas.png");
                    (e.DataFormItem as DataFormPickerItem).Title = "Gas Type";
                    e.DataFormItem.PlaceHolderText = AppResources.GasTypeStr;
                }
                else if (e.DataFormItem.Name == "GasType")
                {
                    e.Cancel = true;
                }
                else if (e.DataFormItem.Name == "GasTypeOther")
                {
                    // GasTypeOther appears only while IsVisible is set; otherwise the field is
                    // cancelled. For a new entry, the flag's current value in the view model
                    // decides whether the field shows.
                    if (viewModel.IsVisible)
                    {
                        e.DataFormItem.ImageSource = ImageSource.FromFile("ic_gas.png");
                        e.DataFormItem.PlaceHolderText = AppResources.Other;
                        // Setting Cancel to false explicitly keeps the field when the flag is on.
                        e.Cancel = false;
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }

                else if (e.DataFormItem.Name == "Amount")
                {
                    // Amount, PricePerLiter and Odometer use a numeric keyboard. OnValidating
                    // checks only Amount and PricePerLiter.
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_amount.png");
                    e.DataFormItem.PlaceHolderText = AppResources.Amount;
                    (e.DataFormItem as DataFormTextItem).KeyBoard = Keyboard.Numeric;
                }
                else if (e.DataFormItem.Name == "PricePerLiter")
                {
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_cost.png");
                    e.DataFormItem.PlaceHolderText = AppResources.PricePerLiter;
                    (e.DataFormItem as DataFormTextItem).KeyBoard = Keyboard.Numeric;
                }
                else if (e.DataFormItem.Name == "Odometer")
                {
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_odometer.png");
                    e.DataFormItem.LabelText = AppResources.Odometer;
                    e.DataFormItem.PlaceHolderText = AppResources.Odometer;
                    (e.DataFormItem as DataFormTextItem).KeyBoard = Keyboard.Numeric;
                }
                else if (e.DataFormItem.Name == "Station")
                {
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_station.png");
                    e.DataFormItem.PlaceHolderText = AppResources.Station;
                }
                else if (e.DataFormItem.Name == "Date")
                {
                    // The date shows month first: two-digit month and day, then a four-digit year.
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_date.png");
                    e.DataFormItem.PlaceHolderText = AppResources.Date;
                    (e.DataFormItem as DataFormDateItem).Format = "MM/dd/yyyy";
                }
                else if (e.DataFormItem.Name == "Note")
                {
                    e.DataFormItem.ImageSource = ImageSource.FromFile("ic_note.png");
                    e.DataFormItem.PlaceHolderText = AppResources.Note;
                }
                else if (e.DataFormItem.Name == "ID")
                {
                    e.Cancel = true;
                }
                else if (e.DataFormItem.Name == "UserID")
                {
                    e.Cancel = true;
                }
                else if (e.DataFormItem.Name == "CarID")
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
        /// Clears the edit flag, restores the edit wording on the title, and unsubscribes the three
        /// form events wired on attach.
        /// </summary>
        protected override void OnDetachingFrom(GasDataForm bindable)
        {
            base.OnDetachingFrom(bindable);
            viewModel.IsEditOrAdd = false;
            contactLabel.Text = AppResources.EditGas;
            dataForm.AutoGeneratingDataFormItem -= OnAutoGeneratingDataFormItem;
            dataForm.BindingContextChanged -= OnBindingContextChanged;
            dataForm.Validating -= OnValidating;
        }
    }
}
