/*
 * Holds one queued download: its configuration, the unique directory it is written into, and
 * whether failure may be tolerated. The scheduler walks the URI list through GetNextDownloadUri to
 * fall back from one source to the next.
 */
using System;
using System.IO;
using System.Linq;
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download
{
    public class DownloadContext
    {
        public DownloadContext(DownloadInfo downloadInfo, DirectoryInfo destination, bool optional)
        {
            DownloadInfo = Guard.NotNull(downloadInfo, nameof(downloadInfo));
            Destination = Guard.NotNull(destination, nameof(destination));
            Optional = optional;
        }

        public DownloadContext(DownloadInfo downloadInfo, DirectoryInfo destination)
            : this(downloadInfo, destination, false)
        {
        }

        public DownloadInfo DownloadInfo { get; }

        public DirectoryInfo Destination { get; }

        public bool Optional { get; }

        /// <summary>
        /// With null it returns the first URI; otherwise the one after the match. For [A, B, C]: A
        /// gives B, C gives null, and an unknown URI also gives null.
        /// </summary>
        public Uri GetNextDownloadUri(Uri previousUri = null)
        {
            return previousUri == null
                ? DownloadInfo.DownloadUris.FirstOrDefault()
                : DownloadInfo.DownloadUris.SkipWhile(uri => uri != previousUri).ElementAtOrDefault(1);
        }
    }
}
