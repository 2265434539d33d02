 /*
  * License details reply whose constructor fills every field, so no string starts null.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class LicenseResponse : DefaultResponse
    {
        /// <summary>
        /// Defaults: Free product, unavailable, empty strings, DateTime.MinValue expiry, not beta;
        /// Response stays Error because nothing here sets it.
        /// </summary>
        public LicenseResponse()
        {
            Product = LicenseProduct.Free;
            Available = false;
            Serial = string.Empty;
            Subscription = string.Empty;
            // MinValue sorts before any real date.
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
