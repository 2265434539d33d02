/*
 * Shared privacy profile contract: apply a profile or reapply the current one, check, synchronize,
 * and read the status, the rules and the current level; apply, check, rules and synchronize take
 * argument objects.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IPrivacyProfileServiceBase
    {
        DefaultResponse Apply(PrivacyProfileApplyArgs args);

        DefaultResponse ReapplyCurrentProfile();

        PrivacyGetStatusResponse GetStatus();

        DefaultResponse Check(PrivacyProfileCheckArgs args);

        PrivacyRulesResponse GetRules(PrivacyProfileGetArgs args);

        DefaultResponse Synchronize(PrivacyProfileSynchArgs args);

        PrivacyProfileResponse GetCurrentLevel();
    }
}
