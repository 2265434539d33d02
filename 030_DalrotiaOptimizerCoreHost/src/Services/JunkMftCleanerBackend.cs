/*
 * Finds junk files by reading the NTFS master file table of selected drives, and deletes the found
 * items on repair. ScanForItems takes drive letters from the Scanner/AdditionalLocations setting
 * and keeps only ready NTFS fixed or removable drives. It walks every node of each drive's MFT,
 * matches non-directory file names against suffix rules and reports each match through the
 * callback. The _canceled flag is shared by ScanForItems, which clears it at start, and
 * CancelScan, which sets it; both scan loops check it before each drive and each node. StartRepair
 * and FinishRepair do nothing and return 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Filesystem.Ntfs;
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class JunkMftCleanerBackend : ICleanerBackend
    {
        /// <summary>
        /// Starts true and is cleared only when ScanForItems begins, so a CancelScan before any
        /// scan changes nothing.
        /// </summary>
        private bool _canceled = true;

        [Dependency]
        public ISettingsServiceHost SettingsService { get; set; }


        /// <summary>
        /// MatchRule checks these in order and takes the first rule with a matching suffix; both
        /// rules report the same category and subcategory, so order only decides which list wins.
        /// No leading dot is required, so "log.txt" also matches "setuplog.txt".
        /// </summary>
        private readonly List<JunkMftCleanerRule> _rules = new List<JunkMftCleanerRule>
        {
            new JunkMftCleanerRule { Category = "STR_CAT_REPORT_LOGS", Subcategory = "STR_SCAT_RL_ACT_TRACES", Extensions = new List<string> { ".trc" } },
            new JunkMftCleanerRule { Category = "STR_CAT_REPORT_LOGS", Subcategory = "STR_SCAT_RL_ACT_TRACES", Extensions = new List<string> { ".log", "._mp", ".tmp", ".bak", ".gid", ".old", ".query", "log.txt", ".temp" } },
        };

        /// <summary>
        /// call method to immediately cancel scan
        /// </summary>
        /// <returns>result</returns>
        public int CancelScan()
        {
            if (!_canceled)
            {
                _canceled = true;
            }

            return (int)0;
        }

        /// <summary>
        /// hook called when repair mode is done
        /// </summary>
        /// <returns>result</returns>
        public int FinishRepair()
        {
            return (int)0;
        }

        /// <summary>
        /// repairs a single item
        /// </summary>
        /// <param name="item">item to repair</param>
        public int RepairItem(ICleanerItem item)
        {
            // Returns 0 when the item was deleted or is already gone from disk. It returns -1 for
            // a null item, a non-file item or any exception, including a failed cast or a refused
            // delete; failures are logged, not thrown.
            try
            {
                if (item != null && item.Content == CleanerItemContent.File)
                {
                    FileCleanerItem file = (FileCleanerItem)item;

                    // The Directory attribute bit read at scan time chooses between a plain file
                    // delete and a recursive delete of the whole directory tree.
                    if ((file.Attributes & (int)FileAttributes.Directory) == 0)
                    {
                        if (File.Exists(file.FullFileName))
                        {
                            File.Delete(file.FullFileName);
                        }
                    }
                    else
                    {
                        if (Directory.Exists(file.FullFileName))
                        {
                            Directory.Delete(file.FullFileName, true);
                        }
                    }

                    return (int)0;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.Junk, "Unable to delete file item (mft): " + ex.Message);
            }

            return -1;
        }

        private List<string> GetScanLocations()
        {
            // Reads a semicolon-separated list and keeps only the first character of each entry as
            // a drive letter, so "C:\;d:\data" yields ["C", "d"].
            SettingsGetResponse result = this.SettingsService.GetValue(new SettingsGetArgs()
            {
                Section = "Scanner",
                Key = "AdditionalLocations",
                Default = "",
            });

            if (result.Response == EResponse.Ok && !string.IsNullOrWhiteSpace(result.Value))
            {
                var scanLocations = result.Value.Split(';');
                return scanLocations.Select(drive => drive.FirstOrDefault().ToString()).ToList();
            }

            // default: c:\
            return new List<string> { "c" };
        }

        private List<DriveInfo> GetLocalDrives()
        {
            var locations = GetScanLocations();
            var drives = DriveInfo.GetDrives();
            // IsReady is tested before DriveFormat because reading the format of a drive that is
            // not ready throws. The letter comparison ignores case, so the setting "c" matches the
            // root "C:\".
            return drives.Where(drive => locations.Any(s => s.Equals(drive.RootDirectory.Name.FirstOrDefault().ToString(), StringComparison.InvariantCultureIgnoreCase)) && drive.IsReady && drive.DriveFormat.Equals("ntfs", StringComparison.InvariantCultureIgnoreCase) && (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable)).ToList();
        }

        private ICleanerItem CreateFileItem(string fileName, JunkMftCleanerRule rule)
        {
            // FileInfo reads size and attributes at this moment; a file removed since the MFT read
            // yields no item.
            FileInfo fileInfo = new FileInfo(fileName);

            if (!fileInfo.Exists)
            {
                return null;
            }

            // FilePath and FileName are split from the full path here. Size and Attributes are the
            // values FileInfo just read, and RepairItem later uses Attributes to choose file or
            // directory deletion.
            return new FileCleanerItem()
            {
                Content = CleanerItemContent.File,
                RuleCategory = rule.Category,
                RuleSubcategory = rule.Subcategory,
                FilePath = fileInfo.DirectoryName,
                FileName = fileInfo.Name,
                Size = fileInfo.Length,
                Attributes = (int)fileInfo.Attributes
            };
        }

        private JunkMftCleanerRule MatchRule(string fileName)
        {
            // Returns null when no suffix matches, and ScanForItems then skips the node; for
            // example "D:\x\App.LOG" matches the second rule case-insensitively.
            return _rules.FirstOrDefault(rule => rule.Extensions.Any(extension => fileName.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase)));
        }


        /// <summary>
        /// dump scan results through callback interface
        /// </summary>
        /// <param name="callback">callback pointer</param>
        /// <param name="sessionId">scan session id</param>
        /// <param name="mode">scan modes</param>
        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            // Cleared before anything else so that a CancelScan call from here on stops the loops
            // below.
            _canceled = false;

            try
            {
                var drives = GetLocalDrives();

                foreach (var drive in drives)
                {
                    if (_canceled)
                    {
                        break;
                    }

                    Log.Verbose(LogModule.Junk, "MFT processing: " + drive.Name);

                    var ntfsReader = new NtfsReader(drive, RetrieveMode.Minimal);
                    var nodes = ntfsReader.GetNodes(drive.Name);

                    foreach (var node in nodes)
                    {
                        if (_canceled)
                        {
                            break;
                        }

                        // Directory nodes are skipped; only file names go through rule matching.
                        if (((int)node.Attributes & (int)FileAttributes.Directory) == 0)
                        {
                            var rule = MatchRule(node.FullName);

                            if (rule == null)
                            {
                                continue;
                            }

                            var item = CreateFileItem(node.FullName, rule);

                            // A null item means the file vanished between the MFT read and now, so
                            // nothing is reported for it.
                            if (item == null)
                            {
                                continue;
                            }

                            // Every reported item is followed by an empty progress message.
                            callback.OnNewItem(item);
                            callback.OnProgress(string.Empty);
                        }
                    }

                    Log.Verbose(LogModule.Junk, "MFT finished: " + drive.Name);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole scan, including drives not yet read. The method
                // still returns 0, as it does after a cancel.
                Log.Error(LogModule.Junk, "Scan for junk items (mft) fatal error: " + ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// hook called before repair mode starts
        /// </summary>
        /// <param name="backupfile">path of backup file</param>
        public int StartRepair(string backupfile)
        {
            return (int)0;
        }
    }
}
