/*
 * Downloads a list of packages and reports progress and completion through events. The interval
 * parameter paces progress updates, and Cancel takes no arguments.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IMultiFileDownloader
    {
        event EventHandler<MultiDownloadFileCompletedArgs> DownloadsCompleted;
        event EventHandler<MultiDownloadFileProgressChangedArgs> DownloadsProgressChanged;
        void DownloadAsync(List<DownloadPackage> packageItems, TimeSpan progressUpdateInterval);
        void Cancel();
    }
}
