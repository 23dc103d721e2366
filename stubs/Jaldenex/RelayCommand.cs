// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// ICommand implementations that call delegates.
using System;
using System.Windows.Input;

namespace Jaldenex
{
    public class RelayCommand : ICommand
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            this.execute = execute;
            this.canExecute = canExecute;
        }

        // WPF asks again whenever its CommandManager suggests it (focus, input), so a condition re-enables its buttons.
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }

    public class RelayCommand<T> : ICommand
    {
        readonly Action<T> execute;
        readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            this.execute = execute;
            this.canExecute = canExecute;
        }

        // WPF asks again whenever its CommandManager suggests it (focus, input), so a condition re-enables its buttons.
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(ToParameter(parameter));
        }

        public void Execute(object parameter)
        {
            execute(ToParameter(parameter));
        }

        // A null parameter becomes default(T); a string given for an enum (XAML CommandParameter) is parsed.
        static T ToParameter(object parameter)
        {
            if (parameter == null)
                return default(T);
            if (parameter is T)
                return (T)parameter;
            if (typeof(T).IsEnum && parameter is string)
                return (T)Enum.Parse(typeof(T), (string)parameter);
            return (T)parameter;
        }
    }
}
