/*
 * Creates ErrorModel instances either from text that is already translated or from localization
 * ids run through the translation manager. FromLocIds translates the title, the description and
 * the main command's title, then hands everything to Translated, which only forwards to the
 * constructor.
 */
using Dalrotia.Spotlight.Bootstrapper.Translation;


namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation.Errors;

internal class ErrorModelBuilder
{
    private readonly ITranslationManager _translationManager;

    public ErrorModelBuilder(ITranslationManager translationManager)
    {
        _translationManager = translationManager;
    }

    public static ErrorModel Translated(string errorTitle, string errorDescription,
        Icon iconType = Icon.Error, CommandModel? mainCommand = null)
    {
        return new ErrorModel(errorTitle, errorDescription, iconType, mainCommand);
    }

    public ErrorModel FromLocIds(string errorTitle, string errorDescription,
        Icon iconType = Icon.Error, CommandModel? mainCommand = null)
    {
        // The command is rebuilt rather than changed because CommandModel has no setters; its
        // automation id and command pass through untranslated.
        mainCommand = mainCommand == null
            ? null
            : new CommandModel(
                _translationManager.Translate(mainCommand.Title),
                mainCommand.AutomationId, mainCommand.Command);

        return Translated(
            _translationManager.Translate(errorTitle),
            _translationManager.Translate(errorDescription),
            iconType, mainCommand);
    }
}
