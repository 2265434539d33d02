/*
 * Client privacy profile contract adding apply-finished and check-finished events; the apply
 * handler receives a count of rules applied.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IPrivacyProfileServiceClient : IPrivacyProfileServiceBase
    {
        event PrivacyProfileAppliedEventHandler OnApplyFinished;

        event CurrentPrivacyProfileEventHandler OnCheckFinished;
    }
}
