namespace Dalrotia.FileDownloader
{
    using System;
    using System.Net;

    /// <summary>
    /// Keeps downloaded files by source address, so an unchanged file is not downloaded twice.
    /// </summary>
    public interface IDownloadCache
    {
        void Add(Uri uri, string path, WebHeaderCollection headers);

        /// <summary>Returns the path of the cached file, or null when there is none.</summary>
        string Get(Uri uri, WebHeaderCollection headers);

        void Invalidate(Uri uri);
    }
}
