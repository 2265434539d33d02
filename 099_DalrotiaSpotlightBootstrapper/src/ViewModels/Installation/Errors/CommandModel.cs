/*
 * Holds an immutable set of a display title, an automation identifier and the command to run, all
 * fixed by the constructor.
 */
using System.Windows.Input;


namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation.Errors;

internal class CommandModel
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
