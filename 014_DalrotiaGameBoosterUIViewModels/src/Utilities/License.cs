/*
 * Static predicates that classify a LicenseResponse by availability, product and expiration,
 * comparing Expiration against the local clock at call time.
 */
namespace Dalrotia.GameBooster.UI.ViewModels.Utilities
{
    using System;

    using Dalrotia.GameBooster.Core.Contracts;

    public static class License
    {
        public static bool ValidPaid(LicenseResponse license)
        {
            return license.Available && license.Product != LicenseProduct.Demo && license.Expiration > DateTime.Now;
        }

        public static bool ExpiredPaid(LicenseResponse license)
        {
            // Product is not checked, so an available demo whose expiration has passed also
            // counts.
            return license.Available && license.Expiration <= DateTime.Now;
        }

        public static bool ValidPro(LicenseResponse license)
        {
            return license.Available && license.Product == LicenseProduct.Pro && license.Expiration > DateTime.Now;
        }

        public static bool ValidFree(LicenseResponse license)
        {
            // Depends only on Product, not on availability or expiration.
            return license.Product == LicenseProduct.Demo;
        }

        public static bool Subscription(LicenseResponse license)
        {
            // Null becomes empty and case is folded, so null, blank, and the word null in any
            // casing (for example NULL) all give false; any other non-blank value gives true.
            var subscriptionValue = (license.Subscription ?? string.Empty).ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(subscriptionValue) || subscriptionValue.Equals("null"))
            {
                return false;
            }

            return !string.IsNullOrWhiteSpace(subscriptionValue);
        }
    }
}
