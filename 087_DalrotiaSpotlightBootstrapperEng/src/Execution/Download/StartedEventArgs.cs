/*
 * Carries the context and the exact source URI of one download attempt; a fallback to the next URI
 * produces another instance.
 */
using System;
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download
{
    public class StartedEventArgs : EventArgs
    {
        public DownloadContext DownloadContext { get; }

        public Uri DownloadSource { get; }

        public StartedEventArgs(DownloadContext downloadContext, Uri downloadSource)
        {
            DownloadContext = Guard.NotNull(downloadContext, nameof(downloadContext));
            DownloadSource = Guard.NotNull(downloadSource, nameof(downloadSource));
        }
    }
}
