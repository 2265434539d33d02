using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// Serializable, so member order must stay fixed. None and All come before the PAC categories.
    /// </summary>
    [Serializable]
    public enum PrivacyProfileCategory
    {
        None,
        All,

        PAC_OS_PRIVACY,
        PAC_NET_PRIVACY,
        PAC_USER_PRIVACY,
        PAC_BROWSER_PRIVACY,
        PAC_APPS_PRIVACY,

        // Members the code uses that the enum lacked (RuleLoader: the flattened lists of all categories)
        Recommended,
        Dettaglis,
        Tuning,
        Other, Statistics, EverySession // used by 059's profile view models
    }
}
