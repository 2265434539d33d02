/*
 * Tracks active downloads keyed by source Uri, pairing each with its context and a downloader made
 * by the factory, with every dictionary access under one lock. TryAdd enforces a count limit,
 * TryReplace swaps an entry's key without that limit, and after DisableAdd both refuse new
 * entries. Readers get copied lists or single lookups, never the live dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.FileDownloader;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download
{
    public class SynchronizedDownloadCollection
    {
        private readonly object _activeDownloadsLock = new object();
        private readonly Dictionary<Uri, DownloadTuple> _downloads = new Dictionary<Uri, DownloadTuple>();
        private readonly IDownloaderFactory _downloaderFactory;
        /// <summary>
        /// Count limit checked only by TryAdd; with 0 or less, TryAdd always fails.
        /// </summary>
        private readonly int _maxCapacity;
        private bool _isAddingDisabled;

        public SynchronizedDownloadCollection(IDownloaderFactory downloaderFactory, int maxCapacity)
        {
            _downloaderFactory = downloaderFactory;
            _maxCapacity = maxCapacity;
        }

        public bool IsEmpty
        {
            get
            {
                lock (_activeDownloadsLock)
                {
                    return !_downloads.Any();
                }
            }
        }

        public bool TryAdd(DownloadContext context, Uri source, out IFileDownloader downloader)
        {
            lock (_activeDownloadsLock)
            {
                // Example: with capacity 3 and 3 entries, Count >= 3 is true, so no downloader is
                // created and the out value is null.
                if (_isAddingDisabled || _downloads.Count >= _maxCapacity)
                {
                    downloader = null;
                    return false;
                }
                
                downloader = _downloaderFactory.Create();
                // Dictionary.Add throws ArgumentException if source is already tracked, and by
                // then the factory has already created a downloader.
                _downloads.Add(source, new DownloadTuple(context, downloader));
                return true;
            }
        }

        public bool TryReplace(Uri originalSource, Uri newSource, DownloadContext context, out IFileDownloader downloader)
        {
            lock (_activeDownloadsLock)
            {
                if (_isAddingDisabled)
                {
                    downloader = null;
                    return false;
                }
                
                downloader = _downloaderFactory.Create();
                // Removing first lets newSource equal originalSource; any other newSource must not
                // already be tracked, or Add throws.
                _downloads.Remove(originalSource);
                _downloads.Add(newSource, new DownloadTuple(context, downloader));
                return true;
            }
        }

        public void Remove(Uri source)
        {
            lock (_activeDownloadsLock)
            {
                _downloads.Remove(source);
            }
        }

        public void DisableAdd()
        {
            // No shown member resets this flag, so disabling is one-way.
            _isAddingDisabled = true;
        }

        public void Clear()
        {
            lock (_activeDownloadsLock)
            {
                _downloads.Clear();
            }
        }

        public List<IFileDownloader> GetDownloaders()
        {
            lock (_activeDownloadsLock)
            {
                // ToList copies inside the lock, so callers can iterate while other threads change
                // the collection.
                return _downloads.Values.Select(tuple => tuple.Downloader).ToList();
            }
        }

        public DownloadContext GetContext(Uri source)
        {
            lock (_activeDownloadsLock)
            {
                return _downloads.TryGetValue(source, out var tuple) ? tuple.Context : null;
            }
        }

        private class DownloadTuple
        {
            public DownloadTuple(DownloadContext context, IFileDownloader downloader)
            {
                Context = context;
                Downloader = downloader;
            }

            public DownloadContext Context { get; }
            public IFileDownloader Downloader { get; }
        }
    }
}
