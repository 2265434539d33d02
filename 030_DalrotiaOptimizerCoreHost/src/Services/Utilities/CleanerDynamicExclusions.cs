/*
 * Keeps in-memory lists of file and registry locations taken from cleaner items, saves them with a
 * timestamp and reloads them later, so Match can tell whether a location is excluded. Add fills
 * the lists without duplicates, ignoring case. Save writes each non-empty list to its table and
 * then empties it. Load first deletes rows by age and then replaces the list with what the table
 * holds, so additions not yet saved are lost when Load runs for their kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    public class CleanerDynamicExclusions
    {
        private readonly IDatabaseService _databaseService;
        /// <summary>
        /// Expiry period in minutes, read from the Scanner registry key with "1440" (one day)
        /// passed as the default.
        /// </summary>
        private readonly int _exclusionsExpPeriod;
        private List<string> _fileNames = new List<string>();
        private List<string> _regEntries = new List<string>();

        public CleanerDynamicExclusions(IDatabaseService databaseService)
        {
            _databaseService = databaseService;
            _exclusionsExpPeriod =
                RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.OptimizerRegKey, "Scanner"),
                    "ExclusionsExpPeriod", "1440");
        }

        /// <summary>
        /// Items whose Content is neither File nor Registry are ignored.
        /// </summary>
        public void Add(ICleanerItem cleanerItem)
        {
            switch (cleanerItem.Content)
            {
                case CleanerItemContent.File:
                    AddFileName(cleanerItem as ICleanerFileItem);
                    break;
                case CleanerItemContent.Registry:
                    AddRegistryEntry(cleanerItem as ICleanerRegistryItem);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Scans the matching list one entry at a time, ignoring case; any other exclusion type
        /// returns false.
        /// </summary>
        public bool Match(ExclusionType exclusionType, string location)
        {
            switch (exclusionType)
            {
                case ExclusionType.FileSystem:
                    return _fileNames.Any(item => item.Equals(location, System.StringComparison.OrdinalIgnoreCase));
                case ExclusionType.Registry:
                    return _regEntries.Any(item => item.Equals(location, System.StringComparison.OrdinalIgnoreCase));
                default:
                    return false;
            }
        }

        private void AddFileName(ICleanerFileItem fileItem)
        {
            string fileName = CleanerItemHelper.GetLocation(fileItem);

            // Duplicates are compared with OrdinalIgnoreCase, so "C:\A.txt" and "c:\a.txt" are
            // kept once.
            if (_fileNames.Any(item => item.Equals(fileName, System.StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            _fileNames.Add(fileName);
        }

        private void AddRegistryEntry(ICleanerRegistryItem regItem)
        {
            string regEntryName = CleanerItemHelper.GetLocation(regItem);

            if (_regEntries.Any(item => item.Equals(regEntryName, System.StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            _regEntries.Add(regEntryName);
        }

        public void Save()
        {
            SaveFileList();
            SaveRegistryList();
        }

        private void SaveFileList()
        {
            // Nothing is written for an empty list.
            if (!_fileNames.Any())
            {
                return;
            }

            // Each row pairs the location with the current time formatted by TableHelper.
            // DateTime.Now is read separately for each row.
            var itemList = _fileNames.Select(fileExclusion =>
                new Dictionary<string, string>
                    {
                        {CleanerFileExclusionsColumn.Location.ToString(), fileExclusion},
                        {CleanerFileExclusionsColumn.ExcludedAt.ToString(), TableHelper.FromDateTime(DateTime.Now)}
                    }).ToList();

            // A failed insert is only logged. The list is cleared below either way, so its entries
            // are not retried.
            if (!_databaseService.BulkInsert("CleanerFileExclusions", itemList))
            {
                Log.Error(LogModule.ClCoreCleaningScanner, "Failed to add file exclusions");
            }

            _fileNames.Clear();
        }

        private void SaveRegistryList()
        {
            if (!_regEntries.Any())
            {
                return;
            }

            var itemList = _regEntries.Select(item =>
                new Dictionary<string, string>
                    {
                        {CleanerRegistryExclusionsColumn.Location.ToString(), item},
                        {CleanerRegistryExclusionsColumn.ExcludedAt.ToString(), TableHelper.FromDateTime(DateTime.Now)}
                    }).ToList();

            if (!_databaseService.BulkInsert("CleanerRegistryExclusions", itemList))
            {
                Log.Error(LogModule.ClCoreCleaningScanner, "Failed to add registry exclusions");
            }


            _regEntries.Clear();
        }

        /// <summary>
        /// CleanerCommon loads both lists; other names leave the lists as they are.
        /// </summary>
        public void Load(CleanerName cleanerName)
        {
            switch (cleanerName)
            {
                case CleanerName.FileSystem:
                    LoadFileList();
                    break;
                case CleanerName.Registry:
                    LoadRegistryList();
                    break;
                case CleanerName.CleanerCommon:
                    LoadFileList();
                    LoadRegistryList();
                    break;
                default:
                    break;
            }
        }

        private void LoadFileList()
        {
            _fileNames.Clear();

            // Passes Delete a condition on ExcludedAt built from the time _exclusionsExpPeriod
            // minutes ago; with 1440 that time is 24 hours before now. The delete runs before the
            // select, so the list is read from the pruned table.
            _databaseService.Delete("CleanerFileExclusions",
                new Dictionary<string, string>
                    {
                        {
                            CleanerFileExclusionsColumn.ExcludedAt.ToString(),
                            string.Format("! < '{0}'",
                                TableHelper.FromDateTime(DateTime.Now.AddMinutes(-_exclusionsExpPeriod)))
                            }
                    });

            // An empty filter selects every row. The list is replaced by the Location values as
            // stored, with no duplicate removal.
            var results = _databaseService.Select("CleanerFileExclusions",
                new Dictionary<string, string> { });

            _fileNames = results.Select(item => item[CleanerFileExclusionsColumn.Location.ToString()]).ToList();

            Log.Info(LogModule.ClCoreCleaningScanner, "Loaded file exlusions: " + _fileNames.Count, false);
        }

        private void LoadRegistryList()
        {
            _regEntries.Clear();

            // Same delete-then-replace steps as LoadFileList, on the registry exclusions table.
            _databaseService.Delete("CleanerRegistryExclusions",
                new Dictionary<string, string>
                    {
                        {
                            CleanerRegistryExclusionsColumn.ExcludedAt.ToString(),
                            string.Format("! < '{0}'",
                                TableHelper.FromDateTime(DateTime.Now.AddMinutes(-_exclusionsExpPeriod)))
                            }
                    });

            var results = _databaseService.Select("CleanerRegistryExclusions",
                new Dictionary<string, string> { });

            _regEntries = results.Select(item => item[CleanerRegistryExclusionsColumn.Location.ToString()]).ToList();

            Log.Info(LogModule.ClCoreCleaningScanner, "Loaded registry exlusions: " + _regEntries.Count, false);
        }
    }
}
