// Facts about the installed OE product (first commit lacks the class).
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Implements IOeProductInfo by computing every property on each read, so values from the
    /// settings file, the version file or the current culture are never held in this object.
    /// </summary>
    public class OeProductInfo : IOeProductInfo
    {
        /// <summary>
        /// Typed as the interface but only ever assigned an OeProductInfo here, which is why the
        /// Instance getter can cast it back; created lazily on first read.
        /// </summary>
        private static IOeProductInfo instance;

        public static OeProductInfo Instance
        {
            get { return (OeProductInfo)(instance ?? (instance = new OeProductInfo())); }
        }

        /// <summary>
        /// Drops the trailing separator that BaseDirectory normally carries, so for example C:\App\
        /// becomes C:\App.
        /// </summary>
        public string InstallationPath => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        public string VersionFilePath => MakeFullPathInInstallationDirectory("version.txt");

        /// <summary>
        /// The same folder OeSharedSettingsAccessor uses by default for its settings file.
        /// </summary>
        public string AppDataDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "OE");

        public string TempDirectory => Path.Combine(Path.GetTempPath(), "Dalrotia.OE");

        public string ManagedServicesRegKey => @"SOFTWARE\Dalrotia\OE\ManagedServices";

        /// <summary>
        /// Falls back to "dalrotia" when the shared setting is absent, and IsMasterLauncher
        /// compares against that same text, so an install without a PartnerId setting counts as the
        /// master launcher.
        /// </summary>
        public string PartnerId => OeSharedSettingsAccessor.Instance.Get("PartnerId") ?? "dalrotia";

        public string TrackingToken => OeSharedSettings.TrackingToken;

        public bool IsMasterLauncher => PartnerId == "dalrotia";

        /// <summary>Minutes between two update checks.</summary>
        public int UpdateInterval => int.TryParse(OeSharedSettingsAccessor.Instance.Get("UpdateInterval"), out var minutes) ? minutes : 360;

        /// <summary>The version file's text when it holds a version, else the version of the running program.</summary>
        public Version Version
        {
            get
            {
                // The version file wins only when it exists and its trimmed text parses: "2.3.1"
                // followed by a newline gives 2.3.1, while a missing file or text such as "beta"
                // falls back to the assembly version.
                if (File.Exists(VersionFilePath) && System.Version.TryParse(File.ReadAllText(VersionFilePath).Trim(), out var version))
                    return version;
                // GetEntryAssembly is null when there is no managed entry point, so the executing
                // assembly is used instead.
                return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            }
        }

        public Version CurrentVersion => Version;

        public Version PreviousVersion
        {
            // Stored as text in the shared settings; an absent or unparsable entry gives null.
            get { return System.Version.TryParse(OeSharedSettingsAccessor.Instance.Get("PreviousVersion"), out var v) ? v : null; }
            // Assigning null stores a null value under the key rather than removing it.
            set { OeSharedSettingsAccessor.Instance.Set("PreviousVersion", value?.ToString()); }
        }

        /// <summary>
        /// True on first run, when nothing is stored, and after any version change, including a
        /// downgrade; it stays true until PreviousVersion is set to the current Version.
        /// </summary>
        public bool IsJustInstalled => PreviousVersion == null || PreviousVersion != Version;

        public CultureInfo Culture => CultureInfo.CurrentUICulture;

        public string CurrentLanguageName => Culture.Name;

        public string PreviousLanguageName
        {
            get { return OeSharedSettingsAccessor.Instance.Get("PreviousLanguageName"); }
            set { OeSharedSettingsAccessor.Instance.Set("PreviousLanguageName", value); }
        }

        /// <summary>
        /// If subPath is absolute, Path.Combine returns it unchanged and the installation path is
        /// ignored.
        /// </summary>
        public string MakeFullPathInInstallationDirectory(string subPath) => Path.Combine(InstallationPath, subPath);

        public string MakeFullPathInAppDataDirectory(string subPath) => Path.Combine(AppDataDirectory, subPath);

        public string MakeFullPathInTempDirectory(string subPath) => Path.Combine(TempDirectory, subPath);

        /// <summary>
        /// Creates missing parent folders too, and does nothing when the folder already exists.
        /// </summary>
        public void CreateAppDataDirectory() => Directory.CreateDirectory(AppDataDirectory);
    }
}
