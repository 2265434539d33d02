/*
 * Re-evaluates a command's CanExecute state. Prism delegate commands are cast directly, and other
 * generic command types are reached through reflection.
 */
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace Dalrotia.PrivacyPal.Infrastructure.Presentation
{
    public static class CommandExtensions
    {
        public static void UpdateCommand(this ICommand command)
        {
            if (typeof(DelegateCommandBase).IsAssignableFrom(command.GetType()))
            {
                ((DelegateCommandBase)command).RaiseCanExecuteChanged();
            }
            else if (command.GetType().IsGenericType)
            {
                var method = command.GetType().GetMethod("RaiseCanExecuteChanged");
                if (method != null)
                    method.Invoke(command, null);
            }
        }
    }
}
