/*
 * Immutable description of where to download a package from and how to treat the downloaded file.
 * Both constructors end in the sequence-based one, which copies the URIs and fills in a default
 * version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class DownloadInfo
    {
        /// <summary>
        /// Wraps the single URI in a one-element array, so a null URI here reaches the null-element
        /// check below and fails there.
        /// </summary>
        public DownloadInfo(
            Uri downloadUri,
            long estimatedSizeInBytes,
            string customTargetFileName = null,
            string version = null,
            bool reuseDownload = false) 
            : this(new[] { downloadUri }, estimatedSizeInBytes, customTargetFileName, version, reuseDownload)
        { }

        public DownloadInfo(
            IEnumerable<Uri> downloadUris,
            long estimatedSizeInBytes,
            string customTargetFileName = null,
            string version = null,
            bool reuseDownload = false)
        {
            // ToArray enumerates the input once and keeps a private copy, so later changes to the
            // caller's collection do not show through DownloadUris. An empty sequence passes both
            // checks.
            DownloadUris = Guard.NotNull(downloadUris, nameof(downloadUris)).ToArray();
            if (DownloadUris.Any(downloadUri => downloadUri == null))
            {
                throw new ArgumentException("URI cannot be null", nameof(downloadUris));
            }
            EstimatedSizeInBytes = estimatedSizeInBytes;
            CustomTargetFileName = customTargetFileName;
            // A missing version becomes the literal "undefined", so Version is never null.
            Version = version ?? "undefined";
            ReuseDownload = reuseDownload;
        }

        public IEnumerable<Uri> DownloadUris { get; }

        public string CustomTargetFileName { get; }

        public long EstimatedSizeInBytes { get; }

        public bool ReuseDownload { get; }

        public string Version { get; }
    }
}
