// Stands in for Prism.Core/Prism.Forms 7.0 MVVM: BindableBase, DelegateCommand and the view-model locator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref storage, value, propertyName)) return false;
            onChanged?.Invoke();
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false, propertyChanged: OnAutowireViewModelChanged);

        public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

        static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool)newValue)
                ViewModelLocationProvider.AutoWireViewModelChanged(bindable, (view, viewModel) => ((BindableObject)view).BindingContext = viewModel);
        }
    }

    public static class ViewModelLocationProvider
    {
        static readonly Dictionary<Type, Type> _registrations = new Dictionary<Type, Type>();
        static Func<object, Type, object> _factory = (view, type) => Activator.CreateInstance(type);

        public static void SetDefaultViewModelFactory(Func<object, Type, object> factory) => _factory = factory;

        public static void Register<TView, TViewModel>() => _registrations[typeof(TView)] = typeof(TViewModel);

        // Registered view model first, else the convention MyCar.Views.X -> MyCar.ViewModels.XViewModel; none found, nothing set.
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            var viewType = view.GetType();
            if (!_registrations.TryGetValue(viewType, out var viewModelType))
            {
                var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
                viewModelType = viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
            }
            if (viewModelType != null)
                setDataContext(view, _factory(view, viewModelType));
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action _execute;
        public DelegateCommand(Action executeMethod) => _execute = executeMethod;
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// This always returns true and CanExecuteChanged is never raised. Prism's DelegateCommand
        /// accepts an optional canExecute function and offers RaiseCanExecuteChanged and
        /// ObservesProperty.
        /// </summary>
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _execute();
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        /// <summary>
        /// Any T is accepted here. Prism's DelegateCommand&lt;T&gt; constructor throws
        /// InvalidCastException when T is a non-nullable value type.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod) => _execute = executeMethod;
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _execute((T)parameter);
    }
}
