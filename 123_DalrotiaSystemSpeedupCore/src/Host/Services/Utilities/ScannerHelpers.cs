// The scanners' and cleaner's dynamic exclusions and one-click-fix mapping, declared nowhere in SystemSpeedup;
// written from their callers (after the Optimizer host's CleanerDynamicExclusions, 030).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    /// <summary>
    /// Locations the cleaner removed recently (saved with the time), skipped by the next scans until they are older
    /// than the "ExclusionsExpPeriod" minutes (default one day).
    /// </summary>
    public class CleanerDynamicExclusions
    {
        private readonly IDatabaseService _databaseService;
        private readonly int _expMinutes;
        private readonly HashSet<string> _files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _registry = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public CleanerDynamicExclusions(IDatabaseService databaseService)
        {
            _databaseService = databaseService;
            _expMinutes = RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.RegKey, "Scanner"), "ExclusionsExpPeriod", "1440");
        }

        public void Add(ICleanerItem item)
        {
            if (item is ICleanerFileItem file) _files.Add(CleanerItemHelper.GetLocation(file));
            else if (item is ICleanerRegistryItem reg) _registry.Add(CleanerItemHelper.GetLocation(reg));
        }

        public bool Match(ExclusionType type, string location) =>
            type == ExclusionType.REGISTRY || type == ExclusionType.Registry ? _registry.Contains(location) : _files.Contains(location);

        public void Save()
        {
            Save("CleanerFileExclusions", _files);
            Save("CleanerRegistryExclusions", _registry);
        }

        /// <summary>Drops the expired rows and loads the rest (both lists, for every cleaner).</summary>
        public void Load(CleanerName cleanerName)
        {
            Load("CleanerFileExclusions", _files);
            Load("CleanerRegistryExclusions", _registry);
        }

        private void Save(string table, HashSet<string> locations)
        {
            if (!locations.Any()) return;
            var now = TableHelper.FromDateTime(DateTime.Now);
            if (!_databaseService.BulkInsert(table, locations.Select(l => new Dictionary<string, string> { { "Location", l }, { "ExcludedAt", now } }).ToList()))
                Log.Error(LogModule.Cleaner, "Failed to add exclusions to " + table);
            locations.Clear();
        }

        private void Load(string table, HashSet<string> locations)
        {
            locations.Clear();
            _databaseService.Delete(table, new Dictionary<string, string> { { "ExcludedAt", "? < '" + TableHelper.FromDateTime(DateTime.Now.AddMinutes(-_expMinutes)) + "'" } });
            foreach (var row in _databaseService.Select(table, new Dictionary<string, string>())) locations.Add(row["Location"]);
        }
    }
}

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Scanner
{
    /// <summary>
    /// The categories a one-click fix handles: "category;subcategory" rows of the definition file ("*" for every
    /// subcategory, ";" starts a comment). Without a definition every item passes.
    /// </summary>
    public class OneClickFixMapping
    {
        private readonly HashSet<string> _entries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public OneClickFixMapping(string fileName, IDefinitionFileLoaderBackend loader, bool macDevice)
        {
            var content = string.Empty;
            try
            {
                if (!loader.Load(ref content, fileName, string.Empty)) content = string.Empty;
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.GeneralCommon, "One-click fix mapping not loaded: " + ex.Message);
            }
            foreach (var line in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                if (!line.TrimStart().StartsWith(";")) _entries.Add(line.Trim());
        }

        public bool MapItem(ICleanerItem item) =>
            _entries.Count == 0 || _entries.Contains(item.RuleCategory + ";*") || _entries.Contains(item.RuleCategory + ";" + item.RuleSubcategory);
    }
}

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization
{
    /// <summary>What a cleaner backend's RepairItem returns: 0 for done (as every other caller reads it), or still running.</summary>
    public enum EFileActionResult
    {
        SUCCESS = 0,
        PENDING = 2
    }
}

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>Flags of a privacy database finding (the CLSID entries name a file).</summary>
    public enum DatabaseValueFlags : uint
    {
        DATABASE_VALUE_ISCLSID = 2
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>Table names the scanners write their statistics to.</summary>
    public enum DbTable
    {
        CleanerStatistics
    }
}
