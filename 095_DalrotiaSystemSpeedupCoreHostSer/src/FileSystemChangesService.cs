/*
 * Records file-system changes reported by a FileChangesWatcher, buffers them in memory and writes
 * them in bulk to the FileSystemChanges table, then rebuilds sets of created and deleted paths
 * from that table on request. The watcher callback feeds NewChangeEvent, which filters and
 * deduplicates events into _events and calls FlushEventsToTable. An unforced flush happens at most
 * once per FlushInterval seconds, and no flush happens while LockCount is above zero. Call
 * GetChanges with flags 0 before asking for Created or Deleted, since only that call fills
 * _createdFiles and _deletedFiles.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class FileSystemChangesService : ChangesServiceBase
    {
        public const string TableName = "FileSystemChanges";
        /// <summary>
        /// Pending events as change type, full path and old path (empty unless renamed); guarded by
        /// locking the list itself.
        /// </summary>
        private readonly List<Tuple<int, string, string>> _events = new List<Tuple<int, string, string>>();
        /// <summary>
        /// Events under these lowercased prefixes are ignored: the running process's directory, the
        /// product folder under common application data and the session directory.
        /// </summary>
        private readonly List<string> _whiteList = new List<string>
        {
            Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName)?.ToLowerInvariant(),
            (Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup").ToLowerInvariant(),
            UserModeHelper.FullSessionDir.ToLowerInvariant()
        };
        /// <summary>
        /// Minimum seconds between unforced flushes to the database.
        /// </summary>
        public int FlushInterval = 15;
        private DateTime _lastDbUpdate = DateTime.MinValue;
        /// <summary>
        /// Most recently queued event, used to drop an immediate repeat of the same change.
        /// </summary>
        private Tuple<int, string, string> _lastEvent;
        private Dictionary<string, string> _createdFiles = new Dictionary<string, string>();
        private Dictionary<string, string> _deletedFiles = new Dictionary<string, string>(); 

        public FileSystemChangesService()
        {
            Init(new FileChangesWatcher(FileChangeEventHandler, false), TableName, FileSystemChangesTableColumn.Change.ToString());
        }

        /// <summary>
        /// Drops the event when IgnoreEvent set its type or 15, the value of
        /// WatcherChangeTypes.All, and drops it when its lowercased path starts with a whitelisted
        /// prefix. It is also dropped when it exactly repeats the last queued event; only
        /// consecutive repeats are dropped, so A, B, A keeps all three.
        /// </summary>
        private void NewChangeEvent(WatcherChangeTypes type, string fullPath, string fullOldPath = "")
        {
            if (SkipEventId == (int)type || SkipEventId == 15)
                return;

            if (_whiteList.Any(fullPath.ToLowerInvariant().StartsWith))
                return;

            lock (_events)
            {
                if (_lastEvent != null && _lastEvent.Item1 == (int)type &&
                    _lastEvent.Item2.Equals(fullPath) && _lastEvent.Item3.Equals(fullOldPath))
                    return;

                _lastEvent = Tuple.Create((int)type, fullPath, fullOldPath);
                _events.Add(_lastEvent);
            }

            FlushEventsToTable(false);
        }

        private void FlushEventsToTable(bool force)
        {
            if (LockCount > 0)
                return;

            // Example: with FlushInterval 15, an event 10 seconds after the last flush stays
            // buffered, and one at 16 seconds writes the whole buffer. The timestamp is reset even
            // when the buffer is empty.
            if ((DateTime.Now - _lastDbUpdate).TotalSeconds >= FlushInterval || force)
            {
                var status = false;
                lock (_events)
                {
                    _lastDbUpdate = DateTime.Now;
                    if (_events.Any())
                    {
                        Log.Verbose(LogModule.Watcher, $"Flushing {_events.Count} file changes events");
                        var events = _events.Select(item => new Dictionary<string, string>
                        {
                            { FileSystemChangesTableColumn.Change.ToString(), item.Item1.ToString() },
                            { FileSystemChangesTableColumn.FullFileName.ToString(), item.Item2.ToLowerInvariant() },
                            { FileSystemChangesTableColumn.FullOldFileName.ToString(), item.Item3.ToLowerInvariant() }
                        }).ToList();
                        status = DatabaseService.BulkInsert(TableName, events);
                        _events.Clear();
                    }
                }
                // DbUpdated is raised after the lock is released and only when BulkInsert reported
                // success.
                if (status)
                {
                    OnDbUpdate(new EventArgs());
                }
            }
        }
        
        /// <summary>
        /// Rewrites created paths containing oldPath so they show the new location; for example,
        /// the created entry c:\a\x.txt with oldPath c:\a and newPath c:\b becomes c:\b\x.txt. A
        /// rewritten key that already exists is not added twice.
        /// </summary>
        private void UpdatePaths(string oldPath, string newPath)
        {
            if (_createdFiles.Count == 0)
                return;

            var pathsToReplace = new List<string>();
            foreach (var createdPath in _createdFiles)
            {
                if (createdPath.Key.Contains(oldPath))
                    pathsToReplace.Add(createdPath.Key);
            }
            foreach (var pathToReplace in pathsToReplace)
            {
                var updatedPath = pathToReplace.Replace(oldPath, newPath);
                _createdFiles.Remove(pathToReplace);
                if (!_createdFiles.ContainsKey(updatedPath))
                    _createdFiles.Add(updatedPath, "");
            }
            pathsToReplace.Clear();
        }

        /// <summary>
        /// Forces pending events into the table, empties both sets, then pages through rows
        /// starting at Id 1 and resolves each path to its long form. A rename marks the old path
        /// deleted and, when no file exists at the new path, moves created entries under the old
        /// path. Every row other than a deletion, renames included, adds its path to the created
        /// set. Errors are logged and can leave the sets partly filled.
        /// </summary>
        private void ReadChangesFromDb()
        {
            FlushEventsToTable(true);
            Clear();

            try
            {
                var index = 1;

                var sets = base.GetChanges(0, index);

                var count = sets.Count();

                while (sets != null && count > 0)
                {
                    foreach (Dictionary<string, string> set in sets)
                    {
                        var type = (WatcherChangeTypes)Convert.ToUInt32(set[FileSystemChangesTableColumn.Change.ToString()]);

                        var longFullPath = FileUtils.GetLongPathName(set[FileSystemChangesTableColumn.FullFileName.ToString()]);

                        var longFullOldPath = FileUtils.GetLongPathName(set[FileSystemChangesTableColumn.FullOldFileName.ToString()]);

                        if (type == WatcherChangeTypes.Renamed)
                        {
                            if (!File.Exists(longFullPath))
                                UpdatePaths(longFullOldPath, longFullPath);
                            if (!_deletedFiles.ContainsKey(longFullOldPath))
                                _deletedFiles.Add(longFullOldPath, "");
                        }

                        if (type == WatcherChangeTypes.Deleted)
                        {
                            if (!_deletedFiles.ContainsKey(longFullPath))
                                _deletedFiles.Add(longFullPath, "");
                        }
                        else
                        {
                            if (!_createdFiles.ContainsKey(longFullPath))
                                _createdFiles.Add(longFullPath, "");
                        }
                    }

                    // Example: a first page of 10000 rows moves index from 1 to 10001, so the next
                    // query starts where the last one ended.
                    index += count;
                    sets = base.GetChanges(0, index);
                    count = sets.Count();
                }
            }
            catch (Exception x)
            {
                Log.Error(LogModule.Host, "ReadChangesFromDb: " + x.Message);
            }
        }

        public override void Clear()
        {
            _createdFiles.Clear();
            _deletedFiles.Clear();
            GC.Collect();
        }
        
        private void FileChangeEventHandler(object sender, FileChangeEventArgs args)
        {
            switch (args.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    NewChangeEvent(WatcherChangeTypes.Created, args.FullPath);
                    break;
                case WatcherChangeTypes.Deleted:
                    NewChangeEvent(WatcherChangeTypes.Deleted, args.FullPath);
                    break;
                case WatcherChangeTypes.Changed:
                    // A modification is recorded as a creation, so changed files end up in the
                    // created set.
                    NewChangeEvent(WatcherChangeTypes.Created, args.FullPath);
                    break;
                case WatcherChangeTypes.Renamed:
                    NewChangeEvent(WatcherChangeTypes.Renamed, args.FullPath, args.OldFullPath);
                    break;
            }
        }

        /// <summary>
        /// Flags 0 rebuilds the sets from the database and returns null; 1 (Created) or 2 (Deleted)
        /// returns a new list of the stored paths; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override IEnumerable<object> GetChanges(int flags, int startIndex = 0)
        {
            if (flags == 0)
            {
                ReadChangesFromDb();
                return null;
            }

            Dictionary<string, string> files;

            switch ((WatcherChangeTypes)flags)
            {
                case WatcherChangeTypes.Created:
                    files = _createdFiles;
                    break;
                case WatcherChangeTypes.Deleted:
                    files = _deletedFiles;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(flags), flags, null);
            }

            var changesList = new List<string>();

            if (files.Any())
                changesList.AddRange(files.Select(item => item.Key));

            return changesList;
        }
        
        public override void Start(bool async, string path = null)
        {
            // Besides the MergeScan check that Update in the base class makes, starting here also
            // requires the JunkMergeScan setting to be Yes; otherwise the watcher stays disabled.
            bool enabled = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.Scanner, Key = ScannerKeys.JunkMergeScan, Default = Defaults.JunkMergeScan }).Value == DefaultValue.Yes;
            Log.Verbose(LogModule.Watcher, "Tracking file changes enabled: " + enabled);
            if (enabled)
                base.Start(async, path);
        }

        public override void Stop(bool async)
        {
            // Activity is read before stopping, so buffered events are flushed only if the watcher
            // was running.
            bool active = Active();
            base.Stop(async);
            if (active)
                FlushEventsToTable(true);
        }

        public override void LockChanges(bool isLocked)
        {
            // FlushEventsToTable does nothing while LockCount is above zero, so pending events are
            // written just before the first lock takes effect; nested locks do not flush again.
            if (isLocked && LockCount == 0)
                    FlushEventsToTable(true);
            base.LockChanges(isLocked);
        }
    }
}
