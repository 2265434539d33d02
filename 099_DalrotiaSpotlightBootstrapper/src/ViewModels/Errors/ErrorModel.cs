/*
 * Immutable data for an error display: a title, a description, an icon that defaults to
 * Icon.Error, and a main command that may be null. All values are set once in the constructor.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Errors
{
    internal class ErrorModel
    {
        public ErrorModel(string errorTitle, string errorDescription, Icon iconType = Icon.Error, CommandModel mainCommand = null)
        {
            ErrorTitle = errorTitle;
            ErrorDescription = errorDescription;
            IconType = iconType;
            MainCommand = mainCommand;
        }

        public string ErrorTitle { get; }

        public string ErrorDescription { get; }
        
        public Icon IconType { get; }
        
        public CommandModel MainCommand { get; }
    }
}
