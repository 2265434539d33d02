/*
 * License details returned by GetLicense: product, availability, serial, subscription, expiration,
 * beta flag and user identity.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class LicenseResponse : DefaultResponse
    {
        /// <summary>
        /// Starts as the Free product, not available, with empty strings and DateTime.MinValue as
        /// the expiration. Readers therefore never get null strings from a new instance.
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
        }

        public LicenseProduct Product { get; set; }
        public bool Available { get; set; }
        public string Serial { get; set; }
        public string Subscription { get; set; }
        public DateTime Expiration { get; set; }
        public bool IsBeta { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
    }
}
