/*
 * Supplies the translated main window title. The uninstall title key is used when the program
 * action is Uninstall, and the general title key otherwise. Text is looked up again on each read.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Translation;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels
{
    [ExportEx(typeof(IWindowTitle))]
    public class WindowTitle : IWindowTitle
    {
        private readonly IProgramOptions _programOptions;
        private readonly ITranslationManager _translationManager;

        public WindowTitle(IProgramOptions programOptions, ITranslationManager translationManager)
        {
            _programOptions = programOptions;
            _translationManager = translationManager;
        }

        public string Text =>
            _translationManager.Translate(_programOptions.Action == BootstrapperAction.Uninstall
                ? "MainWindowUninstallTitle"
                : "MainWindowTitle");
    }
}
