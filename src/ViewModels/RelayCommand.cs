using System;
using System.Windows.Input;

namespace GaldaTia.ViewModels
{
    /// <summary>
    /// أمر عام لربط الأزرار بدوال الـ ViewModel.
    /// </summary>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Never null; the constructor throws ArgumentNullException rather than failing later
        /// inside Execute.
        /// </summary>
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;
        private event EventHandler _canExecuteChanged;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers join both CommandManager.RequerySuggested, so WPF re-queries on input, and
            // the private event, so RaiseCanExecuteChanged can re-query this command alone.
            add { CommandManager.RequerySuggested += value; _canExecuteChanged += value; }
            remove { CommandManager.RequerySuggested -= value; _canExecuteChanged -= value; }
        }

        /// <summary>
        /// A null predicate means the command is always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);

        public void RaiseCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
