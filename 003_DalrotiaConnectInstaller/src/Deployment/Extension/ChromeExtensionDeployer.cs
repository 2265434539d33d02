using System;
using System.IO;

using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.Utility;

namespace Dalrotia.Connect.Installer.Deployment.Extension
{
    public class ChromeExtensionDeployer : IExtensionDeployer, IDisposable
    {
        private readonly IElevatedCopyClient elevatedCopyClient;

        public ChromeExtensionDeployer(IElevatedCopyClient elevatedCopyClient)
        {
            this.elevatedCopyClient = elevatedCopyClient;
        }

        /// <summary>
        /// Deploy Chrome Extension.
        /// </summary>
        /// 
        /// <param name="browserExtensionInfo">
        /// Defines the BrowserExtension, the extensionId is used to copy the corresponding extension to the
        /// chrome sideload path.
        /// </param>
        public void Deploy(IBrowserExtensionInfo browserExtensionInfo)
        {
            if (!browserExtensionInfo.CanBeInstalledForChrome())
            {
                return;
            }

            var chromeExtensionId = browserExtensionInfo.ChromeExtensionId;
            // Each call writes a new temp file. Chrome acts on the file once it is sideloaded, so
            // this should run only once per installation.
            var filePath = WriteExtensionFileToDisk(chromeExtensionId);
            // Chrome reads external extensions from files named after the extension id.
            var destinationPath = $"{BrowserInfo.Chrome.ExtensionSideloadPath}/{chromeExtensionId}.json";

            // The copy needs elevated rights because the sideload folder is under /Library.
            elevatedCopyClient.Copy(filePath, destinationPath);
        }

        /// <summary>
        /// Writes a file to a temp dir.
        ///
        /// When the extension id was added to the sideloading directory Chrome will find this file! If it cannot reach
        /// the url specified within the file, it will deactivate the extension!
        ///
        /// When the extension will be reactivated by the url specified within the file it will be listed as invalid for a few seconds.
        /// For this reason is very important that this method is only called one time during an installation.
        /// </summary>
        /// 
        /// <param name="extensionId">
        /// Used to create the filename <paramref name="extensionId"/>.json
        /// </param>
        /// 
        /// <returns>
        /// The Path to the created file.
        /// </returns>
        private string WriteExtensionFileToDisk(string extensionId)
        {
            // A fresh GUID folder keeps parallel or repeated runs from clashing over the file
            // name.
            var sourceDirectory = Path.Combine("/tmp", Guid.NewGuid().ToString());
            Directory.CreateDirectory(sourceDirectory);

            var filePath = Path.Combine(
                sourceDirectory,
                $"{extensionId}.json");

            // The file only points Chrome at the Web Store update URL, so Chrome downloads the
            // extension itself.
            var fileContent =
                @"{""external_update_url"": ""https://clients2.google.com/service/update2/crx""}";

            // https://www.chromium.org/administrators/deploying-chrome-apps
            File.WriteAllText(filePath, fileContent);

            return filePath;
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
