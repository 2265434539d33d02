/*
 * Asks a command to re-raise CanExecuteChanged: Prism delegate commands directly, other generic
 * command types by reflection.
 */
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace Dalrotia.Optimizer.Infrastructure.Presentation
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
				// Non-generic commands outside DelegateCommandBase fall through and are ignored.
				var closedType = command.GetType();
				closedType
					.GetMethod("RaiseCanExecuteChanged")
					.Invoke(command, null);
			}
		}
	}
}
