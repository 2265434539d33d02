/*
 * Builds ErrorModel instances either from text that is already translated or from localization
 * ids, using the injected translation manager.
 */
using Dalrotia.Spotlight.Bootstrapper.Translation;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Errors
{
    internal class ErrorModelBuilder
    {
        private readonly ITranslationManager _translationManager;

        public ErrorModelBuilder(ITranslationManager translationManager)
        {
            _translationManager = translationManager;
        }

        /// <summary>
        /// Static and translation-free: the strings are wrapped exactly as given.
        /// </summary>
        public static ErrorModel Translated(string errorTitle, string errorDescription, Icon iconType = Icon.Error, CommandModel mainCommand = null)
        {
            return new ErrorModel(errorTitle, errorDescription, iconType, mainCommand);
        }

        public ErrorModel FromLocIds(string errorTitle, string errorDescription, Icon iconType = Icon.Error, CommandModel mainCommand = null)
        {
            // The command title is treated as a localization id as well, so a new CommandModel is
            // created with the translated title and the same automation id and command; the
            // caller's instance is left unchanged.
            mainCommand = mainCommand == null ? null : new CommandModel(_translationManager.Translate(mainCommand.Title), mainCommand.AutomationId, mainCommand.Command);
            return Translated(_translationManager.Translate(errorTitle), _translationManager.Translate(errorDescription), iconType, mainCommand);
        }
    }
}
