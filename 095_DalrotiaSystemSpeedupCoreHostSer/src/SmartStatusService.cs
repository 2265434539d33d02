/*
 * Reports disk health for fixed drives through WMI. Logical and physical drives are each
 * enumerated once and cached in fields. Physical drives are kept only if they back a fixed logical
 * drive, and each gets an overall status from MSFT_PhysicalDisk health in the Storage namespace.
 * GetStatus finds a cached physical drive by serial number and, when asked, adds per-attribute
 * SMART indicators parsed from the MSStorageDriver classes in root\wmi, falling back to an NVMe
 * helper when that gives nothing. An indicator's status compares its current value with its
 * threshold.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class SmartStatusService : HostBaseService, ISmartStatusServiceHost
    {
        /// <summary>
        /// Filled by GetPhysicalDrives: holds only drives that back a fixed logical drive, ordered
        /// by their first such volume, without duplicates.
        /// </summary>
        List<PhysicalDriveInfo> _physicalDriveInfos;
        /// <summary>
        /// Fixed drives from the first GetLogicalDrives call; the list is not refreshed afterwards.
        /// </summary>
        List<DriveInfo> _logicalDriveInfos;

        /// <summary>
        /// Member names are appended to "MSStorageDriver_" to form WMI class names, and declaration
        /// order matters: the value pass must run before the threshold pass so that there are
        /// entries to update.
        /// </summary>
        enum SmartDataType
        {
            ATAPISmartData,
            FailurePredictThresholds
        }

        public SmartStatusGetLogicalDrivesResponse GetLogicalDrives()
        {
            if (_logicalDriveInfos == null)
            {
                _logicalDriveInfos =
                    new List<DriveInfo>(
                        DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Fixed));
            }

            return new SmartStatusGetLogicalDrivesResponse
            {
                Response = EResponse.Success,
                DriveInfos = _logicalDriveInfos
            };
        }

        public SmartStatusGetStatusResponse GetStatus(SmartStatusGetStatusArgs args)
        {
            try
            {
                // Matching is exact and case-sensitive against the cached serial, which may be a
                // generated value such as "<00000003>"; a null serial in args throws and ends in
                // Fail.
                PhysicalDriveInfo physicalDrive =
                    GetPhysicalDrives().DriveInfos.FirstOrDefault(drive => args.DriveSerialNumber.Equals(drive.DriveSerialNumber));

                if (physicalDrive == null)
                {
                    throw new Exception("Drive with serial number " + args.DriveSerialNumber + " is not found");
                }

                // Indicators use only the drive's first logical name, which exists because drives
                // without logical disks are dropped when the cache is built.
                return new SmartStatusGetStatusResponse
                    {
                        Response = EResponse.Success,
                        SmartStatus = physicalDrive.SmartStatus,
                        SmartIndicators = args.DetailedInfo
                                                  ? GetSmartIndicators(physicalDrive.DeviceId,
                                                                       physicalDrive.LogicalDriveNames.First()): null
                    };
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.LogModuleCommon, "Can't get smart status: " + ex.Message);
                return new SmartStatusGetStatusResponse
                {
                    Response = EResponse.Fail
                };
            }
        }

        public SmartStatusGetPhysicalDrivesResponse GetPhysicalDrives()
        {
            if (_physicalDriveInfos == null)
            {
                try
                {
                    var physicalDrives = new List<PhysicalDriveInfo>();
                    int driveIndex = 0;
                    // Each Win32_DiskDrive is read for model, serial and PNP device id; a missing
                    // Model or PNPDeviceID throws and skips that drive.
                    foreach (ManagementObject drive in new ManagementObjectSearcher("Select * From Win32_DiskDrive").Get())
                    {
                        // Incremented before the reads, so a skipped drive still uses up an index;
                        // e.g. the third drive, if it has no serial, gets "<00000003>".
                        driveIndex++;
                        var driveInfo = new PhysicalDriveInfo();
                        try
                        {
                            driveInfo.DriveName = drive["Model"].ToString();
                            driveInfo.DriveSerialNumber = drive["SerialNumber"] != null
                                                              ? drive["SerialNumber"].ToString()
                                                              : "<" + driveIndex.ToString("D8") + ">";
                            driveInfo.DeviceId = drive["PNPDeviceID"].ToString();
                        }
                        catch (Exception ex)
                        {
                            Log.Error(LogModule.LogModuleCommon, "Not enough information about drive: " + ex.Message);
                            continue;
                        }

                        driveInfo.LogicalDriveNames = new List<string>();
                        // Walks drive to partitions to logical disks to collect names such as
                        // "C:", which are later matched against DriveInfo names.
                        foreach (ManagementObject partition in drive.GetRelated("Win32_DiskPartition"))
                        {
                            foreach (ManagementObject logicalDisk in partition.GetRelated("Win32_LogicalDisk"))
                            {
                                driveInfo.LogicalDriveNames.Add(logicalDisk["Name"].ToString());
                            }
                        }

                        if (driveInfo.LogicalDriveNames.Any())
                        {
                            try
                            {
                                // Uses the raw SerialNumber, trimmed; when it is null this throws
                                // and the status becomes Undefined.
                                driveInfo.SmartStatus = DriveHealthStatus(drive["SerialNumber"].ToString().Trim());
                            }
                            catch (Exception)
                            {
                                driveInfo.SmartStatus = SmartStatus.Undefined;
                            }
                            physicalDrives.Add(driveInfo);
                        }
                    }

                    // The cache is assigned only here, so an exception before this point leaves it
                    // null and the next call enumerates again.
                    _physicalDriveInfos = new List<PhysicalDriveInfo>();
                    foreach (DriveInfo logicalDrive in GetLogicalDrives().DriveInfos)
                    {
                        PhysicalDriveInfo physicalDrive =
                            physicalDrives.FirstOrDefault(item => item.LogicalDriveNames.Contains(logicalDrive.Name.TrimEnd('\\')));
                        // A disk with several fixed volumes is added once, at the position of its
                        // first volume.
                        if (physicalDrive != null && _physicalDriveInfos.IndexOf(physicalDrive) == -1)
                        {
                            _physicalDriveInfos.Add(physicalDrive);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.LogModuleInfrastructureWMI, "Cannot get physical drives: " + ex.Message);
                }
            }

            return new SmartStatusGetPhysicalDrivesResponse()
                {
                    Response = EResponse.Success,
                    DriveInfos = _physicalDriveInfos
                };
        }

        /// <summary>
        /// The legacy parser returns an empty list rather than null when it fails, so the NVMe
        /// indicators are appended to that list.
        /// </summary>
        List<SmartIndicator> GetSmartIndicators(string deviceId, string logicalDriveName)
        {
            List<SmartIndicator> smartIndicators = GetSmartIndicatorsForLegacyDrives(deviceId);
            if (smartIndicators == null || smartIndicators.Count == 0)
            {
                smartIndicators.AddRange(new NvmeSmartHelper(logicalDriveName).GetNvmeSmartIndicators());
            }

            return smartIndicators;
        }

        /// <summary>
        /// Parses two VendorSpecific blobs as 12-byte records. The first pass creates one indicator
        /// per attribute id, holding the current, worst and raw values. The second pass fills in
        /// threshold and status for ids already seen. An error in a single record is logged and
        /// that record skipped; failing to read a blob returns an empty list.
        /// </summary>
        List<SmartIndicator> GetSmartIndicatorsForLegacyDrives(string deviceId)
        {
            var newDictionary = new Dictionary<SmartIndicatorType, SmartIndicator>();
            var buf = new byte[12];
            try
            {
                foreach (SmartDataType type in Enum.GetValues(typeof(SmartDataType)))
                {
                    var mstream = new MemoryStream(ReadSmartData(deviceId, type));
                    // Skips the two-byte header in front of the fixed-size records.
                    mstream.Read(buf, 0, 2);

                    while (mstream.Read(buf, 0, 12) > 0)
                    {
                        try
                        {
                            // An id of 0 marks an unused record.
                            if (buf[0] == 0)
                                continue;

                            SmartIndicatorType indicatorType = ByteToSmartIndicatorType(buf[0]);
                            if (type == SmartDataType.ATAPISmartData)
                            {
                                // Every undeclared id maps to Unknown, so only the first unknown
                                // attribute is kept and later ones land here.
                                if (newDictionary.ContainsKey(indicatorType))
                                {
                                    Log.Warning(LogModule.LogModuleCommon,
                                                string.Format("More than one smart indicator {0} is found",
                                                              indicatorType));
                                    continue;
                                }
                                // Byte 3 holds the current value, byte 4 the worst, and bytes 5 to
                                // 11 the raw value handed to ParseVendorData.
                                var info = new SmartIndicator
                                    {
                                        Name =
                                            indicatorType == SmartIndicatorType.Unknown
                                                ? string.Format("Unknown data type 0x{0:X2}", buf[0])
                                                : indicatorType.ToString(),
                                        Current = buf[3],
                                        Worst = buf[4],
                                        VendorData = ParseVendorData(buf)
                                    };
                                newDictionary.Add(indicatorType, info);
                            }
                            else
                            {
                                // Throws KeyNotFoundException when no value record had this id;
                                // the inner catch logs it and moves to the next record.
                                SmartIndicator info = newDictionary[indicatorType];
                                info.Threshold = buf[1];
                                info.SmartStatus = CalculateSmartStatusColor(info.Current, info.Threshold);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(LogModule.LogModuleCommon,
                                      "Can't get smart status indicator for deviceId " + deviceId + ", error = " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.LogModuleCommon,
                          "Can't get smart status details for deviceId " + deviceId + ", error = " + ex.Message);
                return new List<SmartIndicator>();
            }

            return newDictionary.Select(item => item.Value).ToList();
        }

        SmartStatus DriveHealthStatus(string serialNumber)
        {
            try
            {
                // Doubles backslashes and escapes single quotes so that the serial fits inside the
                // WQL string literal; e.g. O'1 becomes O\'1.
                string escapedSerialNumber = (serialNumber ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                var searcher = new ManagementObjectSearcher(@"root\Microsoft\Windows\Storage", "SELECT * FROM MSFT_PhysicalDisk WHERE SerialNumber = '" + escapedSerialNumber + "'");
                foreach (ManagementObject obj in searcher.Get())
                {
                    // Only the first matching disk is read: "0", "1" and "2" map to Normal,
                    // Warning and Critical, and anything else to Undefined; no match or an
                    // exception also gives Undefined.
                    switch (obj["HealthStatus"].ToString())
                    {
                        case "0":
                            return SmartStatus.Normal;
                        case "1":
                            return SmartStatus.Warning;
                        case "2":
                            return SmartStatus.Critical;
                        default:
                            return SmartStatus.Undefined;
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(LogModule.LogModuleAll, "Cannot detect disks health status: " + ex.Message);
            }

            return SmartStatus.Undefined;
        }

        byte[] ReadSmartData(string deviceId, SmartDataType dataType)
        {
            // The class comes from the enum name, giving MSStorageDriver_ATAPISmartData or
            // MSStorageDriver_FailurePredictThresholds.
            var searcher = new ManagementObjectSearcher("Select * From MSStorageDriver_" + dataType.ToString()) { Scope = new ManagementScope(@"\root\wmi") };
            foreach (ManagementObject data in searcher.Get())
            {
                // Only InstanceName is uppercased before the case-sensitive prefix test against
                // the PNP device id.
                if (data.Properties["InstanceName"].Value.ToString().ToUpper().StartsWith(deviceId))
                {
                    return ((byte[])data.Properties["VendorSpecific"].Value);
                }
            }

            // Thrown when no instance matches; the caller's outer catch turns this into an empty
            // indicator list.
            throw new Exception(String.Format("{0} is not found", dataType));
        }

        SmartStatus CalculateSmartStatusColor(byte current, byte threshold)
        {
            SmartStatus resultStatus = SmartStatus.Normal;

            if (current <= threshold)
            {
                return SmartStatus.Critical;
            }

            // High = 200, Low = 100, High Neg = 252
            int highThreshold = 100;
            // Thresholds of 200 and up use ceiling 252; above 252 the integer division puts the
            // line at or below the threshold, so any current above it is Normal.
            if (threshold >= 200)
            {
                highThreshold = 252;
            }
            else if (threshold >= 100)
            {
                highThreshold = 200;
            }
            int warningThreshold = (highThreshold - threshold) / 2 + threshold;

            if (current < warningThreshold)
            {
                resultStatus = SmartStatus.Warning;
            }
            return resultStatus;
        }

        /// <summary>
        /// Reads the seven raw bytes at offsets 5 to 11 as a little-endian integer: they fill the
        /// low slots of an 8-byte array, which is reversed into big-endian order, printed as hex
        /// and parsed in base 16. E.g. raw 10 27 00 00 00 00 00 gives "2710" after trimming zeros,
        /// i.e. 10000.
        /// </summary>
        long ParseVendorData(byte[] rawData)
        {
            byte[] bytes = new byte[8];
            string hexString = String.Empty;

            // Copy raw data in temp structure
            Array.Copy(rawData, 5, bytes, 0, 7);

            // Convert to HEX string
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
                hexString = BitConverter.ToString(bytes).Replace("-", string.Empty).TrimStart('0');
            }

            // Check length, for value for zero
            if (hexString == string.Empty)
            {
                // All-zero raw bytes trim to an empty string, and "0" makes them parse as 0.
                hexString = "0";
            }

            var value = Convert.ToInt64(hexString, 16);

            // The mask is chosen by the attribute id in byte 0.
            AdjustByParameter(rawData[0], ref value);

            return value;
        }

        /// <summary>
        /// Keeps only the bytes that carry the value for some attributes: power-on hours keep the
        /// low four bytes and temperatures the low byte, e.g. raw 0x00320014001E for Temperature
        /// becomes 0x1E = 30.
        /// </summary>
        void AdjustByParameter(byte type, ref long value)
        {
            SmartIndicatorType indicatorType = ByteToSmartIndicatorType(type);
            switch (indicatorType)
            {
                case SmartIndicatorType.PowerOnHours:
                    // Four bytes used for Power On Hours. Set high four bytes to zero
                    value = value & 0xFFFFFFFF;
                    break;
                case SmartIndicatorType.Temperature:
                case SmartIndicatorType.AirflowTemperature:
                    // One byte used for temperature. Set unused bytes to zero
                    value = value & 0xFF;
                    break;
            }
        }

        /// <summary>
        /// Ids not declared in SmartIndicatorType become Unknown, which the legacy parser names
        /// with the hex id, e.g. "Unknown data type 0xE7".
        /// </summary>
        SmartIndicatorType ByteToSmartIndicatorType(byte b)
        {
            if (Enum.IsDefined(typeof(SmartIndicatorType), b))
            {
                return (SmartIndicatorType)b;
            }
            else
            {
                return SmartIndicatorType.Unknown;
            }
        }
    }
}
