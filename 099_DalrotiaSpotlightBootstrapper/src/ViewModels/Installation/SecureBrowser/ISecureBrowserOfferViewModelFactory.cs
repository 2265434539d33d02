/*
 * Defines a factory contract that returns the secure browser offer view model.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation.SecureBrowser;

internal interface ISecureBrowserOfferViewModelFactory
{
    ISecureBrowserOfferViewModel Create();
}
