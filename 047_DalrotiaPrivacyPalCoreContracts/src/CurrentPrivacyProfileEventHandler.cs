/*
 * Callback signature passing the sender and a PrivacyProfileResponse with its rule counts.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void CurrentPrivacyProfileEventHandler(object sender, PrivacyProfileResponse profile);
}
