using System;
using System.Security.Principal;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension.Utils
{
    public static class ProductLicense
    {
        /// <summary>
        /// Get license state from settings storage.
		/// </summary>
		/// <returns>String as possible values are described in Symphony2 interface specification.</returns>
		private static string GetLicenseState()
        {
            // Lowercased so comparisons do not depend on how the registry value is cased.
            return ProductSettings.GetValue("General", "LicenseState", "free").ToLowerInvariant();
        }

        /// <summary>
        /// Get license expiration.
        /// </summary>
        /// <returns>License expiration as <c>DateTime</c>, <c>DateTime.MinValue</c> in case of any expiration errors.</returns>
        public static DateTime GetExpiration()
        {
            // A missing value parses the empty string and throws, which gives MinValue and
            // therefore counts as expired. Parsing uses the current thread culture, which
            // SetupLanguage may have changed.
            try
            {
                DateTime result = DateTime.Parse(ProductSettings.GetValue("General", "Expiration", ""));
                return result;
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Ensure whether the registry settings in MyA section are available or not.
        /// </summary>
        /// <returns><c>true</c> if all necessary registry settings are there, <c>false</c> otherwise.</returns>
        private static bool HasAllMyAEntries()
        {
            // Checks only that each value exists; empty values still count. The name "Adress" must
            // match the registry value name as it is spelled.
            return (ProductSettings.GetValue("MyA", "Adress", null) != null) &&
                (ProductSettings.GetValue("MyA", "Check", null) != null) &&
                (ProductSettings.GetValue("MyA", "Date", null) != null) &&
                (ProductSettings.GetValue("MyA", "Last", null) != null) &&
                (ProductSettings.GetValue("MyA", "Number", null) != null) &&
                (ProductSettings.GetValue("MyA", "Type", null) != null) &&
                (ProductSettings.GetValue("MyA", "Value", null) != null) &&
                (ProductSettings.GetValue("MyA", "Version", null) != null);
        }

        /// <summary>
        /// Ensure whether the current product license is paid or not.
        /// </summary>
        /// <returns><c>true</c> if the product license is paid, <c>false</c> otherwise.</returns>
        public static bool IsPaid()
        {
            // All three conditions are required: a non-free state, an expiry still in the future,
            // and every MyA entry present.
            return !GetLicenseState().Equals("free", StringComparison.OrdinalIgnoreCase)
                && GetExpiration() > DateTime.Now
                && HasAllMyAEntries();
        }
    }
}
