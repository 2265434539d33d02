/*
 * Static predicates that classify a LicenseResponse by availability, product and expiration,
 * compared with local DateTime.Now. A valid paid license is available, not Free and not yet
 * expired, and a valid Pro license must also be the Pro product. ExpiredPaid checks only
 * availability and expiry, not the product. Subscription treats null, whitespace or the text
 * "null" in any letter case as no subscription.
 */
using Dalrotia.PrivacyPal.Core.Contracts;
using System;

namespace Dalrotia.PrivacyPal.UI.ViewModels.Utilities
{
    public static class License
    {
        public static bool ValidPaid(LicenseResponse license)
        {
            return (license.Available && license.Product != LicenseProduct.Free && license.Expiration > DateTime.Now);
        }

        public static bool ExpiredPaid(LicenseResponse license)
        {
            return (license.Available && license.Expiration <= DateTime.Now);
        }

        public static bool ValidPro(LicenseResponse license)
        {
            return (license.Available && license.Product == LicenseProduct.Pro && license.Expiration > DateTime.Now);
        }

        public static bool ValidFree(LicenseResponse license)
        {
            return license.Product == LicenseProduct.Free;
        }

        public static bool Subscription(LicenseResponse license)
        {
            var sub = (license.Subscription ?? string.Empty).ToLowerInvariant();

            if(string.IsNullOrWhiteSpace(sub) || sub.Equals("null"))
            {
                return false;
            }

            return (!string.IsNullOrWhiteSpace(sub));
        }
    }
}
