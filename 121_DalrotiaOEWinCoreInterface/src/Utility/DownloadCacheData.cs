/*
 * XML shapes for a download cache: each record holds its uri, file name, ETag and last-modified
 * time as attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Utility
{
    public class DownloadCacheData
    {
        public DownloadCacheData()
        {
            CacheRecords = new List<DownloadCacheRecord>();
        }

        /// <summary>
        /// XmlElement flattens the list into repeated CacheRecord elements with no wrapper element,
        /// and the constructor's empty list keeps a cache with zero records non-null.
        /// </summary>
        [XmlElement("CacheRecord")]
        public List<DownloadCacheRecord> CacheRecords { get; set; }
    }

    public class DownloadCacheRecord
    {
        [XmlAttribute]
        public string Uri { get; set; }

        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        public string FileEtag { get; set; }

        [XmlAttribute]
        public DateTime DateLastModified { get; set; }
    }
}
