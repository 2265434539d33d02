/*
 * Downloads the icon files named in the manifest's service model that are not yet in the local
 * icons folder under the app data directory. HandleNewManifest asks CreateListOfModifiedIcons for
 * every icon whose file name is absent locally. It turns each icon URL into an absolute Uri and
 * starts one asynchronous download per icon into the icons folder. When each download completes,
 * it raises IconDownloaded with that icon's name and service identifier. Icons are matched by file
 * name only, so an icon whose file already exists is never fetched again, even if its URL changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using Dalrotia.FileDownloader;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Component that downloads missing icon files.
    /// </summary>
    [Export(typeof(IManifestIconHandler))]
    public class ManifestIconHandler : IManifestIconHandler
    {
        private readonly IManifestReader manifestReader;
        private readonly ISystemIOWrapper systemIoWrapper;
        private readonly IFileDownloaderFactory fileDownloaderFactory;
        /// <summary>
        /// Built once in the constructor and used both to list local icons and as the download
        /// target, so the folder that is checked and the folder that is filled are always the same.
        /// </summary>
        internal readonly string PathToIconsFolder;
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Creates a new instance of <see cref="ManifestIconHandler"/>
        /// </summary>
        [ImportingConstructor]
        public ManifestIconHandler(IManifestReader manifestReader,
                                   ISystemIOWrapper systemIoWrapper,
                                   IFileDownloaderFactory fileDownloaderFactory)
        {
            this.manifestReader = manifestReader;
            this.systemIoWrapper = systemIoWrapper;
            this.fileDownloaderFactory = fileDownloaderFactory;
            PathToIconsFolder = OeProductInfo.Instance.MakeFullPathInAppDataDirectory("apps\\icons\\");
        }

        /// <inheritdoc />
        public event EventHandler<DownloadIconFileArgs> IconDownloaded;

        /// <inheritdoc />
        public void HandleNewManifest()
        {
            // The list is built once, before any download starts, so downloads started in this
            // loop never affect which icons are chosen.
            foreach(var iconInformation in CreateListOfModifiedIcons())
            {
                var iconUri = CreateIconUriFromString(iconInformation.Url);
                // An icon with an empty or non-absolute URL is skipped silently: nothing is
                // downloaded and no IconDownloaded event is raised for it.
                if(iconUri == null)
                {
                    continue;
                }

                // Each icon gets its own downloader, so each completion handler is attached to
                // exactly one download.
                var fileDownloader = this.fileDownloaderFactory.Create(false);
                // The lambda captures this local copy, so each completion reports the icon it was
                // started for.
                var currentIcon = iconInformation;
                // The event carries only the icon name and service identifier; the completed
                // download's own event args are not passed on.
                fileDownloader.DownloadFileCompleted += (sender, args) => IconDownloaded.SafeInvoke(this, new DownloadIconFileArgs(currentIcon.Name, currentIcon.ServiceIdentifier));
                // The file is saved under the icon's Name, the same name CreateListOfLocalIcons
                // later compares against, so a finished download stops the icon from being chosen
                // again.
                fileDownloader.DownloadFileAsync(iconUri, Path.Combine(PathToIconsFolder, iconInformation.Name));
            }
        }

        /// <summary>
        /// A value that starts with two slashes gets "https:" put in front of it before parsing; a
        /// relative path such as "icons/a.png" fails the absolute parse and yields null.
        /// </summary>
        private static Uri CreateIconUriFromString(string uriString)
        {
            if (string.IsNullOrEmpty(uriString))
            {
                return null;
            }

            if(uriString.StartsWith("//"))
            {
                uriString = uriString.Insert(0, "https:");
            }

            Uri resultUri;
            if(!Uri.TryCreate(uriString, UriKind.Absolute, out resultUri))
            {
                return null;
            }

            return resultUri;
        }

        /// <summary>
        /// Create an list of modified icons base on service model information from manifest and local files.
        /// </summary>
        /// <returns>List of all modified icons</returns>
        internal List<IconInformation> CreateListOfModifiedIcons()
        {
            var modifiedIcons = new List<IconInformation>();
            // Local file names are read once per call and reused for every service in the loop.
            var localIcons = CreateListOfLocalIcons();

            foreach(var serviceModelElement in manifestReader.GetServiceModelDictionary())
            {
                // Services without an Icon are skipped. List.Contains uses exact string equality,
                // so a local "A.png" does not match a manifest name "a.png", and that icon counts
                // as missing.
                if (serviceModelElement.Value.Icon != null && !localIcons.Contains(serviceModelElement.Value.Icon.Name))
                {
                    modifiedIcons.Add(new IconInformation { Name = serviceModelElement.Value.Icon.Name, Url = serviceModelElement.Value.Icon.Url,  ServiceIdentifier = serviceModelElement.Value.ServiceIdentifier});
                }
            }
            return modifiedIcons;
        }

        /// <summary>
        /// Any failure while listing the folder, for example a folder that does not exist yet,
        /// yields an empty list, which makes every manifest icon count as missing.
        /// </summary>
        private List<string> CreateListOfLocalIcons()
        {
            var localIcons = new List<string>();
            try
            {
                foreach (var file in systemIoWrapper.GetFiles(PathToIconsFolder))
                {
                    localIcons.Add(Path.GetFileName(file));
                }
            }
            catch (Exception exception)
            {
                logger.Value.Warn("Can't get local icons {0}", exception);
            }

            return localIcons;
        }

        /// <summary>
        /// Basic icon information needed for download.
        /// </summary>
        public class IconInformation
        {
            /// <summary>
            /// Gets or sets the name of the icon.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the url of the icon.
            /// </summary>
            public string Url { get; set; }

            /// <summary>
            /// Null, if it is an global icon attached to headline.
            /// Otherwise, it is an icon that belongs to a specific service.
            /// </summary>
            public string ServiceIdentifier { get; set; }
        }
    }
}
