/*
 * Reply to GetFeature, giving that feature's LicenseFeatureAvailable value.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class LicenseFeatureResponse:DefaultResponse
    {
        public LicenseFeatureAvailable Available { get; set; }
    }
}
