using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// Serializable, so member order must stay fixed; add new members at the end.
    /// </summary>
    [Serializable]
    public enum LicenseFeatureAvailable
    {
        Yes,
        NoVisible,
        HoHidden,

        // The names the code uses, the same values as above
        Enabled = Yes,
        Disabled = NoVisible,
        Hidden = HoHidden
    }
}
