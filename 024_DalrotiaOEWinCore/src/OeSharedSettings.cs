// The settings the OE programs share, kept in a JSON file (first commit lacks both classes).
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    /// <summary>Named settings read through <see cref="OeSharedSettingsAccessor"/>; null when not set.</summary>
    public static partial class OeSharedSettings
    {
        /// <summary>
        /// Every property reads through the current Instance, so a replaced
        /// OeSharedSettingsAccessor.Instance changes what they return; values come back as raw
        /// strings that callers must parse.
        /// </summary>
        private static string Get(string key) => OeSharedSettingsAccessor.Instance.Get(key);

        public static string DownloadSource => Get("DownloadSource");
        public static string BundleId => Get("BundleId");
        public static string AfterInstallBundleId => Get("AfterInstallBundleId");
        public static string DefaultView => Get("DefaultView");
        public static string ShowFtu => Get("ShowFtu");
        /// <summary>
        /// Writing goes straight to the accessor, which saves the whole file and raises
        /// OeSharedSettingsChanged.
        /// </summary>
        public static string ShowRegisterPopup { get => Get("ShowRegisterPopup"); set => OeSharedSettingsAccessor.Instance.Set("ShowRegisterPopup", value); }
        public static string MixPanelTracking => Get("MixPanelTracking");
        public static string TrackingToken => Get("TrackingToken");
        public static string ReportErrorsToBackend => Get("ReportErrorsToBackend");
        public static string ExperimentId => Get("ExperimentId");
        public static string ExperimentGroup => Get("ExperimentGroup");
        public static string FullScreenModeRetryPeriode => Get("FullScreenModeRetryPeriode");
        public static string SpotlightAvB2BRolloutDate { get => Get("SpotlightAvB2BRolloutDate"); set => OeSharedSettingsAccessor.Instance.Set("SpotlightAvB2BRolloutDate", value); }
        public static string SpotlightFinalMigrationIpmShowDate { get => Get("SpotlightFinalMigrationIpmShowDate"); set => OeSharedSettingsAccessor.Instance.Set("SpotlightFinalMigrationIpmShowDate", value); }
    }

    /// <summary>Reads and writes the shared settings file; a backup copy is written beside it.</summary>
    public class OeSharedSettingsAccessor : IOeSharedSettingsAccessor
    {
        /// <summary>
        /// Settable through Instance so that another IOeSharedSettingsAccessor can be swapped in;
        /// otherwise created lazily on first read.
        /// </summary>
        private static IOeSharedSettingsAccessor instance;
        /// <summary>
        /// Guards the cache and the file writes; the events are raised only after the lock is
        /// released.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Null means not loaded yet, and the next Get, DoesExist, Set or Remove reads the file;
        /// edits made to the file from elsewhere are not seen until ClearCache runs.
        /// </summary>
        private Dictionary<string, string> cache;

        public OeSharedSettingsAccessor()
        {
            Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "OE");
        }

        public static IOeSharedSettingsAccessor Instance
        {
            get { return instance ?? (instance = new OeSharedSettingsAccessor()); }
            set { instance = value; }
        }

        public event EventHandler<OeSharedSettingsChangedEventArgs> OeSharedSettingsChanged;

        public event EventHandler<EventArgs<string>> OeSharedSettingsRemoved;

        public string FileName => "OeSharedSettings.json";

        public string Path { get; set; }

        /// <summary>
        /// When null or empty, no backup copy is written.
        /// </summary>
        public string BackupFilePath { get; set; }

        private string FilePath => System.IO.Path.Combine(Path, FileName);

        public void ClearCache()
        {
            lock (lockObject)
                cache = null;
        }

        /// <summary>
        /// The key is not used; the whole cache is dropped.
        /// </summary>
        public void ClearCache(string key)
        {
            ClearCache();
        }

        public string Get(string key)
        {
            // A missing key and a key stored with a null value both give null; DoesExist tells the
            // two apart.
            lock (lockObject)
                return Load().TryGetValue(key, out var value) ? value : null;
        }

        public bool DoesExist(string key)
        {
            lock (lockObject)
                return Load().ContainsKey(key);
        }

        public void Set(string key, string value)
        {
            lock (lockObject)
            {
                // Load fills the cache first, so Save serializes the same dictionary that was just
                // changed.
                Load()[key] = value;
                Save();
            }
            // Raised on every Set, even when the new value equals the old one.
            OeSharedSettingsChanged?.Invoke(this, new OeSharedSettingsChangedEventArgs(key, value));
        }

        public void Remove(string key)
        {
            bool removed;
            lock (lockObject)
            {
                // When the key is absent, nothing is saved and no event is raised.
                removed = Load().Remove(key);
                if (removed)
                    Save();
            }
            if (removed)
                OeSharedSettingsRemoved?.Invoke(this, new EventArgs<string>(key));
        }

        private Dictionary<string, string> Load()
        {
            if (cache != null)
                return cache;
            // A missing file, or a deserialization that yields null, gives an empty dictionary;
            // nothing is written until the first Set or Remove.
            cache = File.Exists(FilePath)
                ? JsonSerializer.DeserializeFromString<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
            return cache;
        }

        private void Save()
        {
            // Creates the folder on the first save, so writing works before any settings file
            // exists.
            Directory.CreateDirectory(Path);
            var json = JsonSerializer.SerializeToString(cache);
            // The whole file is rewritten on each change, and the backup then receives identical
            // text.
            File.WriteAllText(FilePath, json);
            if (!string.IsNullOrEmpty(BackupFilePath))
                File.WriteAllText(BackupFilePath, json);
        }
    }
}
