/*
 * Handler signature for privacy profile notifications that carry only the sender.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void PrivacyProfileEventHandler(object sender);
}
