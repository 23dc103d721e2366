// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// the view-model base classes. Plain INotifyPropertyChanged, no WPF type, so tests on any OS can use them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Jaldenex
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        readonly Dictionary<string, ICommand> commands = new Dictionary<string, ICommand>();
        bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>Raises PropertyChanged once for each name given.</summary>
        public void RaisePropertyChanged(params string[] propertyNames)
        {
            var handler = PropertyChanged;
            if (handler == null || propertyNames == null)
                return;
            foreach (var name in propertyNames)
                handler(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>Raises PropertyChanged for one name.</summary>
        public void RaisePropertyChangedExplicit(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Returns the command kept under the given name, creating it on first use.</summary>
        protected ICommand GetCommand(Action execute, string name)
        {
            ICommand command;
            if (!commands.TryGetValue(name, out command))
            {
                command = new RelayCommand(execute);
                commands[name] = command;
            }
            return command;
        }

        /// <summary>Called when the view model is no longer needed; subclasses release what they hold.</summary>
        public virtual void CleanUp()
        {
        }
    }

    /// <summary>A view model that wraps one model object.</summary>
    public class ModelViewModelBase<T> : ViewModelBase
    {
        public ModelViewModelBase(T model)
        {
            Model = model;
        }

        public T Model { get; private set; }
    }
}
