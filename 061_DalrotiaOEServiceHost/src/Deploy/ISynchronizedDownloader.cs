/*
 * Defines a downloader that takes a batch of download packages and reports start, progress and
 * completion through events. It exposes IsBusy and cancels by service identifier, returning an
 * integer.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public interface ISynchronizedDownloader
    {
        event EventHandler<SynchronizedDownloaderStartedEventArgs> DownloadStarted;
        event EventHandler<SynchronizedDownloaderProgressChangedEventArgs> ProgressChanged;
        event EventHandler<SynchronizedDownloaderCompletedEventArgs> DownloadCompleted;

        bool IsBusy { get; }

        void Start(List<DownloadPackage> packageItems);

        int Cancel(string serviceIdentifier);
    }
}
