using System;

using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Represents the result of a call to GetNetworkTraffic
    /// </summary>
    [Serializable]
    public class NetworkTrafficResponse: DefaultResponse
    {
        /// <summary>
        /// Null unless the service fills it.
        /// </summary>
        public NetworkTraffic Traffic { get; set; }
    }

    /// <summary>
    /// Represents the status of the NetworkTraffic.
    /// </summary>
    [Serializable]
    public class NetworkTraffic
    {
        /// <summary>
        /// Byte counts are Int32, so they cover at most about 2 GB per reading.
        /// </summary>
        public int BytesReceived { get; set; }
        public int BytesSend { get; set; }
    }

}
