using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xceed.Wpf.AvalonDock.Layout;

namespace BraviNo.Tresi
{
    /// <summary>
    /// Base of every view model: property change notification for the bindings.
    /// </summary>
    [Serializable]
    public class ViewModelBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores value in field and raises the change, only when the value differs.
        /// </summary>
        public void RaiseAndSetIfChanged<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// A command that runs a delegate; WPF re-reads CanExecute on every input, and when the
    /// command is told that its predicate's input changed.
    /// </summary>
    [Serializable]
    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null) { }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        [NonSerialized]
        EventHandler canExecuteChanged;

        public event EventHandler CanExecuteChanged
        {
            add { canExecuteChanged += value; CommandManager.RequerySuggested += value; }
            remove { canExecuteChanged -= value; CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);

        public void RaiseCanExecuteChanged() => canExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A document tab that handles the function keys pressed while it is active.
    /// </summary>
    public interface ITabContent
    {
        void GlobalFKeyHandler(Key key);
    }

    /// <summary>
    /// A tab of the main window's document pane; Content holds the editor view.
    /// </summary>
    public class TabDocument : LayoutContent
    {
        public TabDocument(string title, object content)
        {
            Title = title;
            Content = content;
        }
    }

    [Serializable]
    public class StatusBarInfo : ViewModelBase
    {
        internal string text = "Ready";
        public string Text
        {
            get { return text; }
            set { RaiseAndSetIfChanged(ref text, value, "Text"); }
        }
    }

    /// <summary>
    /// An editable key and value, such as a request header.
    /// </summary>
    [Serializable]
    public class Pair<T1, T2>
    {
        public T1 Key { get; set; }
        public T2 Value { get; set; }

        public Pair(T1 key, T2 value)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// One argument of an invocation that the hub editor shows.
    /// </summary>
    [Serializable]
    public class Argument
    {
        public string Name { get; set; }
        internal object value;

        public Argument(string name, object value)
        {
            Name = name;
            this.value = value;
        }
    }

    /// <summary>
    /// One argument of a hub method in the request editor, with the script that yields its value.
    /// </summary>
    [Serializable]
    public class Parameter : ViewModelBase
    {
        internal string name;
        internal string script;

        public string Name
        {
            get { return name; }
            set { RaiseAndSetIfChanged(ref name, value, "Name"); }
        }

        public string Script
        {
            get { return script; }
            set { RaiseAndSetIfChanged(ref script, value, "Script"); }
        }
    }

    /// <summary>
    /// A value at a time, for the plots; equal when both parts are equal.
    /// </summary>
    [Serializable]
    public sealed class DatePoint : IEquatable<DatePoint>
    {
        public DateTime dt;
        public double value;

        public bool Equals(DatePoint other) => other != null && dt == other.dt && value.Equals(other.value);
        public override bool Equals(object obj) => Equals(obj as DatePoint);
        public override int GetHashCode() => dt.GetHashCode() ^ value.GetHashCode();
    }

    [Serializable]
    public sealed class XyPoint
    {
        public double xValue;
        public double yValue;
    }

    /// <summary>
    /// A hub invocation that the connection sent, stamped with the time it was sent.
    /// </summary>
    [Serializable]
    public class HubInvocation2 : Microsoft.AspNet.SignalR.Client.Hubs.HubInvocation
    {
        public DateTime dt;
    }

    /// <summary>
    /// A hub result that came back, stamped with the time it arrived.
    /// </summary>
    [Serializable]
    public class HubResult2 : Microsoft.AspNet.SignalR.Client.Hubs.HubResult
    {
        public DateTime dt;
    }
}
