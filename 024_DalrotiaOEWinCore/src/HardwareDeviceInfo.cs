/*
 * Builds a machine fingerprint and related device facts from WMI queries and registry reads,
 * reached through the swappable WmiWrapper and RegistryAccess members. DeviceId joins the
 * motherboard, processor and fallback MAC values from HardwareDeviceIdValues, hashes them with
 * SHA-1, and keeps the hex result in a static cache guarded by a lock. The nested Processor,
 * Motherboard and PrimaryNetworkInterface classes each run a fresh WMI query per property read.
 * When a WMI lookup throws ManagementException, it is logged and replaced by an empty string, or
 * by zero for the battery count.
 */
using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32;

using RegistryView = Dalrotia.OE.WinCore.Interface.RegistryView;
namespace Dalrotia.OE.WinCore
{
    public static class HardwareDeviceInfo
    {
        private static readonly Lazy<ILogger> Logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private static string cachedHardwareDeviceId = string.Empty;
        private static readonly object CachedHardwareDeviceIdLockObject = new object();

        static HardwareDeviceInfo()
        {
            // Both dependencies are replaceable through the internal setters, so code that swaps
            // them should call ClearCache afterwards, since DeviceId keeps a value computed from
            // the old ones.
            WmiWrapper = new WmiWrapper();
            RegistryAccess = new RegistryAccess();
        }

        internal static IWmiWrapper WmiWrapper { get; set; }
        internal static IRegistryAccess RegistryAccess { get; set; }

        public static bool UseHardwareDeviceId { get; set; }

        public static string DeviceType
        {
            // A failed battery query yields 0, so a machine whose WMI lookup fails is reported as
            // "PC".
            get { return NumberOfBatteries <= 0 ? "PC" : "LAPTOP"; }
        }

        public static string DeviceId
        {
            get
            {
                if (!string.IsNullOrEmpty(CachedHardwareDeviceId))
                {
                    return CachedHardwareDeviceId;
                }

                // Double-checked locking: the second check stops a thread that waited on the lock
                // from recomputing a hash that another thread has just stored.
                lock (CachedHardwareDeviceIdLockObject)
                {
                    if (!string.IsNullOrEmpty(CachedHardwareDeviceId))
                    {
                        return CachedHardwareDeviceId;
                    }

                    // Concat treats null entries as empty, and the element order is part of the
                    // fingerprint, so reordering HardwareDeviceIdValues changes every DeviceId.
                    var hashValue = string.Concat(HardwareDeviceIdValues);
                    // An empty input is not hashed and leaves the cache empty, so the next read
                    // queries WMI again instead of caching a hash of nothing.
                    CachedHardwareDeviceId = string.IsNullOrEmpty(hashValue) ? string.Empty : CalculateHash(hashValue, new SHA1CryptoServiceProvider());
                    return CachedHardwareDeviceId;
                }
            }
        }

        public static int NumberOfBatteries
        {
            get
            {
                try
                {
                    return WmiWrapper.CountEntries("select * from Win32_Battery");
                }
                catch (ManagementException e)
                {
                    Logger.Value.Info("Unable to read number of batteries using WMI: {0}", e.Message);
                    return 0;
                }
            }
        }

        /// <summary>
        /// An empty string here means no DeviceId has been cached yet.
        /// </summary>
        internal static string CachedHardwareDeviceId
        {
            get { return cachedHardwareDeviceId; }
            set { cachedHardwareDeviceId = value; }
        }

        public static string[] HardwareDeviceIdValues
        {
            get
            {
                return new[]
                    {
                        Motherboard.Model,
                        Motherboard.Manufacturer,
                        Motherboard.Name,
                        !string.IsNullOrEmpty(Motherboard.SerialNumber) ? Motherboard.SerialNumber : PrimaryNetworkInterface.MacAddress,
                        Processor.Id,
                        Processor.Name,
                        Processor.Manufacturer,
                        Processor.MaxClockSpeed
                    };
            }
        }

