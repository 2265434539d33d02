/*
 * Classifies a license response as valid paid, expired, pro, free or subscription, each check
 * reading availability, product kind or expiration against local time.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.Utilities
{
    public static class License
    {
        public static bool ValidPaid(this LicenseResponse license)
        {
            return license.Available && license.Product != LicenseProduct.Free && license.Expiration > DateTime.Now;
        }

        /// <summary>
        /// Product kind is not checked, so an available free license past its expiration also
        /// counts as expired.
        /// </summary>
        public static bool ExpiredPaid(LicenseResponse license)
        {
            return license.Available && license.Expiration <= DateTime.Now;
        }

        public static bool ValidPro(LicenseResponse license)
        {
            return license.Available && license.Product == LicenseProduct.Pro && license.Expiration > DateTime.Now;
        }

        public static bool ValidFree(LicenseResponse license)
        {
            return license.Product == LicenseProduct.Free;
        }

        public static bool Subscription(LicenseResponse license)
        {
            var sub = license.Subscription?.ToLowerInvariant();
            // Lowercasing first makes "NULL" or "Null" text count as no subscription, the same as
            // null or blank.
            if (string.IsNullOrWhiteSpace(sub) || sub.Equals("null"))
            {
                return false;
            }

            return !string.IsNullOrWhiteSpace(sub);
        }
    }
}
