/*
 * Handler signature for license-validated notifications, receiving only the sender.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void LicenseValidatedEventHandler(object sender);
}