        public static string WindowsGuid
        {
            get
            {
                const string keyMachineGuid = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography";
                const string valMachineGuid = "MachineGuid";
                // The 64-bit view is tried first, and the 32-bit view is only a fallback when that
                // read comes back null or empty.
                var guid = RegistryAccess.GetValue(keyMachineGuid, valMachineGuid, RegistryView.Registry64);
                if (string.IsNullOrEmpty(guid))
                {
                    guid = RegistryAccess.GetValue(keyMachineGuid, valMachineGuid, RegistryView.Registry32);
                }
                return guid;
            }
        }

        internal static void ClearCache()
        {
            CachedHardwareDeviceId = string.Empty;
        }

        private static string CalculateHash(string value, HashAlgorithm hashAlgorithm)
        {
            // Encoding.ASCII replaces any non-ASCII character with '?', so values differing only
            // in such characters produce the same hash.
            var hashValue = hashAlgorithm.ComputeHash(Encoding.ASCII.GetBytes(value));
            // BitConverter gives uppercase pairs such as "0A-FF", and stripping the dashes yields
            // "0AFF"; a 20-byte SHA-1 digest becomes 40 characters.
            var hashString = BitConverter.ToString(hashValue).Replace("-", string.Empty);
            return hashString;
        }

        public static class Processor
        {
            public static string Id
            {
                get { return GetProcessorPropertyUsingWmi("ProcessorId"); }
            }

            public static string Name
            {
                get { return GetProcessorPropertyUsingWmi("Name"); }
            }

            public static string Manufacturer
            {
                get { return GetProcessorPropertyUsingWmi("Manufacturer"); }
            }

            public static string MaxClockSpeed
            {
                get { return GetProcessorPropertyUsingWmi("MaxClockSpeed"); }
            }

            private static string GetProcessorPropertyUsingWmi(string propertyName)
            {
                try
                {
                    return WmiWrapper.GetPropertyOfFirstInstanceOfClass("Win32_Processor", propertyName);
                }
                catch (ManagementException e)
                {
                    Logger.Value.Info("Unable to read Processor property '{0}' using WMI: {1}", propertyName, e.Message);
                    return string.Empty;
                }
            }
        }

        public static class Motherboard
        {
            public static string Model
            {
                get { return GetMotherboardPropertyUsingWmi("Model"); }
            }

            public static string Manufacturer
            {
                get { return GetMotherboardPropertyUsingWmi("Manufacturer"); }
            }

            public static string Name
            {
                get { return GetMotherboardPropertyUsingWmi("Name"); }
            }

            public static string SerialNumber
            {
                get
                {
                    // Some boards report the literal "none", which is treated the same as a
                    // missing serial.
                    const string noneSerialNumber = "none";

                    // The null coalesce keeps Equals from being called on a null result.
                    var serialNumber = GetMotherboardPropertyUsingWmi("SerialNumber") ?? string.Empty;
                    if (serialNumber.Equals(noneSerialNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        return string.Empty;
                    }
                    return serialNumber;
                }
            }

            private static string GetMotherboardPropertyUsingWmi(string propertyName)
            {
                try
                {
                    return WmiWrapper.GetPropertyOfFirstInstanceOfClass("Win32_BaseBoard", propertyName);
                }
                catch (ManagementException e)
                {
                    Logger.Value.Info("Unable to read Motherboard property '{0}' using WMI: {1}", propertyName, e.Message);
                    return string.Empty;
                }
            }
        }

        public static class PrimaryNetworkInterface
        {
            public static string MacAddress
            {
                get
                {
                    try
                    {
                        // The wrapper takes the first matching instance, with "Index" and uint
                        // passed as extra arguments, so the adapter chosen depends on that
                        // wrapper's selection.
                        return WmiWrapper.GetPropertyOfFirstInstanceOfClass("Win32_NetworkAdapter", "MACAddress", "Index", typeof(uint));
                    }
                    catch (ManagementException e)
                    {
                        Logger.Value.Info("Unable to read MAC address from primary network interface using WMI: {0}", e.Message);
                        return string.Empty;
                    }
                }
            }
        }
    }
}
