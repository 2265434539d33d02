/*
 * Finds and deletes Windows recycle bin entries for a user session. ScanForItems checks the
 * signature of an executable beside this module and picks a random file in the session user's temp
 * folder. It runs that executable in the session with the argument "ScanRecycleBin" and the file
 * path. It then parses each line of the file into a RecycledItem and reports those under the
 * user's own $Recycle.Bin\<sid> folder through the callback. ScanRecycleBin writes that same line
 * format, one ToString line per item. RepairItem deletes the path held in an item's EntryKey once
 * it is shown to lie below a root-level $Recycle.Bin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication;

using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
   
    public class RecycleBinCleanerBackend : ICleanerBackend
    {
        /// <summary>
        /// Every item from CreateFileItem gets this value as both its category and its subcategory.
        /// </summary>
        private const string DefaultRuleCategory = "STR_CAT_RECYCLE_BIN";
        private const string DefaultRuleSubCategory = "STR_CAT_RECYCLE_BIN";

        /// <summary>
        /// Return codes of the ICleanerBackend methods: 0 for success, -1 for failure.
        /// </summary>
        private const int ResultOk = 0;
        private const int ResultError = -1;
        /// <summary>
        /// Both path checks compare this name case-insensitively.
        /// </summary>
        private const string RecycleBinFolderName = "$Recycle.Bin";
#region Dependency

        /// <summary>
        /// These are filled by Unity property injection and must be set before ScanForItems runs,
        /// which uses both of them.
        /// </summary>
        [Dependency]
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        #endregion

        #region ICleanerBackend Members
       
        #region Private members

        /// <summary>
        /// EntryKey carries the full path that RepairItem later checks and deletes. Checked = 1
        /// marks the item as selected. A folder gets the Directory attribute and a file gets 0.
        /// </summary>
        private ICleanerItem CreateFileItem(RecycledItem item)
        {
            return new FileCleanerItem
            {
                Content = CleanerItemContent.File,
                RuleCategory = DefaultRuleCategory,
                RuleSubcategory = DefaultRuleSubCategory,
                FilePath = item.FilePath,
                FileName = item.FileName,
                Size = item.FileSize,
                Attributes = (int)(item.IsFolder ? FileAttributes.Directory : 0),
                Checked = 1,
                EntryKey = item.FullFileName,
                ItemsCount = item.ItemsCount
            };
        }

        /// <summary>
        /// A reparse point is removed non-recursively, so the delete never follows a junction or
        /// link into its target. Failures are only logged, so RepairItem still returns ResultOk for
        /// a folder that was not removed.
        /// </summary>
        private void DeleteDirectoryRecursive(string path)
        {
            try
            {
                var info = new DirectoryInfo(path);
                if ((info.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                {
                    Directory.Delete(path, false);
                    return;
                }

                // Subfolders are visited first, so any nested reparse point is unlinked before the
                // final recursive delete reaches it.
                var dirs = Directory.GetDirectories(path);

                foreach(var dir in dirs)
                {
                    DeleteDirectoryRecursive(dir);
                }

                Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Cleaner, $"Cannot delete directory {path}: {ex.Message}");
            }
        }

        /// <summary>
        /// Walks up the ancestors and returns true at an ancestor named $Recycle.Bin that sits
        /// directly under a drive root. It returns false at the first reparse-point ancestor, or
        /// when it reaches the root. Example: for C:\$Recycle.Bin\S-1-x\$R1.txt, S-1-x fails the
        /// test because its grandparent C:\ exists, then $Recycle.Bin passes because C:\ has no
        /// parent. The folder C:\$Recycle.Bin itself yields false, as does D:\a\$Recycle.Bin\f.
        /// </summary>
        private static bool IsRecycleBinEntry(string path)
        {
            string fullPath = Path.GetFullPath(path);
            DirectoryInfo parent = Directory.GetParent(fullPath);
            while (parent != null)
            {
                if ((parent.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                {
                    return false;
                }
                if (parent.Parent != null && parent.Parent.Parent == null &&
                    string.Equals(parent.Name, RecycleBinFolderName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                parent = parent.Parent;
            }
            return false;
        }

        /// <summary>
        /// Accepts a path only inside the given user's own folder of a root-level recycle bin, for
        /// example C:\$Recycle.Bin\&lt;sid&gt;\$R1.txt for that user's SID; an unknown (empty) SID accepts none.
        /// </summary>
        private static bool IsUserRecycleBinEntry(string path, string userSid)
        {
            string fullPath = Path.GetFullPath(path);
            // GetFullPath resolves ".." segments before the prefix test. The trailing separator
            // stops a SID ending in 1001 from also matching a sibling folder whose SID ends in
            // 10010.
            return !string.IsNullOrEmpty(userSid) && fullPath.StartsWith(Path.Combine(Path.GetPathRoot(fullPath), RecycleBinFolderName, userSid) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
       
        /// <summary>
        /// Starts true. ScanRecycleBin sets it false before starting its worker, and CancelScan
        /// sets it back to true.
        /// </summary>
        private bool _canceled = true;
        #endregion

        #region ICleanerBackend Members

        /// <summary>
        /// Only resets the flag and returns ResultOk in every case.
        /// </summary>
        public int CancelScan()
        {
            if (!_canceled)
            {
                _canceled = true;
            }
            return ResultOk;
        }
        /// <summary>
        /// Performs no work and always returns ResultOk.
        /// </summary>
        public int FinishRepair()
        {
            return ResultOk;
        }
        /// <summary>
        /// Null items and items whose Content is not File fall through to ResultError. An item that
        /// cannot be cast to FileCleanerItem throws, is caught and also yields ResultError. An
        /// entry that no longer exists is logged and still returns ResultOk.
        /// </summary>
        public int RepairItem(ICleanerItem item)
        {
            try
            {
                if (item != null && item.Content == CleanerItemContent.File)
                {
                    FileCleanerItem fileItem = (FileCleanerItem)item; 

                    Log.Verbose(LogModule.CleaningService, "Trying to delete recycle bin item: " + fileItem.EntryKey);

                    // Any root-level recycle bin passes this check, not only the scanning user's
                    // folder, which is the narrower filter ScanForItems applies.
                    if (string.IsNullOrEmpty(fileItem.EntryKey) || !IsRecycleBinEntry(fileItem.EntryKey))
                    {
                        Log.Warning(LogModule.CleaningService, "Item is not located in a recycle bin: " + fileItem.EntryKey);
                        return ResultError;
                    }

                    if (File.Exists(fileItem.EntryKey) || Directory.Exists(fileItem.EntryKey))
                    {
                        // FileInfo is also built for a folder path, and its Attributes then
                        // include Directory, which picks the recursive branch.
                        FileInfo fi = new FileInfo(fileItem.EntryKey);

                        if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            Log.Verbose(LogModule.CleaningService, "Deleting recycle bin folder: " + fileItem.EntryKey);
                            DeleteDirectoryRecursive(fileItem.EntryKey);
                        }
                        else
                        {
                            Log.Verbose(LogModule.CleaningService, "Deleting recycle bin file: " + fileItem.EntryKey);
                            // A failure here throws into the outer catch and returns ResultError.
                            File.Delete(fileItem.EntryKey);
                        }
                    }
                    else
                    {
                        Log.Warning(LogModule.CleaningService, "Unable to find recycle bin item: " + fileItem.EntryKey);
                    }

                    return ResultOk;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.CleaningService, "Unable to delete recycle bin item: " + ex.Message);
            }

            return ResultError;

        }
        
        /// <summary>
        /// Pipeline: verify the executable, obtain a temp file name, run the executable in the
        /// session, then read, delete and parse the file.
        /// </summary>
        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            string DeviceOptimizationProcessPath= Path.Combine(GlobalFunctions.GetModuleDir(), "Dalrotia.SystemSpeedup.Core.DeviceOptimization.exe");

            // The existence and signature checks both happen before anything is launched in the
            // user's session.
            if (!File.Exists(DeviceOptimizationProcessPath) || !IsDalrotiaSignedClient(DeviceOptimizationProcessPath))
            {
                Log.Error(LogModule.CleaningService, $"DeviceOptimization process {DeviceOptimizationProcessPath} does not exist or is invalid");
                return ResultError;
            }

            string resultFile = GetUniqueResultFileName(sessionId);

            if (string.IsNullOrEmpty(resultFile))
            {
                Log.Error(LogModule.RecycleBin, $"Failed to get recycle bin tmp file name for session {sessionId}");
                return ResultError;
            }
            // The path is quoted so that a temp folder containing spaces reaches the executable as
            // a single argument.
            string args = "ScanRecycleBin \"" + resultFile + "\"";

            int res = Impersonate.StartAndWaitInSession(DeviceOptimizationProcessPath, args, (uint)sessionId, true);

            // Any result other than 0 is treated below as a failed scan.
            Log.Verbose(LogModule.RecycleBin, $"Impersonate.StartAndWaitInSession: {res}");

            try
            {
                // The file must exist and pass FileSystemSecurityHelper.IsActualFileName before it
                // is read.
                if (res != 0 || !File.Exists(resultFile) || !FileSystemSecurityHelper.IsActualFileName(resultFile))
                {
                    Log.Error(LogModule.RecycleBin, $"Failed to scan recycle bin for session {sessionId}");
                    return ResultError;
                }

                string[] lines = File.ReadAllLines(resultFile);

                // The file is checked again before deletion, since it lies in a folder the user
                // can change.
                if (FileSystemSecurityHelper.IsActualFileName(resultFile))
                {
                    File.Delete(resultFile);
                }

                Log.Verbose(LogModule.CleaningService,"Recycle bin tmp file content: " + string.Join(Environment.NewLine, lines));

                // The file lies in the user's writable temp folder, so only entries in the scanning
                // user's own recycle bin folder become items (RepairItem deletes what they name).
                string userSid = RegistryBackend.GetSidByUserName(UserModeHelperBackend.GetUserName());

                foreach (var l in lines)
                {
                    // Lines that FromString cannot parse return null and are skipped, as are entries
                    // outside the scanning user's recycle bin folder.
                    RecycledItem item = RecycledItem.FromString(l);

                    if (item != null && IsUserRecycleBinEntry(item.FullFileName, userSid))
                    {
                        callback.OnNewItem(CreateFileItem(item));
                    }
                }   
            }
            catch (Exception ex)
            {
                // An exception here is only logged. The method still returns ResultOk below, and
                // any items already reported stay reported.
                Log.Error(LogModule.RecycleBin,$"Fatal error while reading tmp file for recycle bin items: {ex.Message}");
            }

            return ResultOk;
        }

        /// <summary>
        /// Returns true only when neither the setup nor the worker thread throws. An empty file
        /// name returns false without starting the worker.
        /// </summary>
        public bool ScanRecycleBin(string resultFileName)
        {
            bool error = false;

            try
            {
                if (string.IsNullOrEmpty(resultFileName))
                {
                    Log.Error(LogModule.CleaningService, "Scan for recycle bin items error: Result file is not set");
                    return false;
                }

                // The worker writes error through the closure, and Join makes that write visible
                // before it is read in the return.
                Thread tWorker = new Thread(
                    delegate()
                    {
                        try
                        {
                            var scanList = new RecycleBin();
                            var lines = scanList.GetRecycledItems().ConvertAll(i => i.ToString());
                            // The output is one RecycledItem.ToString line per item, which must
                            // stay parseable by RecycledItem.FromString in ScanForItems.
                            File.WriteAllLines(resultFileName, lines);
                            Log.Verbose(LogModule.CleaningService, "Recycle bin found items: " + string.Join(Environment.NewLine, lines));
                        }
                        catch (Exception ex)
                        {
                            error = true;
                            Log.Error(LogModule.CleaningService, "Scan for recycle bin items fatal error: " + ex.Message);
                        }
                    });
                
                _canceled = false;
                // SetApartmentState is only valid before Start, so this call has to stay ahead of
                // it.
                tWorker.SetApartmentState(ApartmentState.STA);
                tWorker.Start();
                tWorker.Join();
               
            }
            catch (Exception ex)
            {
                error = true;
                Log.Error(LogModule.RecycleBin, "fatal error while scanning for recycle bin items: "+ex.Message);
            }
            return !error;
        }
       

        /// <summary>
        /// Returns false for a blank or missing path. Otherwise it returns the verifier's result
        /// for that single file, checked against the two publisher names listed.
        /// </summary>
        private bool IsDalrotiaSignedClient(String fileName)
        {
            if (!String.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
            {
                AssemblyLoadVerifier verifier = new AssemblyLoadVerifier(
                    AppDomain.CurrentDomain,
                    System.Diagnostics.Process.GetCurrentProcess().ProcessName, 
                    new[] { "Dalrotia Operations GmbH & Co. KG", "Dalrotia Operations GmbH" });

                return verifier.LockAndVerifyAssemblies(new System.Collections.ObjectModel.ReadOnlyCollection<string>(new List<string> { fileName }));
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string on any failure, which ScanForItems treats as an error.
        /// </summary>
        private string GetUniqueResultFileName(int sessionId)
        {
            try
            {
                // SessionId is set before the lookup so the temp variable is read for that
                // session. It stays set on the injected helper when ScanForItems later calls
                // GetUserName.
                UserModeHelperBackend.SessionId = sessionId;
                string resultFile= UserModeHelperBackend.GetEnvironmentVar("temp");
                resultFile=Path.Combine(resultFile, Path.GetRandomFileName());
                // An unresolved value is detected by its literal prefix. For example, "temp"
                // combined with a random name gives "temp\abcd1234.xyz", which is rejected here.
                if (resultFile.StartsWith("temp"))
                {
                    Log.Error(LogModule.RecycleBin, "Cannot resolve temp environment variable");
                    return string.Empty;
                }
                Log.Verbose(LogModule.CleaningService, "Recycle bin tmp file name: " + resultFile);
                return resultFile;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.RecycleBin, "Failed to get result file name: " + ex.Message);
                return string.Empty;
            }
        }
        #endregion

        /// <summary>
        /// The backupfile argument is ignored, and the method always returns ResultOk.
        /// </summary>
        public int StartRepair(string backupfile)
        {
            return ResultOk;
        }

        #endregion
    }
}
