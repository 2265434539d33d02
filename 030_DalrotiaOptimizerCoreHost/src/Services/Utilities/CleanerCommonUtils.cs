/*
 * Static helpers for the cleaner host: a liveness check that forgets dead threads, totals of item
 * counts and sizes from the cached category results, clearing the two cleaner statistics tables,
 * starting quick scans, and two tests on boot store items. The quick-scan overload that takes a
 * container resolves each registered scanner by name and passes it to the single-scanner overload,
 * which starts it through TaskFactory.
 */
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Services.Utilities.QuickScan;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    public static class CleanerCommonUtils
    {
        /// <summary>
        /// Returns true only for a non-null, live thread. A dead thread is set to null through the
        /// ref parameter, which clears the caller's field so later calls return false at once.
        /// </summary>
        public static bool ThreadIsBusy(ref Thread thread)
        {
            var threadIsBusy = false;
            if (thread != null)
            {
                if (thread.IsAlive)
                {
                    threadIsBusy = true;
                }
                else
                {
                    thread = null;
                }
            }

            return threadIsBusy;
        }

        /// <summary>
        /// Sums over every cached category after ValidateEntry. All adds TotalItems and TotalSize;
        /// Checked adds CheckedItems and CheckedSize only from categories whose Checked flag is
        /// true; any other filter leaves both outputs at 0. For example, categories with
        /// CheckedItems 3 and 5, where only the first is checked, give a count of 3 under Checked.
        /// </summary>
        public static void GetResultsStatisticsFromCache(IDatabaseService databaseService, out long count, out long size,
            StatisticsFilter filter)
        {
            var countS = 0L;
            var sizeS = 0L;
            var results = ResultItemsCache.GetAllCategories(databaseService, null);

            foreach (var result in results)
            {
                var validResult = ResultItemsCache.ValidateEntry(databaseService, result);
                switch (filter)
                {
                    case StatisticsFilter.All:
                        countS += TableHelper.ToLong(validResult["TotalItems"]);
                        sizeS += TableHelper.ToLong(validResult["TotalSize"]);
                        break;
                    case StatisticsFilter.Checked:
                        if (TableHelper.ToBool(validResult["Checked"]))
                        {
                            countS += TableHelper.ToLong(validResult["CheckedItems"]);

                            sizeS += TableHelper.ToLong(validResult["CheckedSize"]);
                        }
                        break;
                    default:
                        break;
                }
            }

            count = countS;
            size = sizeS;
        }

        public static void ClearStatistics(IDatabaseService databaseService)
        {
            databaseService.Clear("CleanerItemsCache");
            databaseService.Clear("CleanerStatistics");
        }

        public static void PerformQuickScan(IQuickScan scanner, ThreadPriority priority)
        {
            // The task is named after this method through reflection and runs scanner.Start at the
            // given priority.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, priority, scanner.Start, null);
        }

        public static void PerformQuickScan(IUnityContainer container, ThreadPriority priority)
        {
            // Scanners with no IQuickScan registration under their name are skipped.
            foreach (CleanerInfoItem supportedScanner in GlobalDefinitions.SupportedScanners)
            {
                if (container.IsRegistered<IQuickScan>(supportedScanner.Name))
                {
                    PerformQuickScan(container.Resolve<IQuickScan>(supportedScanner.Name), priority);
                }
            }
        }

        public static bool IsSafeBootItem(this BootStoreItem item)
        {
            return item.OptimizedState == BootStoreItemState.Enabled
                   && item.OriginalState == BootStoreItemState.Unchanged
                   && item.Kind != BootStoreItemKind.ActiveXMachine && item.IsValid
                   && !item.IsSystem;
        }

        public static bool IsFreeBootItem(this BootStoreItem item)
        {
            return item.Kind == BootStoreItemKind.ShellExecute || item.Kind == BootStoreItemKind.ShellExecuteMachine;
        }
    }
}
