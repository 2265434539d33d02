/*
 * Argument for GetFeature naming the LicenseFeature to check.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class LicenseFeatureArgs : DefaultArgs
    {
        public LicenseFeature Feature { get; set; }
    }
}
