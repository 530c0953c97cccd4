// Stands in for Syncfusion.Buttons.XForms: SfRadioButton, checked one at a time among its siblings, raising StateChanged.
using System;
using System.Linq;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// Here only sibling buttons that share the parent layout are unchecked. The real control can
    /// also group buttons across layouts by a group key.
    /// </summary>
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked) => IsChecked = isChecked;
        public bool? IsChecked { get; }
    }

    public class SfRadioButton : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton));
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(SfRadioButton), false,
            propertyChanged: (bindable, oldValue, newValue) => ((SfRadioButton)bindable).OnCheckedChanged((bool)newValue));

        public SfRadioButton() => SyncfusionLicenseProvider.ValidateLicense();

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        void OnCheckedChanged(bool isChecked)
        {
            if (isChecked && Parent is Layout<View> layout)
                foreach (var sibling in layout.Children.OfType<SfRadioButton>().Where(button => button != this))
                    sibling.IsChecked = false;
            StateChanged?.Invoke(this, new StateChangedEventArgs(isChecked));
        }
    }
}
