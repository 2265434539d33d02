/*
 * Carries the read-only data for an error display: a title, a description, an icon kind and an
 * optional main command. Without arguments for the last two, it uses the error icon and no
 * command.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation.Errors;

internal class ErrorModel
{
    public ErrorModel(string errorTitle, string errorDescription,
        Icon iconType = Icon.Error, CommandModel? mainCommand = null)
    {
        ErrorTitle = errorTitle;
        ErrorDescription = errorDescription;
        IconType = iconType;
        MainCommand = mainCommand;
    }

    public string ErrorTitle { get; }
    public string ErrorDescription { get; }
    public Icon IconType { get; }
    /// <summary>
    /// Null when the error offers no action.
    /// </summary>
    public CommandModel? MainCommand { get; }
}
