/*
 * Serves as the device status that wraps the scan result, service states and general info in a
 * nested object under "status". It adds a checksum derived from that nested object. The checksum
 * covers only the inner object, so it never feeds back into itself.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.AvConnector.Interface;
using ServiceStack.Text;
using System.Runtime.Serialization;

namespace Dalrotia.OE.AvConnector
{
    [DataContract]
    public class AvStatusData : IDeviceStatus
    {
        [DataContract]
        public class StatusData
        {
            public StatusData(AvLastScanResultData lastScanResult, AvServicesStatusData servicesStatusData, AvGeneralInfoData generalInfoData)
            {
                LastScanResult = lastScanResult;
                GeneralInfoData = generalInfoData;
                Services = servicesStatusData;
            }

            [DataMember(Name = "lscan")]
            public AvLastScanResultData LastScanResult { get; set; }

            [DataMember(Name = "svc")]
            public AvServicesStatusData Services { get; set; }

            [DataMember(Name = "about")]
            public AvGeneralInfoData GeneralInfoData { get; set; }
        }

        public AvStatusData(AvLastScanResultData lastScanResult, AvServicesStatusData servicesStatusData, AvGeneralInfoData generalInfoData)
        {
            Status = new StatusData(lastScanResult, servicesStatusData, generalInfoData);
        }

        /// <summary>
        /// Leaves Status null, so CheckSum yields an empty string until a status is assigned.
        /// </summary>
        protected AvStatusData()
        {
            Status = null;
        }

        [DataMember(Name = "status")]
        public StatusData Status { get; set; }

        /// <summary>
        /// Recomputed on every read with no caching, so it follows any change to Status or its
        /// children. As a data member, it is serialized next to "status".
        /// </summary>
        [DataMember(Name = "checksum")]
        public string CheckSum
        {
            get
            {
                if (null == Status)
                {
                    return string.Empty;
                }
                // ServiceStack serializes the inner object to JSON, so the checksum depends on
                // that serializer's property order and formatting.
                JsonSerializer<StatusData> jsonSerializer = new JsonSerializer<StatusData>();
                string jsonString = jsonSerializer.SerializeToString(Status);
                // The "X" format gives uppercase hex with no leading zeros, e.g. a value of 255
                // becomes "FF".
                return CRC32.Compute(jsonString).ToString("X");
            }
        }
    }
}
