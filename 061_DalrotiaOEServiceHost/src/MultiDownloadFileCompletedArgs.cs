/*
 * Combines completion data from several downloads, keyed by Guid, into totals. Progress and speed
 * are averaged over the downloads, byte counts are summed, and each total is converted to int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.FileDownloader;

namespace Dalrotia.OE.ServiceHost
{
    public class MultiDownloadFileCompletedArgs : EventArgs
    {
        public Dictionary<Guid, DownloadFileCompletedArgs> Downloads { get; private set; }
        public int TotalProgress { get; private set; }
        public int TotalDownloadSpeedInKiloBytes { get; private set; }
        public int TotalBytesReceived { get; private set; }
        public int TotalBytes { get; private set; }

        public MultiDownloadFileCompletedArgs(Dictionary<Guid, DownloadFileCompletedArgs> downloadFileCompletedArgs)
        {
            // Convert.ToInt32 rounds a double to the nearest integer and sends halves to the even
            // neighbour. An average of 50.5 becomes 50, and 51.5 becomes 52.
            TotalProgress = global::System.Convert.ToInt32(downloadFileCompletedArgs.Values.Average(arg => arg.DownloadProgress));
            TotalDownloadSpeedInKiloBytes = global::System.Convert.ToInt32(downloadFileCompletedArgs.Values.Average(arg => arg.DownloadSpeedInKiloBytesPerSecond));
            // Byte counts are summed and then narrowed to int, so a total beyond int.MaxValue
            // is capped at int.MaxValue.
            TotalBytesReceived = global::System.Convert.ToInt32(Math.Min(downloadFileCompletedArgs.Values.Sum(arg => arg.BytesReceived), int.MaxValue));
            TotalBytes = global::System.Convert.ToInt32(Math.Min(downloadFileCompletedArgs.Values.Sum(arg => arg.BytesTotal), int.MaxValue));
            // Keeps the passed dictionary itself, so the per-download entries stay available next
            // to the totals.
            Downloads = downloadFileCompletedArgs;
        }
    }
}
