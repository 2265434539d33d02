using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Dalrotia.Connect.Installer
{
    /// <summary>An attached disk image: its file and where it is mounted.</summary>
    public class DiskImageInfo
    {
        public string ImagePath { get; set; }
        public string MountPoint { get; set; }
    }

    /// <summary>Reads the property list printed by "hdiutil info -plist".</summary>
    public static class HdiUtilInfoParser
    {
        /// <summary>One entry per attached image that has a mounted volume.</summary>
        public static List<DiskImageInfo> FromString(string plist)
        {
            var images = Value(XDocument.Parse(plist).Root?.Element("dict"), "images");
            return (images?.Elements("dict") ?? Enumerable.Empty<XElement>())
                .Select(image => new DiskImageInfo
                {
                    ImagePath = Value(image, "image-path")?.Value,
                    MountPoint = Value(image, "system-entities")?.Elements("dict")
                        .Select(entity => Value(entity, "mount-point")?.Value).FirstOrDefault(m => m != null)
                })
                .Where(info => info.MountPoint != null)
                .ToList();
        }

        private static XElement Value(XElement dict, string key) =>
            dict?.Elements("key").FirstOrDefault(k => k.Value == key)?.ElementsAfterSelf().FirstOrDefault();
    }
}
