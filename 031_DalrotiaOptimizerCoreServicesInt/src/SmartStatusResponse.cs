using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Represents the result of a call to GetPhysicalDrives
    /// </summary>
    [Serializable]
    public class PhysicalDriveInfo
    {
        /// <summary>
        /// Returns the combined drive status
        /// </summary>
        public SmartStatus SmartStatus { get; set; }
        /// <summary>
        /// Returns the physical drive name
        /// </summary>
        public string DriveName { get; set; }
        /// <summary>
        /// Returns the physical drive serial number
        /// </summary>
        public string DriveSerialNumber { get; set; }
        /// <summary>
        /// Returns the wmi device id path
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// Returns the corresponding logical drives names
        /// </summary>
        public List<string> LogicalDriveNames { get; set; }
    }

    /// <summary>
    /// A single S.M.A.R.T. attribute. Current and Worst are compared against Threshold to derive
    /// SmartStatus.
    /// </summary>
    [Serializable]
    public class SmartIndicator
    {
        /// <summary>
        /// Display name of the indicator
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Current value of the indicator
        /// </summary>
        public Byte Current { get; set; }
        /// <summary>
        /// Worst value of the indicator
        /// </summary>
        public Byte Worst { get; set; }
        /// <summary>
        /// Threshold value of the indicator
        /// </summary>
        public Byte Threshold { get; set; }
        /// <summary>
        /// Vendor data value of the indicator
        /// </summary>
        public Int64 VendorData { get; set; }
        /// <summary>
        /// Smart status derived from threshold compare
        /// </summary>
        public SmartStatus SmartStatus { get; set; }
    }

    /// <summary>
    /// Represents the result of a call to GetPhysicalDrives
    /// </summary>
    [Serializable]
    public class SmartStatusGetPhysicalDrivesResponse : DefaultResponse
    {
        /// <summary>
        /// The list of physical drives returned by GetPhysicalDrives.
        /// </summary>
        public List<PhysicalDriveInfo> DriveInfos { get; set; }
    }

    /// <summary>
    /// Represents the result of a call to GetLogicalDrives
    /// </summary>
    [Serializable]
    public class SmartStatusGetLogicalDrivesResponse : DefaultResponse
    {
        /// <summary>
        /// Uses System.IO.DriveInfo directly, so every field it carries has to cross the service
        /// boundary.
        /// </summary>
        public List<DriveInfo> DriveInfos { get; set; }
    }

    /// <summary>
    /// Represents the result of a call to GetStatus
    /// </summary>
    [Serializable]
    public class SmartStatusGetStatusResponse : DefaultResponse
    {
        public SmartStatus SmartStatus { get; set; }
        /// <summary>
        /// Per-attribute details behind the combined SmartStatus.
        /// </summary>
        public List<SmartIndicator> SmartIndicators { get; set; }
    }
}
