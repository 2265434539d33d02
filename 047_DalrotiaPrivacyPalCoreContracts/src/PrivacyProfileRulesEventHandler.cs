/*
 * Handler signature passing the sender and a privacy rules response.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void PrivacyProfileRulesEventHandler(object sender, PrivacyRulesResponse profile);
}
