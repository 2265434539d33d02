// Replacement for the Blend SDK library Microsoft.Expression.Interactions: ActionCommand, an ICommand that runs a delegate.
using System;
using System.Windows.Input;

namespace Microsoft.Expression.Interactivity.Core
{
    public sealed class ActionCommand : ICommand
    {
        private readonly Action<object> _action;

        public ActionCommand(Action action) { _action = o => action(); }

        public ActionCommand(Action<object> objectAction) { _action = objectAction; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _action?.Invoke(parameter);
    }
}
