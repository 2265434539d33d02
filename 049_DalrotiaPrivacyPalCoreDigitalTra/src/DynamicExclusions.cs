using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    // A class intended to help with file exclusions, but ones that are no longer available after a restart
    // With (initial) support to manage this through the database
    // The saving to the database does not happen when adding a file, but when committing to avoid database locks
    public class DynamicExclusions
    {
        private readonly IDatabaseService _databaseService;
        private readonly int _exclusionsExpPeriod;

        // The constructor
        public DynamicExclusions(IDatabaseService databaseService)
        {
            _databaseService = databaseService;
            _exclusionsExpPeriod = RegistryHelper.ReadInteger(
                                                             Path.Combine(GlobalDefinitions.ProductRegKey, "DigitalTraces"),
                                                             "ExclusionsExpPeriod", 
                                                             Defaults.ExclusionsExpPeriod);
        }
        /// <summary>
        /// In-memory list kept until Save, so the database is written once per run. Duplicates are
        /// not filtered.
        /// </summary>
        private List<String> _fileExclusions = new List<String>();
        
        // Adds a file to the in memory list
        public void Add(String fileName)
        {
            Log.Info(LogModule.DigitalTraces, "Add to exclusions: " + fileName);
            _fileExclusions.Add(fileName);
        }
        
        //checks if the file is already in exclusions
        public bool IsExcluded(String fileName)
        {
            return _fileExclusions.Any(item => item.Equals(fileName, StringComparison.InvariantCultureIgnoreCase));
        }
        
        // Save the in memory list entries to the database
        public void Save(MasterScannerScanner tracesType)
        {
            // If nothing was added, the database is not touched at all.
            if (!_fileExclusions.Any()) 
                return;

            var rows = _fileExclusions.Select(fileExclusion => new Dictionary<String, String>
                                                                   {
                                                                       {TracesFileExclusionsColumn.TracesType.ToString(), ((Int32)tracesType).ToString(CultureInfo.CurrentCulture)},
                                                                       {TracesFileExclusionsColumn.FileName.ToString(), fileExclusion},
                                                                       {TracesFileExclusionsColumn.ExcludedAt.ToString(), TableHelper.FromDateTime(DateTime.Now)}
                                                                   }).ToList();
            if (!_databaseService.BulkInsert("TracesFileExclusions", rows))
                Log.Error(LogModule.DigitalTraces, "Failed to add digital traces file exclusions");
            // Cleared even when the insert fails, so those entries are lost instead of being
            // retried.
            _fileExclusions.Clear();
            
        }

        //removes the expired file exclusions entries for the traceType and re-populates them from the database
        public void Load(MasterScannerScanner tracesType)
        {
            _fileExclusions.Clear();

            // First drops rows of this type older than the expiry period, in minutes. Example:
            // with 60, rows created over an hour ago are deleted. The "! <" prefix is passed to
            // the database service as a comparison.
            _databaseService.Delete("TracesFileExclusions", new Dictionary<string, string>()
            {
                {TracesFileExclusionsColumn.TracesType.ToString(), ((Int32) tracesType).ToString(CultureInfo.CurrentCulture)},
                {TracesFileExclusionsColumn.ExcludedAt.ToString(), string.Format("! < '{0}'", TableHelper.FromDateTime(DateTime.Now.AddMinutes(-_exclusionsExpPeriod)))}
            });

            // The reload is filtered on the traces type, so it brings back only rows of this type.
            DatabaseBackendExecuteResults resultsDb = _databaseService.Select("TracesFileExclusions", 
                new Dictionary<string, string>()
                {
                    {TracesFileExclusionsColumn.TracesType.ToString(), ((Int32) tracesType).ToString(CultureInfo.CurrentCulture)}
                });

            _fileExclusions = resultsDb.Select(item => item[TracesFileExclusionsColumn.FileName.ToString()]).ToList();
        }
    }
}
