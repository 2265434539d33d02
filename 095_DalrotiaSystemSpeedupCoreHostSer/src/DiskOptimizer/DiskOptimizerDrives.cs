/*
 * Enumerates the machine's non-USB physical disks through WMI once, when the object is built, and
 * records for each disk its identity, size, first drive letter, free space, media type, health and
 * whether it holds the Windows system directory. GetDriveInfo drives the work: for every
 * Win32_DiskDrive it picks a partition with GetDeviceId, maps it to a letter with
 * GetFirstDriveLetter, then passes the letter and the disk caption to the per-property lookups.
 * Each lookup catches, logs and falls back to a default ("0", 0, false or Unknown), so one failing
 * query leaves a partly filled entry rather than aborting. GetDisksConstellation later classifies
 * the stored list into a system/additional drive mix.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerDrives
    {
        /// <summary>
        /// Assigned only in the constructor; the reference cannot be replaced and nothing here
        /// refreshes it, so a new instance is needed to see disk changes.
        /// </summary>
        public readonly List<DiskOptimizerDriveInfo> DriveInfos;

        /// <summary>
        /// All WMI querying happens here, synchronously, before the object is usable.
        /// </summary>
        public DiskOptimizerDrives()
        {
            DriveInfos = GetDriveInfo();
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; the other order would double the
        /// backslash added before a quote and end the literal early. Example: C:\a'b becomes
        /// C:\\a\'b. Null stays null, which concatenates as an empty literal.
        /// </summary>
        private static string EscapeWql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Scans every logical-disk-to-partition association and uses the first whose Antecedent
        /// text contains the partition id. Returns a letter such as "C:", or "0" when nothing
        /// matches or the query fails; GetDeviceId relies on that "0".
        /// </summary>
        private string GetFirstDriveLetter(string pnpDeviceId)
        {
            var result = " ";
            try
            {
                var searcher = new ManagementObjectSearcher("Select * from Win32_LogicalDiskToPartition");
                foreach (var queryObj in searcher.Get())
                {
                    // An empty id skips every row, so the result stays " " and "0" is returned.
                    if (string.IsNullOrEmpty(pnpDeviceId) || !queryObj["Antecedent"].ToString().Contains(pnpDeviceId))
                        continue;
                    var dependent = queryObj["Dependent"].ToString();
                    // The Dependent reference path ends in DeviceID="C:", so the two characters
                    // before the closing quote give "C:".
                    result = dependent.Substring(dependent.Length - 3, 2);
                    break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot detect disks drive letter: " + ex.Message);
            }
            // " " only marks "not found" inside this method; callers see "0" instead.
            if (result != " ")
                return result;

            return "0";
        }

        /// <summary>
        /// Returns FreeSpace in bytes for a letter such as "C:"; "0", an unknown letter, a null
        /// FreeSpace (ToString throws) or a query error all give 0.
        /// </summary>
        private long GetFreeSpace(string deviceId)
        {
            try
            {
                var searcher = new ManagementObjectSearcher("Select * from Win32_LogicalDisk Where DeviceID='" +
                                                            EscapeWql(deviceId) + "'");
                foreach (var queryObj in searcher.Get())
                {
                    if (queryObj["DeviceID"].ToString() == deviceId)
                        return Convert.ToInt64(queryObj["FreeSpace"].ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot detect disks free space: " + ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// Environment.SystemDirectory like C:\Windows\system32 splits to "C:" as its first
        /// element; the case-sensitive compare fails for the "0" placeholder letter.
        /// </summary>
        private bool IsOSPart(string driveLetter)
        {
            var tmp = Environment.SystemDirectory.Split('\\').GetValue(0).ToString();
            return tmp == driveLetter;
        }

        /// <summary>
        /// Matches MSFT_PhysicalDisk by FriendlyName against the Win32_DiskDrive caption; true when
        /// any match reports MediaType "4" and SpindleSpeed "0". No match or an error gives false.
        /// </summary>
        private bool IsSsd(string name)
        {
            try
            {
                var searcher = new ManagementObjectSearcher(@"root\Microsoft\Windows\Storage",
                        "SELECT * FROM MSFT_PhysicalDisk WHERE FriendlyName = '" + EscapeWql(name) + "'");
                foreach (var queryObj in searcher.Get())
                {
                    if ((queryObj["MediaType"].ToString() == "4") && (queryObj["SpindleSpeed"].ToString() == "0"))
                        return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot detect if disk is SSD: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Same name match as IsSsd but needs only MediaType "3"; a disk can be false for both
        /// checks.
        /// </summary>
        private bool IsHdd(string name)
        {
            try
            {
                var searcher = new ManagementObjectSearcher(@"root\Microsoft\Windows\Storage",
                        "SELECT * FROM MSFT_PhysicalDisk WHERE FriendlyName = '" + EscapeWql(name) + "'");
                foreach (var queryObj in searcher.Get())
                {
                    if (queryObj["MediaType"].ToString() == "3")
                        return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot detect if disk is HDD: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Every switch branch returns, so only the first matching disk is read; no match or an
        /// error gives Unknown.
        /// </summary>
        private DiskOptimizerDriveInfoHealth DriverHealthStatus(string name)
        {
            try
            {
                var searcher = new ManagementObjectSearcher(@"root\Microsoft\Windows\Storage",
                        "SELECT * FROM MSFT_PhysicalDisk WHERE FriendlyName = '" + EscapeWql(name) + "'");
                foreach (var queryObj in searcher.Get())
                {
                    switch (queryObj["HealthStatus"].ToString())
                    {
                        case "0":
                            return DiskOptimizerDriveInfoHealth.Healthy;
                        case "1":
                            return DiskOptimizerDriveInfoHealth.Warning;
                        case "2":
                            return DiskOptimizerDriveInfoHealth.Unhealthy;
                        default:
                            return DiskOptimizerDriveInfoHealth.Unknown;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot detect disks health status: " + ex.Message);
            }

            return DiskOptimizerDriveInfoHealth.Unknown;
        }

        /// <summary>
        /// A machine-wide check, not per disk: true when any IDE controller name contains "AHCI"
        /// (case-sensitive) and its status is "OK". The list is used only for its count.
        /// </summary>
        public bool IsAhci()
        {
            var result = new List<string>();
            try
            {
                var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_IDEController");

                foreach (var queryObj in searcher.Get())
                {
                    if (queryObj["Name"].ToString().Contains("AHCI") && queryObj["Status"].ToString().Equals("OK"))
                        result.Add(queryObj["Name"].ToString().Trim());
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot detect if disk is AHCI: " + ex.Message);
            }

            return result.Count > 0;
        }

        /// <summary>
        /// Looks up the disk's partitions by Index and returns the first one that has a drive
        /// letter. If none has, the last partition seen is returned; with no partitions or an
        /// error, an empty string. Each iteration reruns the full association scan.
        /// </summary>
        private string GetDeviceId(ManagementObject queryObj)
        {
            var result = string.Empty;
            try
            {
                var searcher =
                    new ManagementObjectSearcher("Select * From Win32_DiskPartition Where DiskIndex='" +
                                                 queryObj["Index"]?.ToString() + "'");
                foreach (var partition in searcher.Get())
                {
                    result = partition["DeviceID"].ToString();
                    if (GetFirstDriveLetter(result) != "0")
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot detect disks id: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Builds one entry per non-USB disk; the outer catch keeps whatever was gathered before a
        /// failure of the disk query itself.
        /// </summary>
        private List<DiskOptimizerDriveInfo> GetDriveInfo()
        {
            var result = new List<DiskOptimizerDriveInfo>();
            try
            {
                // Computed once outside the loop and copied into every entry.
                var isAHCI = IsAhci();

                var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // A per-disk catch means a disk whose Serialnumber, FirmwareRevision or
                    // PNPDeviceID is null (ToString throws) is logged and left out while the
                    // others are still added.
                    try
                    {
                        if (queryObj["InterfaceType"].ToString().Trim() == "USB")
                            continue;
                        var name = queryObj["Caption"].ToString();
                        var deviceId = GetDeviceId(queryObj);
                        var driveLetter = GetFirstDriveLetter(deviceId);

                        // A missing Size gives TotalSpace 0; the "0" letter placeholder makes
                        // FreeSpace 0 and IsSystemDrive false.
                        result.Add(new DiskOptimizerDriveInfo
                        {
                            Name = name,
                            Serial = queryObj["Serialnumber"].ToString().Trim(),
                            Firmware = queryObj["FirmwareRevision"].ToString().Trim(),
                            InterfaceType = queryObj["InterfaceType"].ToString().Trim(),
                            TotalSpace = queryObj["Size"] == null ? 0 : Convert.ToInt64(queryObj["Size"]),
                            Index = Convert.ToInt32(queryObj["Index"]),
                            DeviceId = deviceId,
                            PnpDeviceId = queryObj["PNPDeviceID"].ToString().Trim(),
                            DriveLetter = driveLetter,
                            FreeSpace = GetFreeSpace(driveLetter),
                            IsSystemDrive = IsOSPart(driveLetter),
                            IsSsd = IsSsd(name),
                            IsHdd = IsHdd(name),
                            Health = DriverHealthStatus(name),
                            IsAhci = isAHCI
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(LogModule.Core, "Cannot get specific drive info: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Core, "Cannot get drives info: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// If several entries are flagged as the system drive, the last one decides. An empty list
        /// gives Hdd.
        /// </summary>
        public DiskOptimizerDiskConstellation GetDisksConstellation()
        {
            var systemDrive = 0; //0 - undefined; 1 - HDD; 2 - SSD
            var hasAdditionalHdd = false;
            var hasAdditionalSsd = false;

            foreach (var drive in DriveInfos)
            {
                if (drive.IsSystemDrive)
                {
                    systemDrive = drive.IsSsd ? 2 : 1;
                    continue;
                }

                // Only non-system drives count as additional; a drive flagged as neither SSD nor
                // HDD sets neither flag.
                if (!hasAdditionalHdd && drive.IsHdd)
                    hasAdditionalHdd = true;

                if (!hasAdditionalSsd && drive.IsSsd)
                    hasAdditionalSsd = true;
            }

            // Only an SSD system drive yields Ssd or SsdHdd; an HDD or undetected system drive
            // falls through. Example: no system drive found plus one SSD gives HddSsd.
            if (systemDrive == 2)
            {
                return !hasAdditionalHdd ? DiskOptimizerDiskConstellation.Ssd : DiskOptimizerDiskConstellation.SsdHdd;
            }

            return !hasAdditionalSsd ? DiskOptimizerDiskConstellation.Hdd : DiskOptimizerDiskConstellation.HddSsd;
        }
    }
}
