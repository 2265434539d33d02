// What the device optimization worker (123) and the recycle bin backend (095) call
// and no first-commit SystemSpeedup file declares; written from their callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>An entry of a recycle bin, passed from the worker to the host as one tab-separated line.</summary>
    public class RecycledItem
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public bool IsFolder { get; set; }
        public long ItemsCount { get; set; }
        public string FullFileName => Path.Combine(FilePath ?? "", FileName ?? "");

        public override string ToString() =>
            string.Join("\t", FilePath, FileName, FileSize.ToString(CultureInfo.InvariantCulture), IsFolder ? "1" : "0", ItemsCount.ToString(CultureInfo.InvariantCulture));

        /// <summary>Null for a line that is not an entry.</summary>
        public static RecycledItem FromString(string line)
        {
            var f = (line ?? "").Split('\t');
            if (f.Length != 5 || !long.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var size) ||
                !long.TryParse(f[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out var count))
                return null;
            return new RecycledItem { FilePath = f[0], FileName = f[1], FileSize = size, IsFolder = f[3] == "1", ItemsCount = count };
        }
    }

    /// <summary>
    /// The recycle bins of the fixed drives: the entries of each user's folder under "&lt;drive&gt;\$Recycle.Bin" (on Windows
    /// the shell lists them; here the folders are read directly).
    /// </summary>
    public class RecycleBin
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        private static extern void SHUpdateRecycleBinIcon();

        // used by the optimize page (140): redraws the desktop's recycle bin icon after a clean (a shell32 call)
        public static void UpdateRecycleBinIcon() => SHUpdateRecycleBinIcon();

        public List<RecycledItem> GetRecycledItems()
        {
            var items = new List<RecycledItem>();
            foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed))
            {
                var bin = new DirectoryInfo(Path.Combine(drive.RootDirectory.FullName, "$Recycle.Bin"));
                if (!bin.Exists) continue;
                foreach (var user in bin.GetDirectories())
                foreach (var entry in user.GetFileSystemInfos())
                {
                    var files = entry is DirectoryInfo dir ? dir.GetFiles("*", SearchOption.AllDirectories) : new[] { (FileInfo)entry };
                    items.Add(new RecycledItem { FilePath = user.FullName, FileName = entry.Name, IsFolder = entry is DirectoryInfo, FileSize = files.Sum(f => f.Length), ItemsCount = files.Length });
                }
            }
            return items;
        }
    }

    /// <summary>Shell links (.lnk): the local target path stored in the link's LinkInfo (MS-SHLLINK).</summary>
    public static class ShortCut
    {
        public static bool ShortcutTargetExists(string shortcut)
        {
            var target = GetTarget(shortcut);
            return !string.IsNullOrEmpty(target) && (File.Exists(target) || Directory.Exists(target));
        }

        public static string GetTarget(string shortcut)
        {
            try
            {
                var b = File.ReadAllBytes(shortcut);
                var flags = BitConverter.ToUInt32(b, 0x14);
                var pos = 0x4C;
                if ((flags & 1) != 0) pos += 2 + BitConverter.ToUInt16(b, pos); // LinkTargetIDList
                if ((flags & 2) == 0) return null; // no LinkInfo
                var start = pos + BitConverter.ToInt32(b, pos + 16); // LocalBasePathOffset
                var end = Array.IndexOf(b, (byte)0, start);
                return Encoding.Default.GetString(b, start, end - start);
            }
            catch (Exception) { return null; }
        }
    }
}

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>Features whose use is reported to analytics as a "FeatureUsed" event.</summary>
    public enum FeatureUsedFeature
    {
        BootOptimizer, SysRestore, StartupSchedulerEntryExecuted,
        // used by the SystemSpeedup UI (140) and its popup (094)
        BootTime, FullOptimizer, ScanAndFixPopupNotification, ScanAndFixPopupResult, SystemSpeedupStartupGuardPopup
    }

    public class FeatureUsedMixpanelData
    {
        public string EventName { get; set; }
        public string EventKey { get; set; }
        public string EventValue { get; set; }
    }

    public static class FeatureUsedTracker
    {
        public static FeatureUsedMixpanelData GetMixpanelData(FeatureUsedFeature feature) =>
            new FeatureUsedMixpanelData { EventName = "FeatureUsed", EventKey = "FeatureUsedKey", EventValue = feature.ToString() };
    }
}
