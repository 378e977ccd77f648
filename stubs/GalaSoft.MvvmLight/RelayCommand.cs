// Stand-in for MvvmLight's RelayCommand and RelayCommand<T>: commands that run an action.
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// This stub lacks MvvmLight's canExecute constructor argument, so CanExecute is always
        /// true.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        public virtual void Execute(object parameter) => _execute();
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public virtual void Execute(object parameter) => _execute(parameter == null ? default(T) : (T)parameter);
    }
}
