using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// Starts at 1, so default(LicenseProduct), which is zero, is not a named member.
    /// </summary>
    [Serializable]
    public enum LicenseProduct
    {
        Free = 1,
        Pro = 2
    }
}
