/*
 * Decides from registry settings whether the product counts as paid. All three conditions must
 * hold: the license state is not "free" (in any letter case), the expiration date is later than
 * the local time now, and all eight MyA values are present.
 */
using System;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension.Utils
{
    public static class SpeedupLicense
    {
        private static String GetLicenseState()
        {
            // A missing value defaults to "free", which makes IsPaid false.
            return SpeedupSettings.GetValue("General",
                "LicenseState",
                "free").ToLowerInvariant();
        }
        
        public static DateTime GetExpiration()
        {
            try
            {
                // Parsing follows the current thread culture, which SetupLanguage may have
                // changed.
                return DateTime.Parse(SpeedupSettings.GetValue("General",
                    "Expiration", ""));
            }
            catch (Exception)
            {
                // A missing or unparseable date gives MinValue, which is never later than Now, so
                // IsPaid is false.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Only checks that each value exists; its contents are not examined.
        /// </summary>
        private static bool HasAllMyAEntries()
        {
            return
                SpeedupSettings.GetValue("MyA", "Adress", null) != null &&
                SpeedupSettings.GetValue("MyA", "Check", null) != null &&
                SpeedupSettings.GetValue("MyA", "Date", null) != null &&
                SpeedupSettings.GetValue("MyA", "Last", null) != null &&
                SpeedupSettings.GetValue("MyA", "Number", null) != null &&
                SpeedupSettings.GetValue("MyA", "Type", null) != null &&
                SpeedupSettings.GetValue("MyA", "Value", null) != null &&
                SpeedupSettings.GetValue("MyA", "Version", null) != null;
        }

        public static bool IsPaid()
        {
            // Evaluation short-circuits, so the date and the MyA entries are read only when the
            // earlier checks pass.
            return GetLicenseState() != "free"
                && GetExpiration() > DateTime.Now
                && HasAllMyAEntries();
        }

    }
}
