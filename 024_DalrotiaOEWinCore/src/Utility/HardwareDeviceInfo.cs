/*
 * Collects hardware details of the local machine by querying WMI through the shared static
 * WmiWrapper. Each property runs its own query every time it is read, so nothing is cached. Every
 * getter catches all exceptions, logs a warning and returns a fallback: 0 for the battery count,
 * an empty string for single values and null for lists. The nested classes use the same wrapper
 * and logger as the outer class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    public static class HardwareDeviceInfo
    {
        /// <summary>
        /// Created on first use, so no logger is obtained unless a warning is written.
        /// </summary>
        private static readonly Lazy<ILogger> Logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        static HardwareDeviceInfo()
        {
            WmiWrapper = new WmiWrapper();
        }

        /// <summary>
        /// Set to the real wrapper in the static constructor. The internal setter lets other code
        /// in this assembly swap it, and every getter reads the current instance on each call.
        /// </summary>
        internal static IWmiWrapper WmiWrapper { get; set; }

        public static string DeviceType
        {
            get
            {
                // Any battery marks a laptop. Because a failed battery query returns 0, errors
                // also give "PC".
                return NumberOfBatteries > 0 ? "LAPTOP" : "PC";
            }
        }

        public static int NumberOfBatteries
        {
            get
            {
                try
                {
                    return (int)WmiWrapper.CountEntries("select * from Win32_Battery");
                }
                catch (Exception ex)
                {
                    Logger.Value.Warn("A " + ex.GetType().Name + " occured while reading number of batteries using WMI: " + ex.Message);
                    return 0;
                }
            }
        }

        public static string PrimaryScreenResolution
        {
            get
            {
                try
                {
                    // Width and height come from two separate queries on the first
                    // CIM_DesktopMonitor instance, and the result is built only when both are
                    // non-empty. For example, "1920" and "1080" give "1920x1080", while a missing
                    // height gives an empty string.
                    var width = WmiWrapper.GetPropertyOfFirstInstanceOfClass("CIM_DesktopMonitor", "ScreenWidth");
                    var height = WmiWrapper.GetPropertyOfFirstInstanceOfClass("CIM_DesktopMonitor", "ScreenHeight");
                    if (!String.IsNullOrEmpty(width) && !String.IsNullOrEmpty(height))
                    {
                        return width + "x" + height;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Value.Warn("A " + ex.GetType().Name + " occured while reading PrimaryScreenResolution using WMI: " + ex.Message);
                }
                return string.Empty;
            }
        }

        public static string TotalMemory
        {
            get
            {
                try
                {
                    // Returned as the raw WMI string with no unit conversion, unlike the disk
                    // sizes below.
                    return WmiWrapper.GetPropertyOfFirstInstanceOfClass("Win32_ComputerSystem", "TotalPhysicalMemory");
                }
                catch (Exception ex)
                {
                    Logger.Value.Warn("A " + ex.GetType().Name + " occured while reading Memory property from 'Win32_ComputerSystem' using WMI: " + ex.Message);
                    return string.Empty;
                }
            }
        }

        public static string MemoryFrequency
        {
            get
            {
                try
                {
                    // Only the first Win32_PhysicalMemory instance is read, so with several
                    // modules only the first module's speed is reported.
                    return WmiWrapper.GetPropertyOfFirstInstanceOfClass("Win32_PhysicalMemory", "Speed"); // Memory frequency
                }
                catch (Exception ex)
                {
                    Logger.Value.Warn("A " + ex.GetType().Name + " occured while reading memory speed property 'Win32_ComputerSystem' using WMI: " + ex.Message);
                    return string.Empty;
                }
            }
        }

        public static IEnumerable<HardDiskInfo> HardDisksInfo
        {
            get
            {
                var hardDisks = new List<HardDiskInfo>();
                try
                {
                    // Only drives with a positive size and an interface type other than USB are
                    // listed, and only Model and Size are requested.
                    var properties = WmiWrapper.GetListOfPropertiesOfClass("Win32_DiskDrive", new List<string>() { "Model", "Size" }, "Size>0 and InterfaceType != \"USB\"");
                    foreach (var managementObject in properties)
                    {
                        // A property that cannot be read, or is not boxed as the expected type,
                        // becomes null instead of failing the whole list.
                        var hardDisk = new HardDiskInfo
                            {
                                Name = GetPropertyValueOrNull(managementObject, "Model") as string,
                                Size = ConvertToKiloBytes(GetPropertyValueOrNull(managementObject, "Size") as ulong?)
                            };
                        hardDisks.Add(hardDisk);
                    }

                    // An empty list means no matching drive, whereas null below means the query
                    // failed, so callers must handle both.
                    return hardDisks;
                }
                catch (Exception ex)
                {
                    Logger.Value.Warn("A " + ex.GetType().Name + " occured while reading HDD properties from 'Win32_DiskDrive' using WMI: " + ex.Message);
                    return null;
                }
            }
        }

        public static IEnumerable<PartitionInfo> Partitions
        {
            get
            {
                var partitionsArray = new List<PartitionInfo>();
                try
                {
                    // Filters to logical disks whose drivetype is 3. Name supplies the letter, and
                    // both sizes are converted to kilobytes.
                    var properties = WmiWrapper.GetListOfPropertiesOfClass("Win32_LogicalDisk", new List<string>() { "Name", "FreeSpace", "Size" }, "drivetype = 3");
                    foreach (var managementObject in properties)
                    {
                        var partitionInfo = new PartitionInfo
                            {
                                Letter = GetPropertyValueOrNull(managementObject, "Name") as string,
                                AvailableSpace = ConvertToKiloBytes(GetPropertyValueOrNull(managementObject, "FreeSpace") as ulong?),
                                TotalSpace = ConvertToKiloBytes(GetPropertyValueOrNull(managementObject, "Size") as ulong?)
                            };
                        partitionsArray.Add(partitionInfo);
                    }

                    return partitionsArray;
                }
                catch (Exception ex)
                {
                    Logger.Value.Warn("A " + ex.GetType().Name + " occured while reading HDD property from 'Win32_LogicalDisk' using WMI: " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Integer division by 1024 truncates, and a null input stays null through the lifted
        /// operator. For example, 500107862016 bytes gives 488386584 KB, and 1023 bytes gives 0.
        /// </summary>
        static ulong? ConvertToKiloBytes(ulong? value)
        {
            return (ulong?)value / 1024;
        }

        /// <summary>
        /// Any exception from the indexer, such as for a property the object does not carry,
        /// becomes null. This keeps one bad field from aborting the surrounding loop and its list.
        /// </summary>
        private static object GetPropertyValueOrNull(System.Management.ManagementObject managementObject, string propertyName)
        {
            try
            {
                return managementObject[propertyName];
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static IEnumerable<GraphicCardInfo> GraphicCards
        {
            get
            {
                var graphicCards = new List<GraphicCardInfo>();
                try
                {
                    // No filter condition is passed, so every Win32_VideoController instance
                    // becomes an entry holding just its name.
                    var properties = WmiWrapper.GetListOfPropertiesOfClass("Win32_VideoController", new List<string>() { "Name" }, null);
                    foreach (var managementObject in properties)
                    {
                        var graphicCardInfo = new GraphicCardInfo
                            {
                                Name = GetPropertyValueOrNull(managementObject, "Name") as string
                            };
                        graphicCards.Add(graphicCardInfo);
                    }

                    return graphicCards;
                }
                catch (Exception ex)
                {
                    Logger.Value.Warn("A " + ex.GetType().Name + " occured while reading the display configutarion property from 'Win32_DisplayConfiguration' using WMI: " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Each property runs its own query on the first Win32_Processor instance, so with several
        /// processors only the first is described. Values stay as strings, including the core
        /// count.
        /// </summary>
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

            public static string NumberOfCores
            {
                get { return GetProcessorPropertyUsingWmi("NumberOfCores"); }
            }

            public static string Manufacturer
            {
                get { return GetProcessorPropertyUsingWmi("Manufacturer"); }
            }

            public static string MaxClockSpeed
            {
                get { return GetProcessorPropertyUsingWmi("MaxClockSpeed"); }
            }
            
            /// <summary>
            /// Shared by all processor properties; a failure logs the property name and yields an
            /// empty string.
            /// </summary>
            private static string GetProcessorPropertyUsingWmi(string propertyName)
            {
                try
                {
                    return WmiWrapper.GetPropertyOfFirstInstanceOfClass("Win32_Processor", propertyName);
                }
                catch (Exception ex)
                {
                    Logger.Value.Warn("A " + ex.GetType().Name + " occured while reading Processor property '" + propertyName + "' using WMI: " + ex.Message);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Reads single properties of the first Win32_BaseBoard instance, the same way Processor
        /// does.
        /// </summary>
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

            public static string Product
            {
                get { return GetMotherboardPropertyUsingWmi("Product"); }
            }

            public static string SerialNumber
            {
                get
                {
                    // A null result becomes empty first, so the comparison below cannot throw. A
                    // serial reading "none" in any case, such as "None", is also reported as
                    // empty, so callers see one empty value for every missing serial.
                    var serialNumber = GetMotherboardPropertyUsingWmi("SerialNumber") ?? string.Empty;

                    return !serialNumber.Equals("none", StringComparison.OrdinalIgnoreCase) ? serialNumber : string.Empty;
                }
            }

            private static string GetMotherboardPropertyUsingWmi(string propertyName)
            {
                try
                {
                    return WmiWrapper.GetPropertyOfFirstInstanceOfClass("Win32_BaseBoard", propertyName);
                }
                catch (Exception ex)
                {
                    Logger.Value.Warn("A " + ex.GetType().Name + " occured while reading the Motherboard property '" + propertyName + "' using WMI: " + ex.Message);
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
                        // Uses the wrapper overload that also takes the Index property and the
                        // uint type. On failure an empty string is returned, which callers cannot
                        // tell apart from an empty reading.
                        return WmiWrapper.GetPropertyOfFirstInstanceOfClass("Win32_NetworkAdapter", "MACAddress", "Index", typeof(uint));
                    }
                    catch (Exception ex)
                    {
                        Logger.Value.Warn("A " + ex.GetType().Name + " occured while reading the MAC address from primary network interface using WMI: " + ex.Message);
                        return string.Empty;
                    }
                }
            }
        }
    }
}
