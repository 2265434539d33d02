/*
 * Argument for ILicenseServiceBase.GetFeature, naming the LicenseFeature to check.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class LicenseFeatureArgs
    {
        public LicenseFeature Feature { get; set; }
    }
}
