// Stands in for Syncfusion.SfDataForm.XForms: SfDataForm makes one editor item per property of its data object, commits the editors' values and validates them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.XForms.DataForm
{
    public class DataFormItemBase
    {
    }

    public class DataFormItem : DataFormItemBase
    {
        public string Name { get; internal set; }
        public string Editor { get; internal set; }
        public bool ShowLabel { get; set; } = true;
        public ImageSource ImageSource { get; set; }
        public string PlaceHolderText { get; set; }
        public string LabelText { get; set; }
        // The validation message the form shows under the editor, null while the value is valid.
        public string ErrorMessage { get; internal set; }
    }
    public class DataFormTextItem : DataFormItem
    {
        public Keyboard KeyBoard { get; set; } = Keyboard.Default;
    }

    public class DataFormDateItem : DataFormItem
    {
        public string Format { get; set; }
    }

    public class DataFormPickerItem : DataFormItem
    {
        public string Title { get; set; }
        public IEnumerable ItemsSource { get; set; }
    }

    public class DataFormDropDownItem : DataFormItem
    {
        public IEnumerable ItemsSource { get; set; }
    }

    public class DataFormGroupItem : DataFormItemBase
    {
        public string GroupName { get; set; }
        public bool AllowExpandCollapse { get; set; } = true;
    }

    public class DataFormItems : List<DataFormItemBase>
    {
        public DataFormItem this[string name] => this.OfType<DataFormItem>().FirstOrDefault(item => item.Name == name);
    }

    public class DataFormItemManager
    {
        readonly SfDataForm form;
        DataFormItems items;
        internal DataFormItemManager(SfDataForm form) => this.form = form;

        // The items are made when the form is first laid out after its data object (or layout) changes.
        public DataFormItems DataFormItems => items ??= form.GenerateItems(null);

        internal void Refresh(DataFormItems made) => items = made;

        public object GetValue(DataFormItem item) => form.DataObject.GetType().GetProperty(item.Name).GetValue(form.DataObject);

        public void SetValue(DataFormItem item, object value) => form.DataObject.GetType().GetProperty(item.Name).SetValue(form.DataObject, value);
    }

    public class DataFormLayoutManager
    {
        public DataFormLayoutManager(SfDataForm dataForm) => DataForm = dataForm;
        public SfDataForm DataForm { get; }
    }

    public abstract class SourceProvider
    {
        public abstract IList GetSource(string sourceName);
    }

    public class AutoGeneratingDataFormItemEventArgs : EventArgs
    {
        public AutoGeneratingDataFormItemEventArgs(DataFormItem item) => DataFormItem = item;
        public DataFormItem DataFormItem { get; }
        public DataFormGroupItem DataFormGroupItem { get; }
        public bool Cancel { get; set; }
    }

    public class ValidatingEventArgs : EventArgs
    {
        public ValidatingEventArgs(string propertyName, object value, bool isValid, string errorMessage)
        {
            PropertyName = propertyName;
            Value = value;
            IsValid = isValid;
            ErrorMessage = errorMessage;
        }

        public string PropertyName { get; }
        public object Value { get; }
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class SfDataForm : View
    {
        public static readonly BindableProperty DataObjectProperty = BindableProperty.Create(nameof(DataObject), typeof(object), typeof(SfDataForm),
            propertyChanged: (bindable, oldValue, newValue) => ((SfDataForm)bindable).RefreshLayout(false));
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(SfDataForm), false);

        readonly Dictionary<string, string> editors = new Dictionary<string, string>();
        readonly Dictionary<DataFormItem, object> edits = new Dictionary<DataFormItem, object>();

        public SfDataForm()
        {
            SyncfusionLicenseProvider.ValidateLicense();
            ItemManager = new DataFormItemManager(this);
        }

        public object DataObject { get => GetValue(DataObjectProperty); set => SetValue(DataObjectProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public DataFormLayoutManager LayoutManager { get; set; }
        public SourceProvider SourceProvider { get; set; }
        public DataFormItemManager ItemManager { get; }

        public event EventHandler<AutoGeneratingDataFormItemEventArgs> AutoGeneratingDataFormItem;
        public event EventHandler<ValidatingEventArgs> Validating;

        public void RegisterEditor(string propertyName, string editor) => editors[propertyName] = editor;

        // Makes the one property's item anew (raising AutoGeneratingDataFormItem), where the property stands.
        public void UpdateEditor(string propertyName) => ItemManager.Refresh(GenerateItems(propertyName));

        public void RefreshLayout(bool refresh)
        {
            edits.Clear();
            ItemManager.Refresh(null);
        }

        // What an editor does when its value is changed and it loses focus (the default LostFocus commit and
        // validation modes): it holds the value, commits it and validates the property.
        public void OnEditorValueChanged(DataFormItem item, object value)
        {
            edits[item] = value;
            Commit();
            Validate(item.Name);
        }

        // Writes the values the editors hold to the data object.
        public void Commit()
        {
            foreach (var edit in edits)
                ItemManager.SetValue(edit.Key, edit.Value);
            edits.Clear();
        }

        public bool Validate() => ItemManager.DataFormItems.OfType<DataFormItem>().Select(item => Validate(item.Name)).ToList().All(valid => valid);

        // The property's first failing rule gives the message (from the resources where the rule names them); Validating may overrule it.
        public bool Validate(string propertyName)
        {
            var item = ItemManager.DataFormItems[propertyName];
            if (item == null) return true;
            var value = ItemManager.GetValue(item);
            var failed = DataObject.GetType().GetProperty(propertyName).GetCustomAttributes<ValidationAttribute>().FirstOrDefault(rule => !rule.IsValid(value));
            var args = new ValidatingEventArgs(propertyName, value, failed == null, failed?.FormatErrorMessage(propertyName));
            Validating?.Invoke(this, args);
            item.ErrorMessage = args.IsValid ? null : args.ErrorMessage;
            return args.IsValid;
        }

        // One item per public property of the data object, in their order, unless its Display attribute or the
        // AutoGeneratingDataFormItem handler leaves it out; with only, just that property's item is made again.
        internal DataFormItems GenerateItems(string only)
        {
            var items = new DataFormItems();
            if (DataObject == null) return items;
            var old = only == null ? null : ItemManager.DataFormItems;
            foreach (var property in DataObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (only != null && property.Name != only)
                {
                    if (old[property.Name] != null) items.Add(old[property.Name]);
                    continue;
                }
                var display = property.GetCustomAttribute<DisplayAttribute>();
                if (display != null && !display.AutoGenerateField) continue;
                var item = CreateItem(property);
                item.Name = property.Name;
                item.LabelText = property.Name;
                item.PlaceHolderText = display?.Prompt;
                var args = new AutoGeneratingDataFormItemEventArgs(item);
                AutoGeneratingDataFormItem?.Invoke(this, args);
                if (!args.Cancel)
                    items.Add(item);
            }
            return items;
        }

        // A registered editor wins (Picker and DropDown take their lists from the SourceProvider); otherwise the
        // property's type and DataType pick it.
        DataFormItem CreateItem(PropertyInfo property)
        {
            editors.TryGetValue(property.Name, out var editor);
            var dataType = property.GetCustomAttribute<DataTypeAttribute>()?.DataType;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (editor == "Picker")
                return new DataFormPickerItem { Editor = editor, ItemsSource = SourceProvider?.GetSource(property.Name) };
            if (editor == "DropDown")
                return new DataFormDropDownItem { Editor = editor, ItemsSource = SourceProvider?.GetSource(property.Name) };
            if (editor != null)
                return new DataFormItem { Editor = editor };
            if (type == typeof(bool))
                return new DataFormItem { Editor = "Bool" };
            if (type == typeof(DateTime))
                return dataType == DataType.Time ? new DataFormItem { Editor = "Time" } : new DataFormDateItem { Editor = "Date" };
            return new DataFormTextItem { Editor = dataType == DataType.MultilineText ? "MultilineText" : "Text",
                KeyBoard = dataType == DataType.PhoneNumber ? Keyboard.Telephone : Keyboard.Default };
        }
    }
}

namespace Syncfusion.XForms.DataForm.Editors
{
    static class EditorNames
    {
    }
}
