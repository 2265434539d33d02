/*
 * Finds the Secure Backup executable path and decides whether that product is installed. The path
 * comes from an override set through SetExePath; otherwise it is read from the newer registry key,
 * then from the older key. IsInstalled prefers ForcedInstallValue when it is set, and otherwise
 * checks that the resolved path is non-empty and the file exists.
 */
using System.IO;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.WinCore
{
    public static class OnlineBackupProductInfo
    {
        internal const string RegKeySecureBackupOld = @"HKEY_LOCAL_MACHINE\Software\Dalrotia\Online Essentials\Managed Products";
        internal const string RegKeySecureBackup    = @"HKEY_LOCAL_MACHINE\Software\Dalrotia\My Dalrotia\Managed Products";
        internal const string RegValSecureBackup    = "Dalrotia Secure Backup";

        private static string externallySetExePath;
        private static IRegistryAccess registryAccess;

        /// <summary>
        /// When non-null, this wins over the registry and file check in IsInstalled.
        /// </summary>
        internal static bool? ForcedInstallValue { get; set; }

        public static string ExeSecureBackup
        {
            get
            {
                // Any non-null override, even an empty string, skips the registry entirely.
                if (externallySetExePath != null)
                {
                    return externallySetExePath;
                }
                var value = RegistryAccess.GetValue(RegKeySecureBackup, RegValSecureBackup);

                if (string.IsNullOrEmpty(value))
                {
                    value = RegistryAccess.GetValue(RegKeySecureBackupOld, RegValSecureBackup);
                }

                // Normalises a null registry result to empty, so callers can compare against
                // string.Empty.
                if (string.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                }

                return value;
            }
        }

        internal static IRegistryAccess RegistryAccess
        {
            // Created on first use, so the registry is not touched until a path is needed.
            get { return registryAccess ?? (registryAccess = new RegistryAccess()); }
        }

        public static bool IsInstalled()
        {
            return ForcedInstallValue ?? (ExeSecureBackup != string.Empty && File.Exists(ExeSecureBackup));
        }

        internal static void SetExePath(string newExePath)
        {
            // Passing null has the same effect as ResetExePath.
            externallySetExePath = newExePath;
        }

        internal static void ResetExePath()
        {
            externallySetExePath = null;
        }

    }
}
