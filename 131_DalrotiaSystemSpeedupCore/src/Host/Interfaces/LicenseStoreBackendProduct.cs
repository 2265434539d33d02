using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    // WARNING! Enum entries must be identical to enum AP_PAT_INSTALLED_FEATURES 
    public enum LicenseStoreBackendProduct
    {
        /// <summary>
        /// Order matters: Free is value 0 and Pro is 1.
        /// </summary>
        Free,
        Pro,
        // used by the host services (095), declared nowhere
        JustAntiSpyware,
        None,
        Premium,
        SystemSpeedup,
        LicenseProductOriginAvbs
    }
}
