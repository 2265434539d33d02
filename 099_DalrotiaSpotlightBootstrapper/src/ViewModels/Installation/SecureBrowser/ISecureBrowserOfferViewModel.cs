/*
 * Exposes the two secure browser offer toggles and a call that stores the choice.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation.SecureBrowser;

internal interface ISecureBrowserOfferViewModel
{
    bool EnableInstallation { get; set; }
    bool MakeDefaultBrowser { get; set; }

    void PersistInstallDecision();
}
