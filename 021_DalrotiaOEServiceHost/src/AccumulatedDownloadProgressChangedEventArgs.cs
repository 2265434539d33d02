/*
 * Immutable event data for accumulated download progress. The caller supplies bytes received,
 * total bytes expected and a percentage; none of these are computed or checked against each other
 * here.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public class AccumulatedDownloadProgressChangedEventArgs : EventArgs
    {
        private readonly long bytesReceived;
        private readonly long totalBytesToReceive;
        private readonly int progressPercentage;
        /// <summary>
        /// Optional and null by default.
        /// </summary>
        private readonly object userState;

        public AccumulatedDownloadProgressChangedEventArgs(long bytesReceived, long totalBytesToReceive, int progressPercentage, object userState = null)
        {
            this.bytesReceived = bytesReceived;
            this.totalBytesToReceive = totalBytesToReceive;
            this.progressPercentage = progressPercentage;
            this.userState = userState;
        }

        public long BytesReceived
        {
            get { return bytesReceived; }
        }

        public long TotalBytesToReceive
        {
            get { return totalBytesToReceive; }
        }

        public int ProgressPercentage
        {
            get { return progressPercentage; }
        }

        /// <summary>
        /// Because this property is private, the user state is stored but cannot be read outside
        /// this class.
        /// </summary>
        private object UserState
        {
            get { return userState; }
        }
    }
}
