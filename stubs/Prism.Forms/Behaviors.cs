// Stands in for Prism.Forms 7.0 EventToCommandBehavior: runs a bound command when the named event of its view is raised.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        View _view;
        EventInfo _event;
        Delegate _handler;

        public string EventName { get; set; }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            // An EventName the view does not have leaves _event null, and the next line then
            // throws NullReferenceException. Prism checks for this and throws ArgumentException
            // naming the event.
            _event = bindable.GetType().GetRuntimeEvent(EventName);
            _handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEventRaised)).CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            _event.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object sender, EventArgs e) => BindingContext = _view.BindingContext;

        void OnEventRaised(object sender, EventArgs e)
        {
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }
    }
}
