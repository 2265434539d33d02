/*
 * Data contract grouping the status of each product service for an update check, serialized under
 * the short names in its DataMember attributes. Abs and SafeSearch share the BrowsersDataList type
 * but are sent under separate keys.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System.Runtime.Serialization;
    using Dalrotia.OE.AvConnector.Interface;
    using Dalrotia.OE.SpeedupConnector.Interface;
    using Dalrotia.OE.WinCore.Interface;

    [DataContract]
    public class CheckUpdateServices
    {
        [DataMember(Name = "antivirus")]
        public AvStatusData Antivirus { get; set; }

        [DataMember(Name = "abs")]
        public BrowsersDataList Abs { get; set; }

        [DataMember(Name = "safesearch")]
        public BrowsersDataList SafeSearch { get; set; }

        [DataMember(Name = "speedup")]
        public SpeedupStatusData Speedup { get; set; }

        [DataMember(Name = "dropbox")]
        public DropboxStatusData Dropbox { get; set; }
    }
}
