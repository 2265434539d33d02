/*
 * Reports disk health using WMI and the .NET drive list. Fixed logical drives and the physical
 * drives behind them are each enumerated once and cached in fields, so later calls return the same
 * lists. A physical drive is kept only if it backs at least one fixed logical drive, and its
 * overall status comes from the Storage namespace's HealthStatus. Detailed per-attribute data is
 * read from the raw SMART attribute and threshold blocks in root\wmi, decoded from 12-byte records
 * and graded by comparing each current value with its threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.IO;
using System.Management.Instrumentation;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;


namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class SmartStatusService : HostBaseService
    {
        /// <summary>
        /// Cached on first call; drives attached later are not seen by any subsequent call.
        /// </summary>
        public SmartStatusGetLogicalDrivesResponse GetLogicalDrives()
        {
            if (_logicalDriveInfos == null)
            {
                _logicalDriveInfos = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed).ToList();
            }

            return new SmartStatusGetLogicalDrivesResponse { Response = EResponse.OK, DriveInfos = _logicalDriveInfos};
        }

        /// <summary>
        /// The drive is matched by serial number among the cached physical drives; a missing match
        /// or any WMI failure is caught and returned as Error.
        /// </summary>
        public SmartStatusGetStatusResponse GetStatus(SmartStatusGetStatusArgs args)
        {
            try
            {
                var drives = GetPhysicalDrives().DriveInfos;
                var result = drives.FirstOrDefault(drive => args.DriveSerialNumber.Equals(drive.DriveSerialNumber));

                if (result == null)
                {
                    throw new Exception(string.Format("Drive with serial number {0} is not found", args.DriveSerialNumber));
                }

                return new SmartStatusGetStatusResponse
                {
                    Response = EResponse.OK,
                    SmartStatus = result.SmartStatus,
                    SmartIndicators = args.DetailedInfo ? GetSmartIndicators(result.DeviceId) : null
                };
            }

            catch (Exception e)
            {
                Log.Error(LogModule.NetSysMonitor, string.Format("Can't get smart status: {0}", e.Message));

                return new SmartStatusGetStatusResponse
                    {
                        Response = EResponse.Error
                    };
            }
        }

        /// <summary>
        /// Built in two passes: first every WMI disk drive with its logical drive letters, then a
        /// filtered list of those that back a fixed logical drive.
        /// </summary>
        public SmartStatusGetPhysicalDrivesResponse GetPhysicalDrives()
        {
            if (_physicalDriveInfos == null)
            {
                var drivesList = new List<PhysicalDriveInfo>();
                int unknownDrivesCounter = 0;

                var diskQuery = new ManagementObjectSearcher("Select * From Win32_DiskDrive");
                foreach (ManagementObject drive in diskQuery.Get())
                {
                    // Incremented before the try, so each enumerated drive gets its own number
                    // even if skipped; a third drive with no serial becomes "<00000003>".
                    unknownDrivesCounter++;
                    var selectedDriveInfo = new PhysicalDriveInfo();

                    // A null Model or PNPDeviceID makes ToString throw, and the drive is left out
                    // entirely.
                    try
                    {
                        selectedDriveInfo.DriveName = drive["Model"].ToString();
                        selectedDriveInfo.DriveSerialNumber = drive["SerialNumber"] != null
                                                                  ? drive["SerialNumber"].ToString()
                                                                  : "<" +
                                                                    unknownDrivesCounter.ToString("D8") + ">";
                        selectedDriveInfo.DeviceId = drive["PNPDeviceID"].ToString();
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogModule.NetSysMonitor, "Not enough information about drive: " + e.Message);
                        continue;
                    }

                    selectedDriveInfo.LogicalDriveNames = new List<string>();
                    // Letters are collected by walking disk to partition to logical disk
                    // associations, giving names such as "C:".
                    foreach (ManagementObject partition in drive.GetRelated("Win32_DiskPartition"))
                    {
                        foreach (ManagementObject logical in partition.GetRelated("Win32_LogicalDisk"))
                        {
                            selectedDriveInfo.LogicalDriveNames.Add(logical["Name"].ToString());
                        }
                    }
                    if (selectedDriveInfo.LogicalDriveNames.Any())
                    {
                        try
                        {
                            // Uses the raw serial trimmed; if the serial is null, ToString throws
                            // and the status falls back to NoData.
                            selectedDriveInfo.SmartStatus = DriveHealthStatus(drive["SerialNumber"].ToString().Trim());
                        }
                        catch (Exception)
                        {
                            selectedDriveInfo.SmartStatus = SmartStatus.NoData;
                        }

                        drivesList.Add(selectedDriveInfo);
                    }
                }

                _physicalDriveInfos = new List<PhysicalDriveInfo>();

                // DriveInfo names end in a backslash, so "C:\" is trimmed to "C:" to match the WMI
                // logical disk name.
                var logicalDrives = GetLogicalDrives().DriveInfos;
                foreach (var logicalDrive in logicalDrives)
                {
                    var findedDrive =
                        drivesList.FirstOrDefault(
                            item => item.LogicalDriveNames.Contains(logicalDrive.Name.TrimEnd(new[] {'\\'})));

                    if (findedDrive != null)
                    {
                        // A physical drive backing several fixed letters is added once, in the
                        // order its first letter appears.
                        if (_physicalDriveInfos.IndexOf(findedDrive) == -1)
                            _physicalDriveInfos.Add(findedDrive);
                    }
                }
            }

            return new SmartStatusGetPhysicalDrivesResponse { Response = EResponse.OK, DriveInfos = _physicalDriveInfos };
        }

        /// <summary>
        /// Builds one indicator per attribute id from the current-attributes block, then fills in
        /// thresholds and a status from the other block, returning an empty list if anything fails.
        /// </summary>
        private List<SmartIndicator> GetSmartIndicators(string deviceId)
        {
            var smartData = new Dictionary<SmartIndicatorType, SmartIndicator>();
            var buffer = new byte[12];

            try
            {
                foreach (SmartDataType dataType in Enum.GetValues(typeof(SmartDataType)))
                {
                    var data = ReadSmartData(deviceId, dataType);
                    var stream = new MemoryStream(data);

                    // Skips the 2-byte header before the 12-byte attribute records.
                    stream.Read(buffer, 0, 2);
                    while (stream.Read(buffer, 0, 12) > 0)
                    {
                        // An id byte of 0 marks an unused record slot.
                        if (buffer[0] == 0)
                        {
                            continue;
                        }

                        var smartIndicatorType = ByteToSmartIndicatorType(buffer[0]);

                        if (dataType == SmartDataType.CurrentSmartAttributes)
                        {
                            // Every id not in the indicator enum maps to Unknown, so only the
                            // first unknown attribute is kept and later ones are logged as
                            // duplicates.
                            if (smartData.ContainsKey(smartIndicatorType))
                            {
                                Log.Warning(LogModule.NetSysMonitor,
                                         String.Format("More than one smart indicator {0} is found", smartIndicatorType));
                                continue;
                            }

                            // Record layout used here: byte 0 is the id, 3 the current value, 4
                            // the worst value, and 5 to 11 the raw value.
                            var indicator = new SmartIndicator
                                {
                                    Name = smartIndicatorType != SmartIndicatorType.Unknown ? smartIndicatorType.ToString() : String.Format("Unknown data type 0x{0:X2}", buffer[0]),
                                    Current = buffer[3],
                                    Worst = buffer[4],
                                    VendorData = ParseVendorData(buffer),
                                };
                            
                            smartData.Add(smartIndicatorType, indicator);
                        }
                        else
                        {
                            // Relies on the indicator created from the current-attributes block;
                            // an id missing there throws, and the whole result becomes an empty
                            // list.
                            var indicator = smartData[smartIndicatorType];

                            indicator.Threshold = buffer[1];
                            indicator.SmartStatus = CalculateSmartStatusColor((byte)indicator.Current, (byte)indicator.Threshold);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.NetSysMonitor, String.Format("Can't get smart status details for deviceId {0}, error = {1}", deviceId, e.Message));

                return new List<SmartIndicator>();

            }

            return smartData.Select(item => item.Value).ToList();
        }

        private SmartStatus DriveHealthStatus(string serialNumber)
        {
            try
            {
                // Backslashes and single quotes are escaped so the serial stays inside the WQL
                // string literal.
                ManagementObjectSearcher managemenSearcher = 
                    new ManagementObjectSearcher(@"root\Microsoft\Windows\Storage",
                                   "SELECT * FROM MSFT_PhysicalDisk WHERE SerialNumber = '" +
                                   (serialNumber ?? String.Empty).Replace("\\", "\\\\").Replace("'", "\\'") + "'");
                foreach (ManagementObject managementObject in managemenSearcher.Get())
                {
                    // The first matching disk decides; no match or an exception leaves NoData.
                    switch (managementObject["HealthStatus"].ToString())
                    {
                        case "0":
                            // HealthStatus: Healthy.
                            return SmartStatus.Healthy;
                        case "1":
                            // HealthStatus: Degraded.
                            return SmartStatus.Degraded;
                        case "2":
                            // HealthStatus: Failed.
                            return SmartStatus.Failed;
                        default:
                            return SmartStatus.NoData;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.All, "Cannot detect disks health status: " + e.Message);
            }
            return SmartStatus.NoData;
        }

        private byte[] ReadSmartData(string deviceId, SmartDataType dataType)
        {
            // The WMI class name is built from the enum member name, queried in root\wmi.
            var searcher = new ManagementObjectSearcher(string.Format("Select * From MSStorageDriver_{0}", dataType));
            searcher.Scope = new ManagementScope(@"root\wmi");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                // Only the instance name is upper-cased, so the device id must already be upper
                // case to match.
                if (queryObj.Properties["InstanceName"].Value.ToString().ToUpper().StartsWith(deviceId))
                {
                    byte[] result = (byte[]) queryObj.Properties["VendorSpecific"].Value;
                    return result;
                }
            }

            throw new Exception(string.Format("{0} is not found", dataType));
        }

        /// <summary>
        /// With threshold 50 the edge is 100 and the danger zone is (100-50)/2+50 = 75, so current
        /// 80 is Healthy, 60 is Degraded and 50 is Failed; with threshold 120 the edge is 200 and
        /// the zone is 160.
        /// </summary>
        private SmartStatus CalculateSmartStatusColor(byte current, byte threshold)
        {
            SmartStatus result = SmartStatus.Healthy;

            if (current <= threshold)
            {
                return SmartStatus.Failed;
            }

            int dangerZoneEdge = 100;

            if (threshold >= 200)
            {
                dangerZoneEdge = 252;
            }
            else if (threshold >= 100)
            {
                dangerZoneEdge = 200;
            }

            int dangerZone = (dangerZoneEdge - threshold)/2 + threshold;

            if (current < dangerZone)
            {
                result = SmartStatus.Degraded;
            }

            return result;
        }

        /// <summary>
        /// Decodes the 7-byte little-endian raw value into a 64-bit number by reversing it into hex
        /// text and parsing that as base 16.
        /// </summary>
        private long ParseVendorData(byte[] rawData)
        {
            byte[] raw = new byte[8];
            string valueInStrFormat = String.Empty;
            Int64 value = 0;

            // The eighth byte stays zero, so after the reverse it becomes the leading hex digits
            // and is trimmed.
            Array.Copy(rawData, 5, raw, 0, 7);

            // Raw bytes 10 27 00 00 00 00 00 give "0000000000002710", which trims to "2710" and
            // parses to 10000; on a big-endian host the string stays empty and the value is 0.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(raw);
                string tempStrValue = BitConverter.ToString(raw).Replace("-", String.Empty);
                valueInStrFormat = tempStrValue.TrimStart(new[] { '0' });
            }

            // A raw value of all zeros trims to an empty string, which Convert.ToInt64 would
            // reject.
            if (valueInStrFormat == String.Empty)
            {
                valueInStrFormat = "0";
            }

            value = Convert.ToInt64(valueInStrFormat, 16);
            AdjustByParameter(rawData[0], ref value);
            return value;
        }

        /// <summary>
        /// This procedure adjust raw value by needed byte parameter.
        /// </summary>
        //http://msdn.microsoft.com/en-us/library/ee416267(v=vs.85).aspx#temp_value
        private void AdjustByParameter(byte type, ref Int64 value)
        {
            // Temperature keeps only the low byte, so 0x1E0032 becomes 0x32 (50); power-on hours
            // keep the low 32 bits; all other attributes are left unchanged.
            switch (ByteToSmartIndicatorType(type))
            {
                case SmartIndicatorType.AirflowTemperature:
                    value = value & 0xFF;
                    break;
                case SmartIndicatorType.PowerOnHours:
                    value = value & 0xFFFFFFFF;
                    break;
            }
        }

        /// <summary>
        /// Ids with no member in the indicator enum collapse to Unknown.
        /// </summary>
        private SmartIndicatorType ByteToSmartIndicatorType(byte b)
        {
            if (Enum.IsDefined(typeof(SmartIndicatorType), b))
            {
                return (SmartIndicatorType)b;
            }

            return SmartIndicatorType.Unknown;
        }
    }
}
