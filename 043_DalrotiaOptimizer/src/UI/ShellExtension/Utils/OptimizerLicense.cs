/*
 * Derives the license state from registry settings. IsPaid returns true only when the state is not
 * "free", the expiration time lies in the future, and the check over the eight MyA values passes.
 */
using System;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.UI.ShellExtension.Utils {
    public static class OptimizerLicense {
        private static string GetLicenseState() {
            // A missing value means "free". Lowercasing makes "FREE" and "Free" count as free as
            // well.
            return OptimizerSettings.GetValue("General", "LicenseState", "free").ToLowerInvariant();
        }

        public static DateTime GetExpiration() {
            try {
                // A missing value reads as an empty string, which fails to parse and yields
                // MinValue. Any unparsable text does the same, and both count as expired.
                return DateTime.Parse(OptimizerSettings.GetValue("General", "Expiration", ""));
            }
            catch {
                return DateTime.MinValue;
            }
        }

        private static bool HasAllMyAEntries() {
            if (OptimizerSettings.GetValue("MyA", "Adress", null) == null
                || OptimizerSettings.GetValue("MyA", "Check", null) == null
                || OptimizerSettings.GetValue("MyA", "Date", null) == null
                || OptimizerSettings.GetValue("MyA", "Last", null) == null
                || OptimizerSettings.GetValue("MyA", "Number", null) == null
                || OptimizerSettings.GetValue("MyA", "Type", null) == null
                || OptimizerSettings.GetValue("MyA", "Value", null) == null
                || OptimizerSettings.GetValue("MyA", "Version", null) == null)
                return false;

            return true;
        }

        public static bool IsPaid() {
            // Any one of the three conditions is enough to make the license count as unpaid.
            return !(GetLicenseState().Equals("free") || GetExpiration() <= DateTime.Now || !HasAllMyAEntries());
        }
    }
}
