/*
 * XML root element Data holding a DownloadCache; the constructor creates it, so it stays non-null
 * when no DownloadCache element is read.
 */
using System.Xml.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Utility
{
    [XmlRoot("Data")]
    public class XmlStorageData
    {
        public XmlStorageData()
        {
            DownloadCache = new DownloadCacheData();
        }

        [XmlElement("DownloadCache")]
        public DownloadCacheData DownloadCache { get; set; }
    }
}
