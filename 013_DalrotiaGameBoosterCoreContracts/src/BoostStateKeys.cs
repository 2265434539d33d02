/*
 * String keys for the values a boost records, each equal to its own name. Defaults gives a
 * starting value for all of them except the two power-scheme GUIDs and the two RAM-disk path and
 * name keys.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public static class BoostStateKeys
    {
        public const string WindowsSettingsImproved = "WindowsSettingsImproved";

        public const string IsBoosted = "IsBoosted";

        /// <summary>
        /// The string value is the key that gets used. Renaming only the constant keeps the key,
        /// while editing the string changes it.
        /// </summary>
        public const string InitalPowerSchemeGUID = "InitalPowerSchemeGUID";
        public const string PowerSchemeCreated = "PowerSchemeCreated";
        public const string CustomPowerSchemeGUID = "CustomPowerSchemeGUID";
        public const string PowerProfileApplied = "PowerProfileApplied";

        public const string BackgroundAppsClosed = "BackgroundAppsClosed";

        public const string ServicesStopped = "ServicesStopped";

        public const string OptimizedByRamDisk = "OptimizedByRamDisk";
        public const string PathOptimizedByRamDisk = "PathOptimizedByRamDisk";

        public const string TCPNoDelay = "TCPNoDelay";
        public const string TCPAckFrequency = "TCPAckFrequency";
        public const string NetworkImproved = "NetworkImproved";
        /// <summary>
        /// Defaults starts this one at "2", while every other key here that has a default starts at
        /// "0".
        /// </summary>
        public const string TcpDelAckTicks = "TcpDelAckTicks";
        public const string DnsServersChanged = "DnsServersChanged";

        public const string GameNameOptimizedByRamDisk = "GameNameOptimizedByRamDisk";

        public const string LowDiskSpaceCheck = "LowDiskSpaceCheck";
    }
}
