/*
 * Carries a finished download's package list, which is the same instance given to Start, together
 * with the downloader's per-file results and totals.
 */
using System;
using System.Collections.Generic;
using Dalrotia.FileDownloader;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public class SynchronizedDownloaderCompletedEventArgs : EventArgs
    {
        public SynchronizedDownloaderCompletedEventArgs(List<DownloadPackage> packageItems, MultiDownloadFileCompletedArgs multiDownloadFileCompletedArgs)
        {
            PackageItems = packageItems;
            MultiDownloadFileCompletedArgs = multiDownloadFileCompletedArgs;
        }

        public List<DownloadPackage> PackageItems { get; private set; }

        public MultiDownloadFileCompletedArgs MultiDownloadFileCompletedArgs { get; private set; }
    }
}
