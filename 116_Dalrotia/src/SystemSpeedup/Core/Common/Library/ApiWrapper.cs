using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public static class GlobalDefinitions
    {
        public const string ProductName = "SystemSpeedup";

        public const string LegacyProductName = "Speedup";

        // used by the code, declared nowhere: the product's registry root (the code names HKLM\Software\Dalrotia\Speedup)
        public const string RegKey = @"HKEY_LOCAL_MACHINE\Software\Dalrotia\Speedup";
        public const string SpeedupRegKey = RegKey;
        // used by the popup (094), declared nowhere: the per-user settings
        public const string UserRegKey = @"HKEY_CURRENT_USER\Software\Dalrotia\Speedup";
        // used by the error report services (095, 127), declared nowhere: where reports go, the "SentryDsn" value under the product key; none (no upload) when unset
        public static string SentryDsn => Microsoft.Win32.Registry.GetValue(RegKey, "SentryDsn", null) as string ?? string.Empty;
        // used by the boot services and the real-time optimizer service (095), declared nowhere: the Spotlight companion mode, General\SpotlightMode as the maintenance task (085) reads it
        public static bool SpotlightMode => RegistryHelper.ReadInteger(System.IO.Path.Combine(RegKey, "General"), "SpotlightMode", 0) != 0;
        // used by the scheduled tasks (095) and the UI (140), declared nowhere: the cleaners with a scanner service (CleanerName names)
        public static readonly CleanerInfoItem[] SupportedScanners =
        {
            new CleanerInfoItem { Name = "Junk", Modes = CleanerInfoSupportedModes.Scanner | CleanerInfoSupportedModes.Cleaner | CleanerInfoSupportedModes.Clean | CleanerInfoSupportedModes.Optimize },
            new CleanerInfoItem { Name = "Registry", Modes = CleanerInfoSupportedModes.Scanner | CleanerInfoSupportedModes.Cleaner | CleanerInfoSupportedModes.Clean | CleanerInfoSupportedModes.Optimize },
            new CleanerInfoItem { Name = "Privacy", Modes = CleanerInfoSupportedModes.Scanner | CleanerInfoSupportedModes.Cleaner | CleanerInfoSupportedModes.Clean | CleanerInfoSupportedModes.Optimize },
            // the optimize page puts its headline before the "Defrag" row and treats that row apart (127's "Defrag" repair proxy)
            new CleanerInfoItem { Name = "Defrag", Modes = CleanerInfoSupportedModes.Scanner | CleanerInfoSupportedModes.Optimize },
        };
    }

    /// <summary>
    /// Wow64DisableWow64FsRedirection fills ptr with a state value that must be passed back to
    /// Wow64RevertWow64FsRedirection on the same thread to restore redirection.
    /// </summary>
    public static class Wow64
    {
        [DllImport("kernel32.dll", EntryPoint = "Wow64DisableWow64FsRedirection", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref System.IntPtr ptr);

        /// <summary>
        /// RE-ENABLE FOR REDIRECTION!
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "Wow64RevertWow64FsRedirection", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(System.IntPtr ptr);

    }
}
