using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class DevCheckUpdatePayload
    {
        /// <summary>
        /// Services starts populated, so DevCheckUpdatePayload.Services.Antivirus.About can be
        /// written straight after construction; the string fields stay null until set.
        /// </summary>
        public DevCheckUpdatePayload()
        {
            Services = new CheckUpdateServices();
        }

        /// <summary>
        /// UA version
        /// </summary>
        [DataMember(Name = "agentVersion")]
        public string AgentVersion { get; set; }

        /// <summary>
        /// Language
        /// </summary>
        [DataMember(Name = "language")]
        public string Language { get; set; }

        /// <summary>
        /// OS type
        /// </summary>
        [DataMember(Name = "os")]
        public string Os { get; set; }

        /// <summary>
        /// Device name type
        /// </summary>
        [DataMember(Name = "name")]
        public string DeviceName { get; set; }

        /// <summary>
        /// Device type
        /// </summary>
        [DataMember(Name = "type")]
        public string DeviceType { get; set; }

        /// <summary>
        /// Device ID
        /// </summary>
        [DataMember(Name = "deviceid")]
        public string DeviceId { get; set; }

        /// <summary>
        /// Random serial number
        /// </summary>
        [DataMember(Name = "rndsnr")]
        public string RandomSerialNumber { get; set; }

        /// <summary>
        /// OS Version
        /// </summary>
        [DataMember(Name = "osversion")]
        public string OsVersion { get; set; }

        /// <summary>
        /// Services Status
        /// </summary>
        [DataMember(Name = "services")]
        public CheckUpdateServices Services { get; set; }

        /// <summary>
        /// Download source
        /// </summary>
        [DataMember(Name = "downloadSource")]
        public string DownloadSource { get; set; }
    }
}
