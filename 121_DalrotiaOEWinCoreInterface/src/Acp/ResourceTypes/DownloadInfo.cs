/*
 * Data contract for download progress: an int progress, long byte counts, and nullable double
 * figures for time remaining and speed. The two nullable members can stay null, while the others
 * default to zero.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract]
    public class DownloadInfo
    {
        [DataMember(Name = "progress")]
        public int Progress { get; set; }

        [DataMember(Name = "bytes_received")]
        public long BytesReceived { get; set; }

        [DataMember(Name = "bytes_total")]
        public long TotalBytesToReceive { get; set; }

        [DataMember(Name = "seconds_remaining")]
        public double? SecondsRemaining { get; set; }

        [DataMember(Name = "download_speed")]
        public double? DownloadSpeed { get; set; }
    }
}
