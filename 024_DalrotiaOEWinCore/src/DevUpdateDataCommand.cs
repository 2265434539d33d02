// The device-update message payload DeviceUpdateDataFactory fills (first commit lacks it).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Builds the payload for one user, given that user's SID.
    /// </summary>
    public interface IDeviceUpdateDataFactory
    {
        DevUpdateDataCommand CreateDeviceUpdateData(string userSid);
    }

    /// <summary>
    /// DataMember names set the wire names; DeviceId, for example, is sent as "deviceId".
    /// </summary>
    [DataContract]
    public class DevUpdateDataCommand : ICloneable
    {
        [DataMember(Name = "deviceId")] public string DeviceId { get; set; }
        [DataMember(Name = "deviceName")] public string DeviceName { get; set; }
        [DataMember(Name = "osVersion")] public string OSVersion { get; set; }
        [DataMember(Name = "osType")] public string OsType { get; set; }
        [DataMember(Name = "servicePack")] public string ServicePack { get; set; }
        [DataMember(Name = "motherBoard")] public MotherBoard MotherBoard { get; set; }
        [DataMember(Name = "cpu")] public CPU CPU { get; set; }
        [DataMember(Name = "memory")] public MemoryInfo Memory { get; set; }
        [DataMember(Name = "graphicCards")] public IEnumerable<GraphicCardInfo> GraphicCards { get; set; }
        [DataMember(Name = "disks")] public IEnumerable<HardDiskInfo> Disks { get; set; }
        [DataMember(Name = "partitions")] public IEnumerable<PartitionInfo> Partitions { get; set; }
        [DataMember(Name = "browsers")] public List<BrowserData> Browsers { get; set; }
        [DataMember(Name = "screenResolution")] public string ScreenResolution { get; set; }
        [DataMember(Name = "partnerId")] public string PartnerId { get; set; }
        [DataMember(Name = "userSid")] public string UserSid { get; set; }
        [DataMember(Name = "trackingId")] public string TrackingId { get; set; }

        /// <summary>A shallow copy: the hardware parts are shared, the per-call fields can be set on the copy.</summary>
        public object Clone()
        {
            // MemberwiseClone copies the property values. Reassigning a string on the copy leaves
            // the original alone, but the MotherBoard, CPU and Memory objects and the collections
            // are the same instances, so changing the Browsers list through either object changes
            // both.
            return MemberwiseClone();
        }
    }
}
