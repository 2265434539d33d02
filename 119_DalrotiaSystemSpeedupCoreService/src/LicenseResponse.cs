/*
 * Serializable licensing responses, both extending DefaultResponse. One carries the product,
 * availability, serial, subscription, expiration, beta flag, and the user's name, email and code;
 * the other carries only a feature-availability value.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class LicenseResponse : DefaultResponse
    {
        /// <summary>
        /// Starts with the Free product, unavailable, empty strings and DateTime.MinValue, so a
        /// response built without further assignment has no null strings.
        /// </summary>
        public LicenseResponse()
        {
            Product = LicenseProduct.Free;
            Available = false;
            Serial = string.Empty;
            Subscription = string.Empty;
            Expiration = DateTime.MinValue;
            IsBeta = false;
            Username = string.Empty;
            Email = string.Empty;
            Code = string.Empty;
        }
        
        public LicenseProduct Product { get; set; }
        public bool Available { get; set; }

        public string Serial { get; set; }
        public string Subscription { get; set; }

        public DateTime Expiration { get; set; }

        public bool IsBeta { get; set; }

        public string Username { get; set; }
        public string Email { get; set; }
        // the activation code the activation window (140) shows
        public string Code { get; set; }
    }

    [Serializable]
    public class LicenseFeatureResponse : DefaultResponse
    {
        public LicenseFeatureAvailable Available { get; set; }
    }

}
