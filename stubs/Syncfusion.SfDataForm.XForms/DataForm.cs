// Stands in for Syncfusion.SfDataForm.XForms: SfDataForm makes one item per property of its data object and validates them.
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
        public DataFormItems DataFormItems { get; } = new DataFormItems();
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
            propertyChanged: (bindable, oldValue, newValue) => ((SfDataForm)bindable).GenerateItems());
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(SfDataForm), false);

        readonly Dictionary<string, string> _editors = new Dictionary<string, string>();

        public SfDataForm() => SyncfusionLicenseProvider.ValidateLicense();

        public object DataObject { get => GetValue(DataObjectProperty); set => SetValue(DataObjectProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public DataFormLayoutManager LayoutManager { get; set; }
        public SourceProvider SourceProvider { get; set; }
        public DataFormItemManager ItemManager { get; } = new DataFormItemManager();

        public event EventHandler<AutoGeneratingDataFormItemEventArgs> AutoGeneratingDataFormItem;
        public event EventHandler<ValidatingEventArgs> Validating;

        public void RegisterEditor(string propertyName, string editor) => _editors[propertyName] = editor;

        public void UpdateEditor(string propertyName) => GenerateItems();

        public void RefreshLayout(bool refresh) => GenerateItems();

        // Editors write to the data object as they change, so nothing is held back to commit.
        public void Commit()
        {
        }

        public bool Validate()
        {
            var valid = true;
            foreach (var item in ItemManager.DataFormItems.OfType<DataFormItem>())
            {
                var property = DataObject.GetType().GetProperty(item.Name);
                var value = property.GetValue(DataObject);
                var failed = property.GetCustomAttributes<ValidationAttribute>().FirstOrDefault(rule => !rule.IsValid(value));
                var args = new ValidatingEventArgs(item.Name, value, failed == null, failed?.FormatErrorMessage(item.Name));
                Validating?.Invoke(this, args);
                valid &= args.IsValid;
            }
            return valid;
        }

        void GenerateItems()
        {
            ItemManager.DataFormItems.Clear();
            if (DataObject == null) return;
            foreach (var property in DataObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var display = property.GetCustomAttribute<DisplayAttribute>();
                if (display != null && !display.AutoGenerateField) continue;
                var item = CreateItem(property);
                item.Name = property.Name;
                item.LabelText = property.Name;
                item.PlaceHolderText = display?.Prompt;
                var args = new AutoGeneratingDataFormItemEventArgs(item);
                AutoGeneratingDataFormItem?.Invoke(this, args);
                if (!args.Cancel)
                    ItemManager.DataFormItems.Add(item);
            }
        }

        // A registered editor wins; otherwise the property's type and DataType pick it.
        DataFormItem CreateItem(PropertyInfo property)
        {
            _editors.TryGetValue(property.Name, out var editor);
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
            return new DataFormTextItem { Editor = dataType == DataType.MultilineText ? "MultilineText" : "Text" };
        }
    }
}

namespace Syncfusion.XForms.DataForm.Editors
{
    static class EditorNames
    {
    }
}
