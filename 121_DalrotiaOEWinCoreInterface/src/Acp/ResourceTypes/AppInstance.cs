/*
 * Data contract named app-instances that describes one app instance: its download source, state,
 * bundle id, service, status, version, and the dates it was added, updated and churned.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "app-instances")]
    public class AppInstance
    {
        [DataMember(Name = "download_source")]
        public string DownloadSource { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        [DataMember(Name = "bundle_id")]
        public string BundleId { get; set; }

        /// <summary>
        /// All three dates stay plain strings, and nothing in this class parses or checks them, so
        /// their format is left to whoever writes and reads them.
        /// </summary>
        [DataMember(Name = "date_added")]
        public string DateAdded { get; set; }

        [DataMember(Name = "date_updated")]
        public string DateUpdated { get; set; }

        [DataMember(Name = "date_churned")]
        public string DateChurned { get; set; }

        [DataMember(Name = "service")]
        public string Service { get; set; }

        [DataMember(Name = "app_status")]
        public string AppStatus { get; set; }

        [DataMember(Name = "app_version")]
        public string AppVersion { get; set; }
    }
}
