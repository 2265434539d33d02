/*
 * Handler for profile-applied notifications, passing the sender and the count of rules applied.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void PrivacyProfileAppliedEventHandler(object sender, int rulesApplied);
}
