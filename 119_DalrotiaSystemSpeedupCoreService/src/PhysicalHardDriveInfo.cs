/*
 * Describes physical drives and their SMART readings: a drive record holds its name, serial
 * number, device id, overall SMART status and the logical drive names on it, while an indicator
 * holds one attribute's readings.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class PhysicalDriveInfo
    {
        public SmartStatus SmartStatus { get; set; }
        public string DriveName { get; set; }
        public string DriveSerialNumber { get; set; }
        public string DeviceId { get; set; }
        public List<string> LogicalDriveNames { get; set; }
    }

    [Serializable]
    public class SmartIndicator
    {
        public string Name { get; set; }
        /// <summary>
        /// Current, Worst and Threshold are bytes, so each lies in 0..255; VendorData is a long.
        /// </summary>
        public byte Current { get; set; }
        public byte Worst { get; set; }
        public byte Threshold { get; set; }
        public long VendorData { get; set; }
        public SmartStatus SmartStatus { get; set; }
        public bool IsNvme { get; set; }
    }
}
