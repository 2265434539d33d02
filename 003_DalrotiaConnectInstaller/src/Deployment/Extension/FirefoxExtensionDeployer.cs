/*
 * Installs a Firefox extension by downloading its package into a new temporary folder and copying
 * it with elevated rights into the Firefox sideload directory as <id>.xpi. The asynchronous
 * download becomes a blocking call. Deploy returns only after the copy, or throws when the
 * download fails or is cancelled.
 */
using System;
using System.IO;
using System.Threading;

using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.Utility;

namespace Dalrotia.Connect.Installer.Deployment.Extension
{
    public class FirefoxExtensionDeployer : IExtensionDeployer, IDisposable
    {
        private readonly IElevatedCopyClient elevatedCopyClient;
        private readonly FileDownloader.IFileDownloader fileDownloader;

        public FirefoxExtensionDeployer(
            FileDownloader.IFileDownloader fileDownloader,
            IElevatedCopyClient elevatedCopyClient)
        {
            this.fileDownloader = fileDownloader;
            this.elevatedCopyClient = elevatedCopyClient;
        }

        /// <summary>
        /// Deploy Firefox Extension.
        /// </summary>
        /// 
        /// <param name="browserExtensionInfo">
        /// Defines the BrowserExtension, the firefoxExtensionId is used to copy the corresponding extension to
        /// the firefox sideload path, The downloadUri is used to get the extension xpi file.
        /// </param>
        public void Deploy(IBrowserExtensionInfo browserExtensionInfo)
        {
            // Does nothing when Firefox is absent or when the id or the download address is
            // missing.
            if (!browserExtensionInfo.CanBeInstalledForFirefox())
            {
                return;
            }

            var xpiFilePath = DownloadXpi(browserExtensionInfo);
            CopyXpiToExtensionsFolder(browserExtensionInfo.FirefoxExtensionId, xpiFilePath);
        }

        private string DownloadXpi(IBrowserExtensionInfo browserExtensionInfo)
        {
            var xpiSavePath = Path.Combine(CreateTempFolder(),
                $"{browserExtensionInfo.FirefoxExtensionId}.xpi");

            // A manual-reset handle stays signalled once set, so WaitOne returns even if the
            // download completes before the wait begins.
            var waitForDownload = new EventWaitHandle(false, EventResetMode.ManualReset);

            Exception downloadException = null;
            EventHandler<FileDownloader.DownloadFileCompletedArgs> onDownloadFileCompleted
                = (sender, args) =>
                {
                    // A cancellation becomes an exception so the caller sees it as a failure.
                    // Otherwise the downloader's error is kept, which is null on success.
                    downloadException =
                        args.State == FileDownloader.CompletedState.Cancelled
                            ? new Exception("Download was canceled.")
                            : args.Error;
                    waitForDownload.Set();
                };

            // The handler is attached before the download starts so an immediate completion is not
            // missed, and detached afterwards so it is not called again.
            fileDownloader.DownloadFileCompleted += onDownloadFileCompleted;
            fileDownloader.DownloadFileAsync(browserExtensionInfo.FirefoxExtensionDownloadUri, xpiSavePath);
            // Blocks the calling thread with no timeout until the completion handler runs.
            waitForDownload.WaitOne();
            fileDownloader.DownloadFileCompleted -= onDownloadFileCompleted;

            if (downloadException != null)
            {
                // Rethrowing here makes Deploy itself throw the download error, on its own thread.
                throw downloadException;
            }

            return xpiSavePath;
        }

        private void CopyXpiToExtensionsFolder(string extensionId, string sourcePath)
        {
            elevatedCopyClient.Copy(sourcePath,
                $"{BrowserInfo.FireFox.ExtensionSideloadPath}/{extensionId}.xpi");
        }

        private string CreateTempFolder()
        {
            // A new GUID on each call gives each download its own folder, so repeated deploys do
            // not write over each other.
            var folder = Path.Combine("/tmp", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            return folder;
        }

        #region IDisposable Support

        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    elevatedCopyClient.SafeDispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
