/*
 * JSON data contract for one drive partition: its letter, plus total and available space as
 * nullable unsigned sizes that stay null when not set.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class PartitionInfo
    {
        [DataMember(Name = "letter")]
        public string Letter { get; set; }

        [DataMember(Name = "totalSpace")]
        public ulong? TotalSpace { get; set; }

        [DataMember(Name = "availableSpace")]
        public ulong? AvailableSpace { get; set; }
    }
}
