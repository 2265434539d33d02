/*
 * Reply to GetFeature holding a LicenseFeatureAvailable value.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class LicenseFeatureResponse : DefaultResponse
    {
        public LicenseFeatureAvailable Available { get; set; }
    }
}
