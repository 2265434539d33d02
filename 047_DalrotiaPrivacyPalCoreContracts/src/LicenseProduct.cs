using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// Starts at 1, so default(LicenseProduct), which is zero, is not a named member.
    /// </summary>
    [Serializable]
    public enum LicenseProduct
    {
        None = 0, // added: used by the callers for "not known yet"
        Free = 1,
        Pro = 2,
        Advanced // added: used by the host's licence checks
    }
}
