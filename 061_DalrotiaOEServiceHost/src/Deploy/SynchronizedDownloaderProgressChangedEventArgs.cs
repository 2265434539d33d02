/*
 * Pairs a running download's package list with the downloader's progress report, which is passed
 * on without change. The list is the same instance given to Start, and listeners use it to find
 * their request.
 */
using System;
using System.Collections.Generic;
using Dalrotia.FileDownloader;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public class SynchronizedDownloaderProgressChangedEventArgs : EventArgs
    {
        public SynchronizedDownloaderProgressChangedEventArgs(List<DownloadPackage> packageItems, MultiDownloadFileProgressChangedArgs multiDownloadFileProgressChangedArgs)
        {
            PackageItems = packageItems;
            MultiDownloadFileProgressChangedArgs = multiDownloadFileProgressChangedArgs;
        }

        public List<DownloadPackage> PackageItems { get; private set; }

        public MultiDownloadFileProgressChangedArgs MultiDownloadFileProgressChangedArgs { get; private set; }
    }
}
