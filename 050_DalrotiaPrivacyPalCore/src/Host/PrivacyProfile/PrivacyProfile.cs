/*
 * Declares RuleParts, numbering thirteen rule fields from Category at 0 to CommonOptionId at 12,
 * and TuningRuleType for registry, service or scheduler rules.
 */
namespace Dalrotia.PrivacyPal.Core.Host.PrivacyProfile
{
    public enum RuleParts
    {
        Category = 0,
        SubCategory,
        RuleId,
        RuleType, // read as RuleType by RuleLoader (was Location)
        Path,
        Name,
        OffValue,
        OnValue,
        ValueType,
        LightLevel,
        StandardLevel,
        OsVersions,
        CommonOptionId
    };

    public enum TuningRuleType
    {
        Registry = 0,
        Service,
        Scheduler
    };
}
