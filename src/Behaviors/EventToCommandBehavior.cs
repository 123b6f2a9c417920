/*
 * Turns a named event of a View into an ICommand call. On attach it finds the event by reflection,
 * builds a delegate of that event's handler type pointing at OnEvent, and subscribes it; on detach
 * it unsubscribes. The behavior copies the View's BindingContext and follows it through
 * BindingContextChanged, so a binding on Command resolves against the same context.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace SolteNo.Behaviors
{
    /// <summary>
    /// Ejecuta Command cada vez que salta el evento EventName del elemento. Su BindingContext
    /// sigue al del elemento, así {Binding ...Command} se resuelve contra la ViewModel de la
    /// página.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private View elemento;
        private EventInfo evento;
        private Delegate manejador;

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

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            elemento = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;

            // EventName must be set before attaching. An unknown name throws ArgumentException,
            // and no handler is added.
            evento = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: no existe el evento '{EventName}'");
            manejador = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(evento.EventHandlerType, this);
            evento.AddEventHandler(bindable, manejador);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // evento stays null if attaching threw before the event was found.
            evento?.RemoveEventHandler(bindable, manejador);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            elemento = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = elemento.BindingContext;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // The event args object is used both for the CanExecute test and as the Execute
            // parameter. With no Command, nothing happens.
            if (Command != null && Command.CanExecute(eventArgs))
            {
                Command.Execute(eventArgs);
            }
        }
    }
}
