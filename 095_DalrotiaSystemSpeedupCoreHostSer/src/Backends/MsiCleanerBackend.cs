/*
 * Turns files reported by a MicrosoftInstallerScanner into file cleaner items and deletes those
 * items on repair. ScanForItems stores the caller's callback, attaches one handler to the
 * scanner's file-found event on its first call, then runs FindOrphanedFiles; each reported path
 * goes through CreateFileItem and on to the callback. RepairItem later deletes the path held in an
 * item's EntryKey, as a file or as a directory tree. CancelScan forwards to the scanner, while
 * StartRepair and FinishRepair do nothing and return 0.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library.MicrosoftInstaller;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Backends
{
    public class MsiCleanerBackend : ICleanerBackend
    {
        private readonly MicrosoftInstallerScanner _installerScanner = new MicrosoftInstallerScanner();
        /// <summary>
        /// Replaced on every scan; the event handler reads this field when the event fires, so
        /// files go to the most recent callback.
        /// </summary>
        private ICleanerScanCallback _scanCallback;
        /// <summary>
        /// Set after the first subscription so that later scans do not add another handler, which
        /// would report each file once more per extra handler.
        /// </summary>
        private bool _handlerAttached;

        private const string DefaultRuleCategory = "STR_CAT_UNUSED_WIN_FILES";
        private const string DefaultRuleSubCategory = "STR_SCAT_MICROSOFTINSTALLER";

        public int CancelScan()
        {
            _installerScanner.Cancel();
            return 0;
        }

        public int FinishRepair()
        {
            return 0;
        }

        /// <summary>
        /// Deletes subdirectories depth-first, then the directory itself. Any exception at any
        /// level is logged and swallowed, so the caller never sees a failure from here.
        /// </summary>
        private void DeleteDirectoryRecursive(string path)
        {
            try
            {
                foreach (var dir in Directory.GetDirectories(path))
                {
                    DeleteDirectoryRecursive(dir);
                }
                Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                Log.Warning(Log.Module(Log.LogModules.Cleaner), string.Format("Cannot delete directory {0}: {1}", path, ex.Message));
            }
        }

        /// <summary>
        /// Returns 0 for any File item, even when the path is missing (only a warning) or a
        /// directory delete failed (swallowed above). Returns -1 for a null item, a non-File item,
        /// or when an exception escapes, such as from File.Delete.
        /// </summary>
        public int RepairItem(ICleanerItem item)
        {
            try
            {
                if (item != null && item.Content == CleanerItemContent.File)
                {
                    // If a File item is not a FileCleanerItem, the cast throws and the method
                    // returns -1 through the catch.
                    var fileItem = (FileCleanerItem)item;
                    Log.Verbose(Log.Module(Log.LogModules.MsiCleaner), "Trying to delete msi item: " + fileItem.EntryKey);
                    if (File.Exists(fileItem.EntryKey) || Directory.Exists(fileItem.EntryKey))
                    {
                        var fileInfo = new FileInfo(fileItem.EntryKey);
                        // FileInfo also wraps a directory path, and its Attributes then include
                        // Directory, which selects the branch.
                        if ((fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            Log.Verbose(Log.Module(Log.LogModules.MsiCleaner), "Deleting msi folder: " + fileItem.EntryKey);
                            DeleteDirectoryRecursive(fileItem.EntryKey);
                        }
                        else
                        {
                            Log.Verbose(Log.Module(Log.LogModules.MsiCleaner), "Deleting msi file: " + fileItem.EntryKey);
                            File.Delete(fileItem.EntryKey);
                        }
                    }
                    else
                    {
                        Log.Warning(Log.Module(Log.LogModules.MsiCleaner), "Unable to find msi item: " + fileItem.EntryKey);
                    }
                    return 0;
                }
            }
            catch (Exception e)
            {
                Log.Error(Log.Module(Log.LogModules.MsiCleaner), "Unable to delete msi item: " + e.Message);
            }

            return -1;
        }

        /// <summary>
        /// Builds a checked item in the Microsoft Installer subcategory. Size comes from
        /// FileInfo.Length, and EntryKey keeps the full path that RepairItem deletes.
        /// </summary>
        private ICleanerItem CreateFileItem(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            return new FileCleanerItem
            {
                Content = CleanerItemContent.File,
                RuleCategory = DefaultRuleCategory,
                RuleSubcategory = DefaultRuleSubCategory,
                FilePath = fileName.GetDirectoryName(),
                FileName = fileName.GetFileName(),
                Size =  fileInfo.Length,
                Attributes = (int)fileInfo.Attributes,
                Checked = 1,
                EntryKey = fileName
            }; 
        }

        /// <summary>
        /// Always returns 0. Errors from subscribing or scanning are only logged.
        /// </summary>
        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            try
            {
                // A single handler is attached once and reports each file to the current scan's callback.
                _scanCallback = callback;
                if (!_handlerAttached)
                {
                    _installerScanner.OnNewFileFound += fileName => _scanCallback.OnNewItem(CreateFileItem(fileName));
                    _handlerAttached = true;
                }
                _installerScanner.FindOrphanedFiles();
            }
            catch (Exception e)
            {
                Log.Error(Log.Module(Log.LogModules.FileSystem), e.Message ?? "");
            }
            return 0;
        }

        public int StartRepair(string backupfile)
        {
            return 0;
        }

    }
}
