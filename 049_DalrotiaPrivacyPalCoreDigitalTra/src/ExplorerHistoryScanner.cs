/*
 * Gathers Windows Explorer usage traces from two sources and stores them through the base class's
 * PushDbItem/FlushDbItems pair under the category "cat_explorer". DoExecute runs the base setup
 * and then ScanFileSystem, which lists every file below the user's Recent folder. Only if that
 * succeeds does it run ScanRegistry, which reads value names from a fixed set of Explorer keys
 * under HKEY_USERS for the current user's SID. Each batch of pushed items is flushed right after
 * it is pushed. Progress moves from 0 to 50 over the files and to 100 during the registry pass; an
 * error caught in either step is logged and makes DoExecute return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.PrivacyPal.Core.Host;
using Microsoft.Practices.Unity;
using Dalrotia.PrivacyPal.Core.CommonUtils;

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    /// <summary>
    /// Scanner for Windows Explorer usage history items.
    /// </summary>
    public class ExplorerHistoryScanner : ApplicationUsageScannerBase
    {
        public ExplorerHistoryScanner()
        {
            ScannerId = "4";
        }

        /// <summary>
        /// Start the scanning.
        /// </summary>
        /// <param name="sessionId">Master Scanner session id</param>
        /// <returns>true: successful | false: failed</returns>
        protected override bool DoExecute(int sessionId)
        {
            try
            {
                base.DoExecute(sessionId);
                // The && short-circuits, so if the file scan fails the registry is not scanned.
                return ScanFileSystem() && ScanRegistry();
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DigitalTraces, "Unknown error while scanning for Windows Explorer history: " + e.Message);
                return false;
            }
        }

        private bool ScanFileSystem()
        {
            try
            {
                UpdateProgress(0);
                var fileSystemBackend = Container.Resolve<IFileSystemBackend>();
                var pathNameList = new List<string>();
                pathNameList.Add("%appdata%\\Microsoft\\Windows\\Recent");

                foreach (var pathName in pathNameList)
                {
                    // The environment value is trimmed of a trailing backslash so that replacing
                    // "%appdata%" leaves exactly one separator before "Microsoft".
                    var myPathName = pathName.Replace("%appdata%", _umh.GetEnvironmentVar("%appdata%").TrimEnd('\\'));

                    // AllDirectories means files in subfolders of Recent are included too.
                    var fileList = fileSystemBackend.GetFiles(myPathName, searchOption: SearchOption.AllDirectories);
                    if (fileList.Any())
                    {
                        AddFilesToDb(fileList);
                    }
                    UpdateProgress(50);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DigitalTraces, "Error while scanning file traces of Windows Explorer history: " + e.Message);
                return false;
            }
        }

        private bool ScanRegistry()
        {
            try
            {
                var registryBackend = Container.Resolve<IRegistryBackend>();
                var subKeyList = new List<string>();
                subKeyList.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\RunMRU");
                subKeyList.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\TypedPaths");
                subKeyList.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\RecentDocs");
                // The trailing "\*" marks a key whose subkeys are each read. RecentDocs itself is
                // listed separately, so both its own values and its subkeys' values are collected.
                subKeyList.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\RecentDocs\*");
                subKeyList.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Doc Find Spec MRU");
                subKeyList.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\FindComputerMRU");
                subKeyList.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StreamMRU");
                subKeyList.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\PrnPortsMRU");
                subKeyList.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\WordWheelQuery");

                String userName = _umh.GetEnvironmentVar("%username%");
                String rootKey = "HKEY_USERS";
                // The SID becomes the first path part, so each key is read as
                // HKEY_USERS\<sid>\SOFTWARE\...
                String currentSid = registryBackend.GetSidByUserName(userName);

                foreach (var subKeyName in subKeyList)
                {
                    var subKeyPath = Path.Combine(currentSid, subKeyName);
                    List<String> valueNamesList;
                    // The "\*" is removed and every direct subkey X of the remaining key is read
                    // and stored under its own path HKEY_USERS\<sid>\...\X. Only one level is
                    // walked.
                    if (subKeyPath.EndsWith(@"\*"))
                    {
                        subKeyPath = subKeyPath.Replace(@"\*", "");

                        var subKeyNamesList = registryBackend.GetSubKeyNames(rootKey, subKeyPath);
                        foreach (var subKeyName2 in subKeyNamesList)
                        {
                            valueNamesList = registryBackend.GetValueNames(rootKey, Path.Combine(subKeyPath, subKeyName2));
                            AddRegValuesToDb(Path.Combine(rootKey, subKeyPath, subKeyName2), valueNamesList);
                        }
                    }
                    else
                    {
                        // Non-wildcard keys are added only if they have at least one value name.
                        var values = registryBackend.GetValueNames(rootKey, subKeyPath);
                        if (values.Any())
                            AddRegValuesToDb(Path.Combine(rootKey, subKeyPath), values);
                    }
                    // Progress is set to 100 after each key rather than stepping through the list.
                    UpdateProgress(100);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DigitalTraces, "Error while scanning registry traces of Windows Explorer history: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Fill DB with new found file items.
        /// </summary>
        /// <param name="fileList">List of new found files</param>
        private void AddFilesToDb(List<FileInfo> fileList)
        {
            foreach (var item in fileList)
            {
                // Files matching dynamic exclusions are skipped. Directory and name are stored
                // separately with the File format.
                if (DynExclusions.IsExcluded(item.FullName))
                {
                    continue;
                }
                PushDbItem("cat_explorer", item.DirectoryName, item.Name, AppHistoryFormat.File);
            }
            FlushDbItems();
        }

        /// <summary>
        /// Fill DB with new found registry items.
        /// </summary>
        /// <param name="itemsList">List of new found registry value names</param>
        private void AddRegValuesToDb(string key, List<string> itemsList)
        {
            foreach (var item in itemsList)
            {
                // Each value name is stored with the full key path, including the HKEY_USERS root,
                // as its location.
                PushDbItem("cat_explorer", key, item, AppHistoryFormat.Registry);
            }
            FlushDbItems();
        }
    }
}
