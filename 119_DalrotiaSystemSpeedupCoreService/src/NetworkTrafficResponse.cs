/*
 * Response carrying one NetworkTraffic sample, with received and sent byte counts.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class NetworkTrafficResponse : DefaultResponse
    {
        public NetworkTraffic Traffic { get; set; }
    }

    [Serializable]
    public class NetworkTraffic
    {
        /// <summary>
        /// Both counters are int, so values are limited to the int range.
        /// </summary>
        public int BytesReceived { get; set; }
        public int BytesSend { get; set; }
    }
}
