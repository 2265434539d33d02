/*
 * Classifies a LicenseResponse with predicates that combine its availability, product and
 * expiration, comparing expiration against the local clock through DateTime.Now.
 */
using System;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.UI.ViewModels.Utilities
{
    public static class License
    {
        public static bool ValidPaid(LicenseResponse license)
        {
            return license.Available && license.Product != LicenseProduct.Free && license.Expiration > DateTime.Now;
        }

        public static bool ExpiredPaid(LicenseResponse license)
        {
            // Ignores the product, so an available Free license past its expiration also counts.
            return license.Available && license.Expiration <= DateTime.Now;
        }

        public static bool ValidPro(LicenseResponse license)
        {
            return license.Available && license.Product == LicenseProduct.ProfessionalSpeedUp && license.Expiration > DateTime.Now;
        }

        public static bool ValidFree(LicenseResponse license)
        {
            // Checks only the product; availability and expiration are not considered.
            return license.Product == LicenseProduct.Free;
        }

        public static bool Subscription(LicenseResponse license)
        {
            // Lowercasing lets "NULL" or "Null" match the "null" check below. A null Subscription
            // would throw here.
            var s = license.Subscription.ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(s) || s.Equals("null"))
            {
                return false;
            }

            // Any other text counts as a subscription. For example, "Monthly" gives true, while
            // "Null" or "  " gives false.
            return !string.IsNullOrWhiteSpace(s);
        }
    }
}
