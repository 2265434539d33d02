namespace Dalrotia.GameBooster.Infrastructure.Presentation
{
    using System.Reflection;
    using System.Windows.Input;

    using Microsoft.Practices.Prism.Commands;

    /// <summary>
    /// Helper for generically updating commands; 
    /// Since ICommand has no RaiseCanExecuteChanged
    /// </summary>
    public static class CommandExtensions
    {
        /// <summary>
        /// By saving Commands as ICommand one can't call functions on the DelegateCommand class;
        /// This wrapper checks the type of the ICommand object and calls the proper update method.
        /// </summary>
        public static void UpdateCommand(this ICommand command)
        {
            var delegateCmd = command as DelegateCommandBase;

            if (delegateCmd != null)
            {
                delegateCmd.RaiseCanExecuteChanged();
                return;
            }

            // A generic command that doesn't derive from DelegateCommandBase is reached by
            // reflection. Its public RaiseCanExecuteChanged is called if present. Non-generic
            // commands of other types are left untouched.
            if (command.GetType().IsGenericType)
            {
                var raiseMethod = command.GetType().GetMethod("RaiseCanExecuteChanged");
                if (raiseMethod != null)
                {
                    raiseMethod.Invoke(command, null);
                }
            }
        }
    }
}
