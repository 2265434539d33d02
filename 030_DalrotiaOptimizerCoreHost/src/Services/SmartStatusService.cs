/*
 * Reports disk health for the host by combining Windows Management Instrumentation queries with
 * the fixed logical drives that the .NET DriveInfo API sees. GetPhysicalDrives builds a cached
 * list of physical disks that back at least one fixed volume, each with an overall health status
 * read from the Storage namespace. GetStatus looks a disk up in that list by serial number. When
 * detailed info is asked for, it reads the raw attribute and threshold tables from the WMI
 * namespace and decodes them into per-attribute indicators. Both drive lists are cached in fields
 * on first use and never refreshed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class SmartStatusService : HostBaseService, ISmartStatusServiceHost
    {
        /// <summary>
        /// Each member name is appended to "MSStorageDriver_" to form a WMI class name. The
        /// declaration order matters: GetSmartIndicators must read the attribute table before the
        /// threshold table, because the threshold pass updates entries the first pass created.
        /// </summary>
        private enum SmartDataType
        {
            ATAPISmartData,
            FailurePredictThresholds
        }

        /// <summary>
        /// Cache filled by GetPhysicalDrives. It stays null if that method fails before assigning
        /// it, so a later call tries again.
        /// </summary>
        private List<PhysicalDriveInfo> _physicalDriveInfos;
        /// <summary>
        /// Cache of fixed drives taken on the first call. Drives mounted later are not seen.
        /// </summary>
        private List<DriveInfo> _logicalDriveInfos;
        
        #region ISmartStatusServiceHost

        public SmartStatusGetLogicalDrivesResponse GetLogicalDrives()
        {
            if (_logicalDriveInfos == null)
            {
                // Only fixed drives are kept, which excludes removable, network and optical
                // volumes.
                _logicalDriveInfos = DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Fixed).ToList();
            }

            return new SmartStatusGetLogicalDrivesResponse
                {
                    Response = EResponse.Success,
                    DriveInfos = _logicalDriveInfos
                };       
        }

        #region ISmartStatus

        public SmartStatusGetStatusResponse GetStatus(SmartStatusGetStatusArgs args)
        {
            try
            {
                var physicalDrives = GetPhysicalDrives().DriveInfos;
                // The match is an exact string comparison. A null serial in the arguments throws
                // here and ends in the Fail response below.
                var driveInfo = physicalDrives.FirstOrDefault(drive => args.DriveSerialNumber.Equals(drive.DriveSerialNumber));
                if (driveInfo == null)
                {
                    throw new Exception(String.Format("Drive with serial number {0} is not found", args.DriveSerialNumber));
                }
                return new SmartStatusGetStatusResponse
                    {
                        Response = EResponse.Success,
                        SmartStatus = driveInfo.SmartStatus,
                        SmartIndicators = args.DetailedInfo ? GetSmartIndicators(driveInfo.DeviceId) : null
                    };

            }
            catch (Exception ex)
            {
                // Any failure, including an unknown serial or a null drive cache, is reported as
                // Fail rather than thrown.
                Log.Error(LogModule.Host, String.Format("Can't get smart status: {0}", ex.Message));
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
                    List<PhysicalDriveInfo> diskDriveInfos = new List<PhysicalDriveInfo>();
                    System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("Select * From Win32_DiskDrive");

                    // The counter advances for every disk WMI returns, including ones skipped
                    // below. A disk without a serial therefore gets a stable placeholder by
                    // position, such as "<00000003>" for the third disk.
                    int physicalDriveNumber = 0;
                    foreach (System.Management.ManagementObject obj in searcher.Get())
                    {
                        physicalDriveNumber++;
                        var physicalDriveInfo = new PhysicalDriveInfo();

                        try
                        {
                            // A missing Model or PNPDeviceID makes ToString throw, so the disk is
                            // logged and skipped.
                            physicalDriveInfo.DriveName = obj["Model"].ToString();
                            physicalDriveInfo.DriveSerialNumber = (obj["SerialNumber"] != null)
                                                                      ? obj["SerialNumber"].ToString()
                                                                      : "<" + physicalDriveNumber.ToString("D8") + ">";
                            physicalDriveInfo.DeviceId = obj["PNPDeviceID"].ToString();
                        }
                        catch(Exception ex)
                        {
                            Log.Error(LogModule.Host, "Not enough information about drive: " + ex.Message);
                            continue;
                        }

                        physicalDriveInfo.LogicalDriveNames = new List<string>();

                        // Walks disk to partition to logical disk to collect volume names such as
                        // "C:". These names are matched against DriveInfo names later.
                        foreach (System.Management.ManagementObject b in obj.GetRelated("Win32_DiskPartition"))
                        {
                            foreach (System.Management.ManagementObject c in b.GetRelated("Win32_LogicalDisk"))
                                physicalDriveInfo.LogicalDriveNames.Add(c["Name"].ToString());
                        }
                        // Disks with no mounted volume are dropped here. The health lookup is only
                        // done for disks that are kept.
                        if (physicalDriveInfo.LogicalDriveNames.Any())
                        {
                            try
                            {
                                // This reads the raw SerialNumber again rather than the
                                // placeholder. When it is null the resulting exception maps the
                                // status to Unknown.
                                physicalDriveInfo.SmartStatus = DriveHealthStatus(obj["SerialNumber"].ToString().Trim());
                            }
                            catch (Exception)
                            {
                                physicalDriveInfo.SmartStatus = SmartStatus.Unknown;
                            }
                            diskDriveInfos.Add(physicalDriveInfo);
                        }
                    }

                    _physicalDriveInfos = new List<PhysicalDriveInfo>();
                    // Second pass: keeps only disks that back a fixed logical drive. The output
                    // follows the order of the logical drives.
                    List<DriveInfo> logicalDrives = GetLogicalDrives().DriveInfos;
                    foreach (DriveInfo logicalDrive in logicalDrives)
                    {
                        var physicalDriveInfo =
                            diskDriveInfos.FirstOrDefault(
                                item => item.LogicalDriveNames.Contains(logicalDrive.Name.TrimEnd('\\')));
                        // A disk with several volumes would be found once per volume. The
                        // reference check keeps one entry.
                        if (physicalDriveInfo != null && _physicalDriveInfos.IndexOf(physicalDriveInfo)==-1)
                        {
                            _physicalDriveInfos.Add(physicalDriveInfo);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.SmartStatus, "Cannot get physical drives: " + e.Message);
                }
            }

            return new SmartStatusGetPhysicalDrivesResponse
            {
                Response = EResponse.Success,
                DriveInfos = _physicalDriveInfos
            };
        }
        #endregion
        #endregion

        #region Help functions

        private List<SmartIndicator> GetSmartIndicators(string deviceId)
        {
            var smartIndicators = new Dictionary<SmartIndicatorType, SmartIndicator>();
            // Each attribute record is 12 bytes after a 2-byte table header. Byte 0 is the
            // attribute id, bytes 3 and 4 are the current and worst values, bytes 5 to 11 are the
            // raw value, and in the threshold table byte 1 is the threshold.
            const int cElementSize = 12;
            // This buffer is reused for every record, and is also the target for the header bytes
            // that are discarded.
            var smartRawData = new byte[cElementSize];
            try
            {
                foreach (SmartDataType dataType in Enum.GetValues(typeof(SmartDataType)))
                {
                    byte[] rawData = ReadSmartData(deviceId, dataType);                  
                    // try to parse rawData. rawData.length --> count of records inside + header
                    var memoryStream = new MemoryStream(rawData);
                    //skip rawData header
                    memoryStream.Read(smartRawData, 0, 2);
                    while (memoryStream.Read(smartRawData, 0, cElementSize) > 0)
                    {
                        // A zero id marks an unused slot in the table.
                        if (smartRawData[0] == 0x0)
                        {
                            continue;
                        }

                        // Ids not defined in SmartIndicatorType all map to Unknown, so at most one
                        // unknown attribute is kept per drive.
                        var smartIndicatorType = ByteToSmartIndicatorType(smartRawData[0]);
                        if (dataType.Equals(SmartDataType.ATAPISmartData))
                        {
                            if (smartIndicators.ContainsKey(smartIndicatorType))
                            {
                                Log.Warning(LogModule.Host, String.Format("More than one smart indicator {0} is found", smartIndicatorType));
                                continue;
                            }
            
                            var smartIndicator = new SmartIndicator
                                {
                                    Name = smartIndicatorType != SmartIndicatorType.Unknown ? smartIndicatorType.ToString() : String.Format("Unknown data type 0x{0:X2}", smartRawData[0]),
                                    Current = smartRawData[3],
                                    Worst = smartRawData[4],
                                    VendorData = ParseVendorData(smartRawData)
                                };
                            smartIndicators.Add(smartIndicatorType, smartIndicator);
                        }
                        else
                        {
                            // The threshold pass relies on the attribute pass having added this
                            // id.
                            var smartIndicator = smartIndicators[smartIndicatorType]; 
                            smartIndicator.Threshold = smartRawData[1];
                            // The colour can only be computed once both the current value and the
                            // threshold are known.
                            smartIndicator.SmartStatus = CalculateSmartStatusColor(smartIndicator.Current, smartIndicator.Threshold);
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Host, String.Format("Can't get smart status details for deviceId {0}, error = {1}", deviceId, e.Message));
                // Any read or parse failure yields an empty list rather than partial data.
                return new List<SmartIndicator>();
            }
            return smartIndicators.Select(item => item.Value).ToList();
        }

        SmartStatus DriveHealthStatus(string serialNumber)
        {
            try
            {
                // Escapes the serial for a WQL string literal. Backslashes are doubled first so
                // the backslashes added before quotes are not doubled again.
                var escapedSerialNumber = serialNumber.Replace("\\", "\\\\").Replace("'", "\\'");
                var searcher =
                        new System.Management.ManagementObjectSearcher(
                            @"root\Microsoft\Windows\Storage",
                            "SELECT * FROM MSFT_PhysicalDisk " +
                            "WHERE SerialNumber = '" + escapedSerialNumber + "'");

                foreach (System.Management.ManagementObject queryObj in searcher.Get())
                {
                    // The first matching disk decides the result. The codes 0, 1 and 2 become
                    // Good, Warning and Bad, and any other code becomes Unknown.
                    switch (queryObj["HealthStatus"].ToString())
                    {
                        case "0":
                            return SmartStatus.Good;
                        case "1":
                            return SmartStatus.Warning;
                        case "2":
                            return SmartStatus.Bad;
                        default:
                            return SmartStatus.Unknown;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Undefined, "Cannot detect disks health status: " + ex.Message);
            }
            // Reached when no disk matches the serial or the query fails.
            return SmartStatus.Unknown;
        }

        byte[] ReadSmartData(string deviceId, SmartDataType dataType)
        {
            // The enum member name completes the class name, for example
            // MSStorageDriver_FailurePredictThresholds.
            var searcher = new System.Management.ManagementObjectSearcher("Select * From MSStorageDriver_" + dataType);
            searcher.Scope = new System.Management.ManagementScope(@"\root\wmi");
            foreach (System.Management.ManagementObject queryObj in searcher.Get())
            {
                // Instance names are upper-cased and compared by prefix with the PNP device id of
                // the disk.
                if (queryObj.Properties["InstanceName"].Value.ToString().ToUpper().StartsWith(deviceId))
                {
                    var rawDataObjectSeen = queryObj.Properties["VendorSpecific"];
                    var rawDataBytes = (byte[])rawDataObjectSeen.Value;
                    return rawDataBytes;
                }
            }
            // The thrown exception propagates to GetSmartIndicators, which then returns an empty
            // list.
            throw new Exception(String.Format("{0} is not found", dataType));
        }

        /// <summary>
        /// Classifies an attribute value against its threshold. A value at or below the threshold
        /// is Bad. A value below the midpoint between the threshold and a ceiling is Warning. The
        /// ceiling is 100, or 200 or 252 for higher thresholds. Example: threshold 50 gives ceiling
        /// 100 and midpoint 75, so 60 is Warning and 90 is Good. Threshold 140 gives ceiling 200
        /// and midpoint 170.
        /// </summary>
        SmartStatus CalculateSmartStatusColor(byte current, byte threshold)
        {
            var status = SmartStatus.Good;
            if (current <= threshold)
            {
                return SmartStatus.Bad;
            }
            // Forecast how many points does the drive hold before threshold exceeded
            int capacity = 100;
            // exceeded == 252
            if (threshold >= 200)
            {
                capacity = 252;
            }
            else if(threshold >= 100)
            {
                capacity = 200;
            }
            // Find middle value between capacity (or 252) and threshold
            int middle = ((int)capacity - threshold) / 2 + threshold;
            // Check if data is close to middle value
            if (current < middle)
            {
                status = SmartStatus.Warning;
            }
            return status;
        }

        long ParseVendorData(byte[] rawData)
        {
            var vendorData = new byte[8];
            var output = String.Empty;

            // Copies raw bytes 5 to 11 into the first seven slots. The eighth slot stays zero so
            // the value fits a non-negative Int64.
            Array.Copy(rawData, 5, vendorData, 0, 7);

            // Seek and read Attribute Vendor data
            if (BitConverter.IsLittleEndian)
            {
                // Reversing puts the most significant byte first, so the hex string reads the raw
                // bytes as a little-endian number. Example: bytes 5 and 6 equal to 0x10 and 0x02
                // give "0000000000000210", which trims to "210", which is 528.
                Array.Reverse(vendorData);
                string hexString = BitConverter.ToString(vendorData).Replace("-", String.Empty);
                output = hexString.TrimStart(new[] { '0' });
            }
                       
            if (output == String.Empty)
            {
                // An all-zero raw value trims to an empty string, which Convert.ToInt64 cannot
                // parse.
                output = "0";
            }

            var vendorDataLong = Convert.ToInt64(output, 16);

            // Keeps only the meaningful low bytes for attributes whose raw field packs extra data.
            AdjustByParameter(rawData[0], ref vendorDataLong);

            return vendorDataLong; 
        }

        void AdjustByParameter(byte type, ref long value)
        {
            var enumType = ByteToSmartIndicatorType(type);
            switch (enumType)
            {
                // This type of data can be counted as a number of degrees
                case SmartIndicatorType.AirflowTemperature:
                    {
                        // Keeps raw byte 5 only, the low byte of the parsed value.
                        value = value & 0xff;
                        break;
                    }
                // This type of data can be counted as a number of hours and minutes, where hours are stored as a 4-byte value and minutes are stored as one byte.
                case SmartIndicatorType.PowerOnHours:
                    {
                        // Keeps raw bytes 5 to 8, the low four bytes, and drops the minutes byte
                        // above them.
                        value = value & 0xffffffff;
                        break;
                    }
            }
        }

        SmartIndicatorType ByteToSmartIndicatorType(byte b)
        {
            // The byte is boxed as a byte, so IsDefined only accepts this when the underlying type
            // of SmartIndicatorType is byte. Ids not among its values return Unknown.
            if (Enum.IsDefined(typeof(SmartIndicatorType), b))
            {
                return (SmartIndicatorType) b;
            }
            return SmartIndicatorType.Unknown;
        }

        #endregion
    }
}
