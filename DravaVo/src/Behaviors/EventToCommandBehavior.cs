using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using VelvaRia;
using Xamarin.Forms;

namespace DravaVo.Behaviors
{
    /// <summary>
    /// Runs Command when the element raises the event named EventName. The command gets what
    /// EventParameterConverter makes of the sender, or the event args when no converter is set. Bindings
    /// resolve against the element's BindingContext.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventParameterConverterProperty =
            BindableProperty.Create(nameof(EventParameterConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        private View _associatedObject;
        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public IValueConverter EventParameterConverter
        {
            get => (IValueConverter)GetValue(EventParameterConverterProperty);
            set => SetValue(EventParameterConverterProperty, value);
        }

        /// <summary>
        /// Any failure in here is only tracked, so the behavior stays attached but never runs
        /// Command. This covers an unknown or null EventName.
        /// </summary>
        protected override void OnAttachedTo(View bindable)
        {
            string tag = $"{this}.OnAttachedTo";
            try
            {
                base.OnAttachedTo(bindable);
                _associatedObject = bindable;
                // Command and the converter bind against this behavior's own BindingContext. It is
                // copied from the element here and again on every change of the element's context.
                BindingContext = bindable.BindingContext;
                bindable.BindingContextChanged += OnBindingContextChanged;
                // EventName has to be set before the behavior is attached, because it is read only
                // once, here.
                _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
                if (_eventInfo == null)
                {
                    throw new ArgumentException($"No event {EventName} on {bindable.GetType().Name}");
                }
                // OnEvent takes two objects so it can be bound to the event's own handler type, as
                // long as that type's parameters are reference types.
                MethodInfo method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
                _handler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
                _eventInfo.AddEventHandler(bindable, _handler);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // The handler was only added if the event lookup succeeded, so it is only removed in
            // that case.
            if (_eventInfo != null && _handler != null)
            {
                _eventInfo.RemoveEventHandler(bindable, _handler);
            }
            // This was subscribed before the event lookup, so it is removed even when the lookup
            // failed.
            bindable.BindingContextChanged -= OnBindingContextChanged;
            _associatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _associatedObject?.BindingContext;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            string tag = $"{this}.OnEvent";
            try
            {
                if (Command == null)
                {
                    return;
                }
                // The converter gets the sender as its value and the event args as its parameter.
                object parameter = EventParameterConverter != null
                    ? EventParameterConverter.Convert(sender, typeof(object), eventArgs, CultureInfo.CurrentUICulture)
                    : eventArgs;
                // CanExecute is asked with the same parameter that Execute receives.
                if (Command.CanExecute(parameter))
                {
                    Command.Execute(parameter);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
