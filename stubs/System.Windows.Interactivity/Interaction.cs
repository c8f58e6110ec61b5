// Stand-in for System.Windows.Interactivity, which no registry here serves: an element's event
// triggers, each running its actions when the named event of the element is raised (an element
// without that event never fires it), and the action that invokes a command. Triggers and actions
// are Freezables held by the element, so their bindings see the element's DataContext.
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        // Registered under another name than the XAML member, so that XAML reads the triggers
        // through GetTriggers, which makes them on first use.
        static readonly DependencyProperty TriggerListProperty =
            DependencyProperty.RegisterAttached("TriggerList", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject element)
        {
            var triggers = (TriggerCollection)element.GetValue(TriggerListProperty);
            if (triggers == null) element.SetValue(TriggerListProperty, triggers = new TriggerCollection(element));
            return triggers;
        }
    }

    public class TriggerCollection : FreezableCollection<EventTrigger>
    {
        public TriggerCollection() { }

        internal TriggerCollection(DependencyObject element)
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                foreach (EventTrigger trigger in e.NewItems ?? new EventTrigger[0]) trigger.attach(element);
            };
        }

        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    [ContentProperty("Actions")]
    public class EventTrigger : Freezable
    {
        static readonly DependencyProperty ActionListProperty =
            DependencyProperty.Register("ActionList", typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger));

        public EventTrigger()
        {
            SetValue(ActionListProperty, new FreezableCollection<InvokeCommandAction>());
        }

        public string EventName { get; set; }

        public FreezableCollection<InvokeCommandAction> Actions => (FreezableCollection<InvokeCommandAction>)GetValue(ActionListProperty);

        internal void attach(DependencyObject element)
        {
            var evt = element.GetType().GetEvent(EventName ?? "");
            if (evt == null) return;
            var fire = GetType().GetMethod("fire", BindingFlags.Instance | BindingFlags.NonPublic);
            evt.AddEventHandler(element, Delegate.CreateDelegate(evt.EventHandlerType, this, fire));
        }

        void fire(object sender, EventArgs e)
        {
            foreach (var action in Actions) action.invoke();
        }

        protected override Freezable CreateInstanceCore() => new EventTrigger();
    }

    public class InvokeCommandAction : Freezable
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        internal void invoke()
        {
            var command = Command;
            if (command != null && command.CanExecute(null)) command.Execute(null);
        }

        protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
    }
}
