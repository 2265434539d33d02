// The XML storage file and the download cache kept in it (first commit lacks both classes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using Dalrotia.FileDownloader;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Utility;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>An object kept as an XML file; each access reads the file, an update writes it back, under one lock.</summary>
    public class XmlStorage<T> : IXmlStorage<T> where T : class, new()
    {
        private static readonly object LockObject = new object();
        private readonly string path;
        private readonly string mutexName;

        public XmlStorage(string path, string mutexName, ISystemIOWrapper systemIoWrapper, bool allowAccessToAllUsers)
        {
            this.path = path;
            this.mutexName = mutexName;
        }

        public void Update(Action<T> action)
        {
            Locked(() =>
            {
                var data = Load();
                action(data);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                using (var stream = File.Create(path))
                    new XmlSerializer(typeof(T)).Serialize(stream, data);
                return true;
            });
        }

        public bool CheckCondition(Func<T, bool> condition) => Locked(() => condition(Load()));

        public TV Get<TV>(Func<T, TV> condition) where TV : class => Locked(() => condition(Load()));

        private T Load()
        {
            if (!File.Exists(path))
                return new T();
            try
            {
                using (var stream = File.OpenRead(path))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream) ?? new T();
            }
            catch (InvalidOperationException)
            {
                // An unreadable file counts as empty; the next update rewrites it.
                return new T();
            }
        }

        /// <summary>Other processes are kept out by the named mutex, this one's threads by a lock.</summary>
        private TR Locked<TR>(Func<TR> func)
        {
            lock (LockObject)
            {
                Mutex mutex = null;
                try
                {
                    try
                    {
                        mutex = new Mutex(false, mutexName);
                        mutex.WaitOne();
                    }
                    catch (Exception)
                    {
                        mutex = null;
                    }
                    return func();
                }
                finally
                {
                    mutex?.ReleaseMutex();
                    mutex?.Dispose();
                }
            }
        }
    }
}

namespace Dalrotia.OE.WinCore
{
    using Dalrotia.OE.WinCore.Utility;

    /// <summary>
    /// Remembers downloaded files by URI with their ETag and Last-Modified headers, so a download whose headers still
    /// match is served from the file already on disk.
    /// </summary>
    public class DownloadCache : StorageAccessorBase, IDownloadCache
    {
        private static DownloadCache instance;

        public DownloadCache(IXmlStorage<XmlStorageData> xmlStorage)
            : base(xmlStorage)
        {
        }

        public static DownloadCache Instance =>
            instance ?? (instance = new XmlStorageFactory().CreateXmlStorage<DownloadCache>(true, "LauncherStorage.xml"));

        public void Add(Uri uri, string path, WebHeaderCollection headers)
        {
            XmlStorage.Update(data =>
            {
                data.DownloadCache.CacheRecords.RemoveAll(r => r.Uri == uri.AbsoluteUri);
                data.DownloadCache.CacheRecords.Add(new DownloadCacheRecord
                {
                    Uri = uri.AbsoluteUri,
                    FileName = path,
                    FileEtag = headers?[HttpResponseHeader.ETag],
                    DateLastModified = LastModified(headers)
                });
            });
        }

        /// <summary>The cached file's path when it exists and the response headers still match it; else null.</summary>
        public string Get(Uri uri, WebHeaderCollection headers)
        {
            var record = XmlStorage.Get(data => data.DownloadCache.CacheRecords.FirstOrDefault(r => r.Uri == uri.AbsoluteUri));
            if (record == null || !File.Exists(record.FileName))
                return null;
            var etag = headers?[HttpResponseHeader.ETag];
            if (!string.IsNullOrEmpty(etag))
                return etag == record.FileEtag ? record.FileName : null;
            return LastModified(headers) == record.DateLastModified ? record.FileName : null;
        }

        public void Invalidate(Uri uri)
        {
            XmlStorage.Update(data => data.DownloadCache.CacheRecords.RemoveAll(r => r.Uri == uri.AbsoluteUri));
        }

        /// <summary>Forgets every record whose file lies in the given folder's subfolder.</summary>
        public void Invalidate(string folder, string subFolder)
        {
            var prefix = Path.GetFullPath(Path.Combine(folder, subFolder));
            XmlStorage.Update(data => data.DownloadCache.CacheRecords.RemoveAll(
                r => r.FileName != null && Path.GetFullPath(r.FileName).StartsWith(prefix, StringComparison.OrdinalIgnoreCase)));
        }

        private static DateTime LastModified(WebHeaderCollection headers)
        {
            return DateTime.TryParse(headers?[HttpResponseHeader.LastModified], out var date) ? date.ToUniversalTime() : DateTime.MinValue;
        }
    }
}
