/*
 * Keeps product settings as string key/values in whatever IXmlStorage the DiContainer resolves,
 * converting booleans and round-trip dates on the way in and out. XmlFileStorage is one such
 * storage: a single XML file under a per-instance lock. GeneratedDeviceInfo reads the same storage
 * and creates a GUID the first time a key is missing. Every access resolves the storage again, so
 * nothing is cached between calls.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Dalrotia.VPN.Core.Win
{
    /// <summary>
    /// The product's settings, kept in the IXmlStorage registered in the DiContainer; without one,
    /// every value reads as its default and writes are dropped.
    /// </summary>
    public static class ProductSettings
    {
        /// <summary>
        /// This is resolved on every access; when it resolves to null, every Get returns null and
        /// every Set does nothing.
        /// </summary>
        private static IXmlStorage Storage => DiContainer.Resolve<IXmlStorage>();

        public static bool ProductImprovement
        {
            // The comparison is exact and case-sensitive: the setter writes "True" through
            // bool.ToString, but a stored "true" would read as false.
            get => Get(nameof(ProductImprovement)) == bool.TrueString;
            set => Set(nameof(ProductImprovement), value.ToString());
        }

        public static string ProductLanguage => Get(nameof(ProductLanguage)) ?? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        /// <summary>
        /// This comes from the assembly, not from storage, so there is no setter.
        /// </summary>
        public static Version ProductVersion => typeof(ProductSettings).Assembly.GetName().Version;
        public static string DownloadSource => Get(nameof(DownloadSource)) ?? string.Empty;
        public static string BundleId => Get(nameof(BundleId)) ?? string.Empty;
        public static string MixPanelToken => Get(nameof(MixPanelToken)) ?? string.Empty;

        public static DateTime LastOeReport
        {
            get => GetDate(nameof(LastOeReport));
            // The "o" format keeps the DateTimeKind, and GetDate parses with RoundtripKind, so a
            // UTC value reads back as UTC.
            set => Set(nameof(LastOeReport), value.ToString("o", CultureInfo.InvariantCulture));
        }

        public static DateTime LastConnect
        {
            get => GetDate(nameof(LastConnect));
            set => Set(nameof(LastConnect), value.ToString("o", CultureInfo.InvariantCulture));
        }

        private static string Get(string key) => Storage?.Get(key);
        private static void Set(string key, string value) => Storage?.Set(key, value);

        /// <summary>
        /// A missing value and an unparsable value both read as DateTime.MinValue, so the two
        /// cannot be told apart.
        /// </summary>
        private static DateTime GetDate(string key) =>
            DateTime.TryParse(Get(key), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date) ? date : DateTime.MinValue;
    }

    /// <summary>Key/value settings in one XML file: &lt;settings&gt;&lt;key&gt;value&lt;/key&gt;...</summary>
    public sealed class XmlFileStorage : IXmlStorage
    {
        private readonly string _path;
        /// <summary>
        /// The lock serializes calls on this instance only; other instances or processes using the
        /// same file are not covered.
        /// </summary>
        private readonly object _lock = new object();

        public XmlFileStorage(string path)
        {
            _path = path;
        }

        public string Get(string key)
        {
            lock (_lock)
            {
                // Every Get reloads the whole file. A missing file gives null, and a missing key
                // gives null through the null-conditional.
                return File.Exists(_path) ? XDocument.Load(_path).Root.Element(key)?.Value : null;
            }
        }

        public void Set(string key, string value)
        {
            lock (_lock)
            {
                // The file is read, one element is changed, and the whole document is written
                // back.
                var doc = File.Exists(_path) ? XDocument.Load(_path) : new XDocument(new XElement("settings"));
                // SetElementValue with a null value removes the element, so Set(key, null) deletes
                // the key.
                doc.Root.SetElementValue(key, value);
                // GetFullPath lets a bare relative file name resolve to a real directory before
                // CreateDirectory runs.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                doc.Save(_path);
            }
        }
    }

    /// <summary>Ids generated once per machine and kept in the product settings.</summary>
    public static class GeneratedDeviceInfo
    {
        public static string GetDeviceId() => GetOrCreate("DeviceId");

        public static string GetTrackingId() => GetOrCreate("TrackingId");

        /// <summary>
        /// A missing or empty id is replaced by a new GUID and stored. With no storage, every call
        /// returns a different GUID.
        /// </summary>
        private static string GetOrCreate(string key)
        {
            var storage = DiContainer.Resolve<IXmlStorage>();
            var id = storage?.Get(key);
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
                storage?.Set(key, id);
            }
            return id;
        }
    }
}

namespace Dalrotia.Common.Core
{
    public static class WindowsInfo
    {
        /// <summary>
        /// This returns Environment.OSVersion.Version exactly as the runtime reports it to this
        /// process.
        /// </summary>
        public static Version VersionNumber() => Environment.OSVersion.Version;
    }
}
