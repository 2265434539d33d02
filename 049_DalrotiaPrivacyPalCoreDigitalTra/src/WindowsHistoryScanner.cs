/*
 * Gathers Windows history traces from a fixed registry list and two user folders. Each trace is
 * stored through the base PushDbItem/FlushDbItems pair with a "cat_" category built from the
 * entry's display name. DoExecute runs the base setup and then ScanRegistry followed by
 * ScanFileSystem. Both log their own errors, so the method returns true unless something escapes
 * them. ScanRegistry moves progress from 0 to 50 across the registry list and ScanFileSystem from
 * 50 to 100 across the folders. The registry entries live in the mutable _regKeys list, which
 * ScanRegistry rewrites in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Database;
using Microsoft.Practices.Unity;
using Dalrotia.PrivacyPal.Core.CommonUtils;

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    /// <summary>
    /// Scanner for Windows history
    /// </summary>
    public class WindowsHistoryScanner : ApplicationUsageScannerBase
    {
        /// <summary>
        /// 28 entries, processed in order. Entries with a ValueName read just that value, entries
        /// without one read every value name of the key, and a "\*" segment expands to each subkey.
        /// </summary>
        private readonly List<RegKeyEntry> _regKeys = new List<RegKeyEntry>
            {
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "File_Open_MRU", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\LastVisitedMRU"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "File_Open_MRU", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\LastVisitedPidlMRU"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "File_Open_MRU", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSaveMRU"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "File_Open_MRU", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSavePidlMRU"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "File_Open_MRU", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSaveMRU\*"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "File_Open_MRU", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSavePidlMRU\*"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Search_History", Path = @"Software\Microsoft\Search Assistant\ACMru\5603"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Search_History", Path = @"Software\Microsoft\Search Assistant\ACMru\5604"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Search_History", Path = @"Software\Microsoft\Search Assistant\ACMru\5001"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Search_History", Path = @"Software\Microsoft\Search Assistant\ACMru\5647"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Search_History", Path = @"Software\Microsoft\Internet Explorer\Explorer Bars\{C4EE31F3-4768-11D2-BE5C-00A0C9A83DA1}\FilesNamedMRU"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Desktop_Background_History", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Wallpaper\MRU"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Desktop_Background_History", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Wallpapers\Images"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Desktop_Background_History", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Wallpapers", ValueName = "BackgroundHistoryPath0"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Desktop_Background_History", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Wallpapers", ValueName = "BackgroundHistoryPath1"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Desktop_Background_History", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Wallpapers", ValueName = "BackgroundHistoryPath2"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Desktop_Background_History", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Wallpapers", ValueName = "BackgroundHistoryPath3"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Desktop_Background_History", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Wallpapers", ValueName = "BackgroundHistoryPath4"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Microsoft_Paint", Path = @"Software\Microsoft\Windows\CurrentVersion\Applets\Paint\Recent File List"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Microsoft_Wordpad", Path = @"Software\Microsoft\Windows\CurrentVersion\Applets\Wordpad\Recent File List"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Remote_Desktop", Path = @"Software\Microsoft\Terminal Server Client\Default"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "LAN_MRU", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Map Network Drive MRU"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "LAN_MRU", Path = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComputerDescriptions"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "Registry", Path = @"Software\Microsoft\Windows\CurrentVersion\Applets\Regedit", ValueName = @"LastKey"},
                new RegKeyEntry{RootKeyName = "HKEY_LOCAL_MACHINE", DisplayName = "DirectX_MRU", Path = @"Software\Microsoft\Direct3D\MostRecentApplication", ValueName = "Name"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "DirectX_MRU", Path = @"Software\Microsoft\Direct3D\MostRecentApplication", ValueName = "Name"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "DirectX_MRU", Path = @"Software\Microsoft\DirectDraw\MostRecentApplication", ValueName = "Name"},
                new RegKeyEntry{RootKeyName = "HKEY_CURRENT_USER", DisplayName = "DirectX_MRU", Path = @"Software\Microsoft\DirectDraw\MostRecentApplication", ValueName = "Id"},
            };
        
        public WindowsHistoryScanner()
        {
            ScannerId = "3";
        }

        /// <summary>
        /// Perform scan for windows history items. This includes windows explorer items.
        /// </summary>
        /// <param name="sessionId">Scan session id of master scanner</param>
        /// <returns>True if scan successful, false otherwise</returns>
        protected override bool DoExecute(int sessionId)
        {
            try
            {
                base.DoExecute(sessionId);

                // Registry first, so progress runs 0–50 there and 50–100 in the file pass.
                ScanRegistry();
                ScanFileSystem();

                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DigitalTraces, "Unknown error while scanning for windows history: " + e.Message);
                return false;
            }
        }

        private void ScanRegistry()
        {
            UpdateProgress(0);
            // Resolving the backend is outside the per-entry try, so a failure here reaches
            // DoExecute's catch and yields false.
            var registryBackend = Container.Resolve<IRegistryBackend>();
            int i = 0;
            foreach (var regKey in _regKeys)
            {
                try
                {
                    // Rewrites the entry itself: the user's SID is prefixed to Path and the root
                    // becomes HKEY_USERS. Because the root then no longer equals
                    // HKEY_CURRENT_USER, a later scan on the same instance does not prefix it
                    // again.
                    if (regKey.RootKeyName == "HKEY_CURRENT_USER")
                    {
                        regKey.Path = Path.Combine(registryBackend.GetSidByUserName(_umh.GetEnvironmentVar("%username%")), regKey.Path);
                        regKey.RootKeyName = "HKEY_USERS";
                    }

                    if (regKey.Path.Contains(@"\*"))
                    {
                        // Only the part before "*" is used to list subkeys, e.g.
                        // "<sid>\...\OpenSaveMRU\". The listing uses HKEY_USERS directly, which
                        // matches because every wildcard entry started under HKEY_CURRENT_USER and
                        // was rewritten above.
                        var subKeyItems = regKey.Path.Split('*'); // Work only with the first item.
                        var listOfSubKeyItems = registryBackend.GetSubKeyNames("HKEY_USERS", subKeyItems[0]);
                        foreach (var subKeyItem in listOfSubKeyItems)
                        {
                            // Each subkey name X replaces the "*", giving "...\OpenSaveMRU\X",
                            // whose value names are stored under HKEY_USERS\...\X.
                            var newSubKeyItem = regKey.Path.Replace("*", subKeyItem);
                            AddRegValuesToDb(regKey.DisplayName, Path.Combine(regKey.RootKeyName, newSubKeyItem),
                                             registryBackend.GetValueNames(regKey.RootKeyName, newSubKeyItem));
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(regKey.ValueName))
                        {
                            AddRegValuesToDb(regKey.DisplayName, Path.Combine(regKey.RootKeyName, regKey.Path), registryBackend.GetValueNames(regKey.RootKeyName, regKey.Path));
                        }
                        else
                        {
                            // Single-value entries are added only if the value exists, passed as a
                            // one-element list.
                            if (registryBackend.ValueExists(Path.Combine(regKey.RootKeyName, regKey.Path), regKey.ValueName))
                                AddRegValuesToDb(regKey.DisplayName, Path.Combine(regKey.RootKeyName, regKey.Path), new List<string> { regKey.ValueName });
                        }
                    }    
                }
                catch (Exception e)
                {
                    // A failing entry is logged and skipped, and the loop and progress continue
                    // with the next one.
                    Log.Error(LogModule.DigitalTraces, "Unknown error while scanning registry for windows history: " + e.Message);
                }

                // Integer progress over 28 entries: after the 14th, 14 * 50 / 28 = 25, and after
                // the last it reaches 50.
                UpdateProgress(++i * 50 / _regKeys.Count);
            }
            UpdateProgress(50);
        }

        private void ScanFileSystem()
        {
            try
            {
                var fileSystemBackend = Container.Resolve<IFileSystemBackend>();
                // Each tuple is (category suffix, environment variable, path below it); for
                // example, "%localappdata%" plus "Microsoft\Windows\History" for Internet_History.
                var fsDirs = new List<Tuple<string, string, string>>
                    { 
                        new Tuple<string, string, string>("Files_Folders_MRU", "%appdata%", @"Microsoft\Windows\Recent"), // Recent Items & Jump Lists
                        new Tuple<string, string, string>("Internet_History", "%localappdata%", @"Microsoft\Windows\History"),
                    };

                for (int i = 0; i < fsDirs.Count; i++)
                {
                    var tuple = fsDirs[i];
                    // Path.Combine inserts or keeps a single separator between the variable's
                    // value and the relative path.
                    var basePath = Path.Combine(_umh.GetEnvironmentVar(tuple.Item2), tuple.Item3);
                    var fileList = fileSystemBackend.GetFiles(basePath, searchOption: SearchOption.AllDirectories);
                    if (fileList.Any())
                    {
                        AddFilesToDb(tuple.Item1, fileList);
                    }
                    // With two folders, progress goes to 50 + 1 * 50 / 2 = 75 and then to 100.
                    UpdateProgress(50 + ((i + 1)*50/fsDirs.Count));
                }
            }
            catch (Exception e)
            {
                // An error aborts the remaining folders; it is logged, and DoExecute still returns
                // true.
                Log.Error(LogModule.DigitalTraces, "Error while scanning file traces of Windows history: " + e.Message);
            }
        }

        /// <summary>
        /// Push files to DB.
        /// </summary>
        private void AddFilesToDb(string categoryName, List<FileInfo> files)
        {
            // Empty lists return before FlushDbItems, so nothing is flushed for a source with no
            // items.
            if (!files.Any())
            {
                return;
            }

            foreach (var file in files)
            {
                // The case-insensitive StartsWith skips "desktop.ini" and any name beginning with
                // it, such as "Desktop.INI".
                if (file.Name.StartsWith("desktop.ini", StringComparison.InvariantCultureIgnoreCase) || DynExclusions.IsExcluded(file.FullName))
                {
                    continue;
                }
                PushDbItem("cat_" + categoryName, file.DirectoryName, file.Name, AppHistoryFormat.File);
            }
            FlushDbItems();
        }

        private void AddRegValuesToDb(string categoryName, string path, List<string> values)
        {
            if (!values.Any())
            {
                return;
            }

            foreach (string value in values)
            {
                // Each value name is stored with the full key path, including its root, as its
                // location.
                PushDbItem("cat_" + categoryName, path, value, AppHistoryFormat.Registry);
            }
            FlushDbItems();
        }

        /// <summary>
        /// Inner class for the entries of the Windows history list 
        /// </summary>
        private class RegKeyEntry
        {
            /// <summary>
            /// Root hive name. HKEY_CURRENT_USER entries are changed to HKEY_USERS by ScanRegistry.
            /// </summary>
            public string RootKeyName;
            
            /// <summary>
            /// Key path below the root. It may contain "\*" for subkey expansion and gains the
            /// user's SID prefix when rewritten.
            /// </summary>
            public string Path;
            
            /// <summary>
            /// When null or empty, all value names of the key are read; otherwise only this value
            /// is read, if it exists.
            /// </summary>
            public string ValueName;
            
            /// <summary>
            /// Suffix of the stored category; for example, "File_Open_MRU" gives
            /// "cat_File_Open_MRU".
            /// </summary>
            public string DisplayName;
        }
    }
}
