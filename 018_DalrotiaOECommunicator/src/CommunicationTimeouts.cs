/*
 * Holds process-wide timeout settings in milliseconds: connect 10 s, execute request 20 s, and a
 * reconnect wait between 1 s and 60 s. The connect and execute-request values can be set, and
 * because the fields are static, a change applies to every reader. The TimeSpan properties convert
 * on each read, so ConnectTimeoutTimeSpan reflects a later change to ConnectTimeoutMs.
 */
using System;

namespace Dalrotia.OE.Communicator
{
    internal static class CommunicationTimeouts
    {
        #region fields

        private static int connectTimeout = 10000;
        private static int executeRequestTimeout = 20000;

        /// <summary>
        /// The reconnect bounds have no setters, so they stay at 1000 and 60000 ms.
        /// </summary>
        private static int minWaitBeforeReconnectMs = 1000;
        private static int maxWaitBeforeReconnectMs = 60000;

        #endregion

        #region Properties

        public static TimeSpan MinWaitBeforeReconnectTimeSpan { get { return TimeSpan.FromMilliseconds(minWaitBeforeReconnectMs); } }
        public static TimeSpan MaxWaitBeforeReconnectTimeSpan { get { return TimeSpan.FromMilliseconds(maxWaitBeforeReconnectMs); } }

        public static TimeSpan ConnectTimeoutTimeSpan { get { return TimeSpan.FromMilliseconds(connectTimeout); } }
        public static int ConnectTimeoutMs
        {
            get { return connectTimeout; }
            set { connectTimeout = value; }
        }

        public static int ExecuteRequestRequestTimeoutMs
        {
            get { return executeRequestTimeout; }
            set { executeRequestTimeout = value; }
        }

        #endregion
    }
}
