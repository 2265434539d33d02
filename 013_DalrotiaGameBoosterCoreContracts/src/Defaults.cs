/*
 * Starting values for settings, all stored as strings. Most are "0" or "1" on/off flags, and the
 * names match keys in BoostKeys and BoostStateKeys.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public static class Defaults
    {
        /// <summary>
        /// Boost, restore and UI options. All are "1" except RestoreApps, SilentMode, SilentModeOff
        /// and SelectedGameFilter, which are "0".
        /// </summary>
        public const string WindowsSettings = "1";
        public const string PowerProfile = "1";
        public const string BackgroundApps = "1";
        public const string CloseServices = "1";
        public const string RestoreBoostOptions = "1";
        public const string RestoreRamDisk = "1";
        public const string RestoreApps = "0";
        public const string SilentMode = "0";
        public const string ImproveNetwork = "1";
        public const string SilentModeOff = "0";
        public const string CloseAppsWarnDialog = "1";
        public const string ShowRestoreWindow = "1";
        public const string StartGameAfterBoost = "1";
        public const string SelectedGameFilter = "0";

        /// <summary>
        /// Starting values for the BoostStateKeys entries: each is "0" except TcpDelAckTicks.
        /// </summary>
        public const string WindowsSettingsImproved = "0";
        public const string IsBoosted = "0";
        public const string PowerSchemeCreated = "0";
        public const string PowerProfileApplied = "0";
        public const string BackgroundAppsClosed = "0";
        public const string ServicesStopped = "0";
        public const string OptimizedByRamDisk = "0";

        public const string TCPNoDelay = "0";
        public const string TCPAckFrequency = "0";
        public const string NetworkImproved = "0";
        /// <summary>
        /// The only value in this class that is neither "0" nor "1".
        /// </summary>
        public const string TcpDelAckTicks = "2";
        public const string DnsServersChanged = "0";
        public const string LowDiskSpaceCheck = "0";
    }
}
