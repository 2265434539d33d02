/*
 * Holds settings parsed from the installer's disk image file name: language, bundle id, tracking
 * id, token and download source, plus the app bundle version. Current is built on first use. When
 * the process runs from a disk image, that image's file name is parsed; otherwise defaults with
 * English and empty strings are used. The result is cached in a static field for all later calls.
 */
using System;
using System.Globalization;
using System.IO;
using Foundation;

namespace Dalrotia.Connect.Installer.Package
{
    public class PackageInfo
    {
        private static PackageInfo current;

        public PackageInfo(string language, string bundleId, string trackingId, string token, string downloadSource)
        {
            Language = ParseLanguage(language);
            BundleId = bundleId;
            TrackingId = trackingId;
            Token = token;
            DownloadSource = downloadSource;
            Version = string.Empty;
        }

        public CultureInfo Language { get; private set; }
        public string BundleId { get; private set; }
        public string TrackingId { get; private set; }
        public string Token { get; private set; }
        public string DownloadSource { get; private set; }
        public string Version { get; private set; }

        public static PackageInfo Current
        {
            get
            {
                if (current == null)
                {
                    var disk = HdiUtil.GetProcessDiskImage();
                    if (disk != null)
                    {
                        var diskImageName = Path.GetFileName(disk.ImagePath);
                        current = PackageNameParser.Parse(diskImageName);
                        // Only the disk image path fills Version from CFBundleVersion; the default
                        // keeps it empty.
                        current.Version = NSBundle.MainBundle.InfoDictionary["CFBundleVersion"].ToString();
                    }
                }
                // Covers both a missing disk image and a parse that produced nothing.
                if (current == null)
                {
                    current = CreateDefaultPackageInfo();
                }
                return current;
            }
        }

        private static PackageInfo CreateDefaultPackageInfo()
        {
            return new PackageInfo("en", string.Empty, string.Empty, string.Empty, string.Empty);
        }

        private static CultureInfo ParseLanguage(string language)
        {
            // A specific culture is derived from a neutral tag, so "de" becomes de-DE and the
            // default "en" becomes en-US. An empty tag gives the invariant culture, whose Name is
            // empty, and that is replaced with en-US.
            var cultureInfo = CultureInfo.CreateSpecificCulture(language);

            return (cultureInfo.Name == string.Empty) ? new CultureInfo("en-US") : cultureInfo;
        }
    }
}
