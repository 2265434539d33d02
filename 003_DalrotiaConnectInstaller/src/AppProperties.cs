using System.IO;
using Foundation;

namespace Dalrotia.Connect.Installer
{
    /// <summary>
    /// Installer properties kept machine-wide, one file per property, in a folder only an
    /// administrator may write ("/Library/Application Support/Dalrotia/ConnectInstaller", or the
    /// user default "app_properties_path"). Used by the elevated writeProperty/readProperty runs.
    /// </summary>
    public static class AppProperties
    {
        private static string Folder =>
            NSUserDefaults.StandardUserDefaults.StringForKey("app_properties_path") ?? "/Library/Application Support/Dalrotia/ConnectInstaller";

        public static void Write(string property, string value)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, property), value);
        }

        /// <summary>Null when the property was never written.</summary>
        public static string Read(string property)
        {
            var path = Path.Combine(Folder, property);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
    }
}
