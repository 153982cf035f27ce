// Replacement of LUE's binder: bindable models, commands and dialog models (plain .NET, no WPF).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LUE.Binder
{
    public class Model : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, Command> commands = new Dictionary<string, Command>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field, raises PropertyChanged and then runs onChanged, only when the value
        /// differs; returns whether it did.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, Action onChanged = null, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            onChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// The value kept for the property; the first read stores initial's result.
        /// </summary>
        protected T GetValue<T>(Func<T> initial, [CallerMemberName] string propertyName = null)
        {
            lock (values)
            {
                if (!values.TryGetValue(propertyName, out var value))
                {
                    values[propertyName] = value = initial();
                }
                return (T)value;
            }
        }

        protected void SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            lock (values)
            {
                if (values.TryGetValue(propertyName, out var old) && EqualityComparer<T>.Default.Equals((T)old, value))
                {
                    return;
                }
                values[propertyName] = value;
            }
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// One command per property name, made on the first call.
        /// </summary>
        protected Command GetCommand(Action action, [CallerMemberName] string propertyName = null)
        {
            lock (commands)
            {
                if (!commands.TryGetValue(propertyName, out var command))
                {
                    commands[propertyName] = command = new Command(action);
                }
                return command;
            }
        }
    }

    public class Command : ICommand
    {
        private readonly Action action;

        public Command(Action action)
        {
            this.action = action;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => action();
    }

    public class AsyncCommand<T> : ICommand
    {
        private readonly Func<T, Task> func;

        public AsyncCommand(Func<T, Task> func)
        {
            this.func = func;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter) => await func(parameter is T value ? value : default);
    }

    public class DialogModel : Model
    {
        private readonly TaskCompletionSource closed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        private string title;
        public string Title { get => title; set => SetValue(ref title, value); }

        public Command CloseCommand => GetCommand(Close);

        public void Close() => closed.TrySetResult();

        /// <summary>
        /// Completes when the dialog is closed.
        /// </summary>
        public Task WaitCloseAsync() => closed.Task;
    }
}
