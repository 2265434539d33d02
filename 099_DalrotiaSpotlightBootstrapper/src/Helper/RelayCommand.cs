using System;
using System.Diagnostics;
using System.Windows.Input;
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    /// <summary>
    /// Generic command object helper class that is used within a command property.
    /// </summary>
    /// <remarks>This class is useful for reducing the amounts of custom ICommand implementations.
    /// It is a convenient way to perform basic command logic.</remarks>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Initializes a new instance of RelayCommand.
        /// </summary>
        /// <param name="execute">An action that will execute when the command is called.</param>
        public RelayCommand(Action execute)
            : this(_ => execute())
        {}

        /// <summary>
        /// Initializes a new instance of RelayCommand.
        /// </summary>
        /// <param name="execute">An action that will execute when the command is called.</param>
        /// <param name="canExecute">A function that returns if the command can execute at the time it is called.</param>
        public RelayCommand(Action execute, Func<bool> canExecute)
            : this(_ => execute(), canExecute != null ? _ => canExecute() : default(Predicate<object>))
        {
            // The guard runs after the chained constructor, which has already wrapped execute in a
            // non-null lambda, so a null action only fails later when Execute calls it.
            Guard.NotNull(execute, nameof(execute));
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = Guard.NotNull(execute, nameof(execute));
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public virtual bool CanExecute(object parameter)
        {
            // A null predicate means the command is always executable.
            return _canExecute == null || (_canExecute?.Invoke(parameter) ?? true);
        }

        public event EventHandler CanExecuteChanged;

        public virtual void Execute(object parameter)
        {
            // Exceptions from the action propagate to the caller.
            _execute?.Invoke(parameter);
        }

        /// <summary>
        /// CanExecuteChanged is never raised automatically; callers must invoke this when the
        /// predicate's inputs change.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
    }
}
