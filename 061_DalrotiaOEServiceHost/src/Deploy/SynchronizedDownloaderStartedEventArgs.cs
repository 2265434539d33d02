/*
 * Announces that a package list has been handed to the downloader; the list is the instance Start
 * received.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public class SynchronizedDownloaderStartedEventArgs : EventArgs
    {
        public SynchronizedDownloaderStartedEventArgs(List<DownloadPackage> packageItems)
        {
            PackageItems = packageItems;
        }

        public List<DownloadPackage> PackageItems { get; private set; }
    }
}
