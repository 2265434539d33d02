// Names the startup optimizer chain uses and no first-commit SystemSpeedup file declares, written from
// their callers (the Optimizer host, 030, holds the earlier forms).
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Startup
{
    /// <summary>Folders and registry keys that hold delayed or disabled startup entries.</summary>
    public static class StartupDefinitions
    {
        public const string RegistryOptimizerDelayed = "SystemSpeedup DelayLoad";
        public const string RegistryKeyServicesBackup = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Dalrotia\\Speedup\\BootRestore\\Services";

        /// <summary>An unexpanded path (environment-variable prefix, trailing backslash); callers expand it.</summary>
        public static string GetAppData(bool currentUser) =>
            Path.Combine(currentUser ? "%LocalAppdata%" : "%ProgramData%", @"Dalrotia\SystemSpeedup\");
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// The user's startup-optimizer exclusions (exclusion list OptimizeBoot, one "group;title;location[;item]" record
    /// each): an entry of the same group and title (case-insensitive) is left alone.
    /// </summary>
    public class BootOptimizerExclusions
    {
        private List<Tuple<int, string>> _exclusions;
        private IExclusionListBackend _exclusionList;

        public void Init(IUnityContainer container) { _exclusionList = container.Resolve<IExclusionListBackend>(); }

        public void Load(int sessionId)
        {
            Unload();
            _exclusions = (_exclusionList.Get(ExclusionType.OptimizeBoot, sessionId).List ?? new List<string>())
                .Select(e => e.Split(';')).Where(p => p.Length >= 3 && int.TryParse(p[0], out _))
                .Select(p => Tuple.Create(int.Parse(p[0]), p[1].ToLowerInvariant())).ToList();
        }

        public void Unload() { _exclusions = null; }

        public int Count => _exclusions?.Count ?? 0;

        private bool Match(int group, string title)
        {
            var list = _exclusions;
            title = (title ?? string.Empty).ToLowerInvariant();
            return list != null && list.Any(e => (e.Item1 == group || e.Item1 == 4 && group == 5) && e.Item2 == title);
        }

        public bool Match(BootStoreItem item) => Match(BootOptimizerGroups.Of(item.Kind), item.Title);

        public bool Match(SpeedupInterface.BootOptimizerItem item) => Match(item.GroupId, item.Title);
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;

    /// <summary>
    /// The startup entries the guard found new per session and not yet shown: Add keeps those not ignored before,
    /// Ignore remembers entries that are not to be offered, Clear forgets the session's entries.
    /// </summary>
    public static class StartupGuardChangesCache
    {
        private static readonly Dictionary<int, List<StartupGuardItem>> Pending = new Dictionary<int, List<StartupGuardItem>>();
        private static readonly Dictionary<int, HashSet<string>> Ignored = new Dictionary<int, HashSet<string>>();

        private static string Key(StartupGuardItem item) => item.Name + "|" + item.Type + "|" + item.Location;

        private static TV For<TV>(Dictionary<int, TV> map, int sessionId) where TV : new()
        {
            if (!map.TryGetValue(sessionId, out var value)) map[sessionId] = value = new TV();
            return value;
        }

        public static List<StartupGuardItem> Get(int sessionId)
        {
            lock (Pending) return For(Pending, sessionId).ToList();
        }

        public static void Add(int sessionId, IEnumerable<StartupGuardItem> items)
        {
            lock (Pending)
            {
                var pending = For(Pending, sessionId);
                var ignored = For(Ignored, sessionId);
                pending.AddRange(items.Where(i => !ignored.Contains(Key(i)) && pending.All(p => Key(p) != Key(i))));
            }
        }

        public static void Ignore(int sessionId, IEnumerable<StartupGuardItem> items)
        {
            lock (Pending)
                foreach (var item in items)
                {
                    For(Ignored, sessionId).Add(Key(item));
                    For(Pending, sessionId).RemoveAll(p => Key(p) == Key(item));
                }
        }

        public static void Clear(int sessionId)
        {
            lock (Pending) Pending.Remove(sessionId);
        }
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>The states IBootOptimizerBackend.Optimize takes, numbered as StartupState (the guard passes those).</summary>
    public enum OptimizationState { Enabled = 0, Disabled = 1, Delayed = 2, RemoveStartup = 4 }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using Dalrotia.SystemSpeedup.Core.Host.Database;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Dalrotia.SystemSpeedup.Infrastructure.Database;

    internal static class BootStoreSimpleItemExtension
    {
        /// <summary>A snapshot row as the title and its two states (the rest of BootStoreItemExtension's conversion is not needed).</summary>
        public static BootStoreSimpleItem ConvertToBoostStoreSimpleItem(this DatabaseBackendExecuteResultItem dbItem) => new BootStoreSimpleItem
        {
            OptimizedState = (BootStoreItemState)dbItem[BootRestoreItemsTableColumn.NewState.ToString()].ToInt(),
            OriginalState = (BootStoreItemState)dbItem[BootRestoreItemsTableColumn.PreviousState.ToString()].ToInt(),
            Title = dbItem[BootRestoreItemsTableColumn.Title.ToString()]
        };
    }
}
