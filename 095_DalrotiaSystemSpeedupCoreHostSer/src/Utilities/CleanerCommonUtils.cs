using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public static class CleanerCommonUtils
    {
        /// <summary>
        /// Tests whether the given worker thread is running and
        /// resets a null reference if thread is already dead
        /// </summary>
        /// <param name="thread">Worker thread reference</param>
        /// <returns>True if thread is still alive</returns>
        public static bool ThreadIsBusy(ref Thread thread)
        {
            var result = false;

            if (thread != null)
            {
                //we finish if worker thread already exist
                if (thread.IsAlive)
                {
                    result = true;
                }
                else // reset thread reference if thread is already dead
                {
                    thread = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Stores a cleaner's checked totals (items and size of its checked categories in the results cache) where the
        /// statistics service reads them. Added: the items services (CleanerItemsServiceBase) call it, no file declares it.
        /// </summary>
        public static void UpdateStatistics(string name, IDatabaseService databaseService, CleanerResultsCache cache)
        {
            var entries = cache.GetAllEntries().Where(entry => TableHelper.ToBool(entry["Checked"])).Select(cache.ValidateEntry).ToList();
            DbAccessHelper.WriteLongValue(databaseService, "CleanerStatistics", name + StatisticsServiceKey.LastScanFoundCheckedItems,
                entries.Sum(entry => TableHelper.ToLong(entry["CheckedItems"])));
            DbAccessHelper.WriteLongValue(databaseService, "CleanerStatistics", name + StatisticsServiceKey.LastScanFoundCheckedSize,
                entries.Sum(entry => TableHelper.ToLong(entry["CheckedSize"])));
        }

        /// <summary>
        /// Only items that are currently optimized, were originally not optimized, are valid and
        /// non-system, and are not run-once or policy entries qualify.
        /// </summary>
        public static bool IsSafeBootItem(BootStoreItem item)
        {
            // Only optimized items can be all optimized
            return item.OptimizedState == BootStoreItemState.OPTIMIZED &&
                   item.OriginalState == BootStoreItemState.NOT_OPTIMIZED &&
                   item.Kind != BootStoreItemKind.RUN_ONCE &&
                   item.Kind != BootStoreItemKind.POLICY_RUN &&
                   item.IsValid == true &&
                   item.IsSystem == false;
        }

        /// <summary>
        /// Only Run and Startup kinds count as free, whatever their state.
        /// </summary>
        public static bool IsFreeBootItem(BootStoreItem item)
        {
            return item.Kind == BootStoreItemKind.RUN ||
                   item.Kind == BootStoreItemKind.STARTUP;
        }
    }
}
