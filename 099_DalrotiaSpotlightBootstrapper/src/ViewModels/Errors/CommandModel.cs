/*
 * Immutable pairing of a button title, its UI automation id and the command the button runs;
 * ErrorModel uses it for an error's main command.
 */
using System.Windows.Input;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Errors
{
    public class CommandModel
    {
        public CommandModel(string title, string automationId, ICommand command)
        {
            Title = title;
            AutomationId = automationId;
            Command = command;
        }

        public string Title { get; }

        public string AutomationId { get; }
        
        public ICommand Command { get; }
    }
}
