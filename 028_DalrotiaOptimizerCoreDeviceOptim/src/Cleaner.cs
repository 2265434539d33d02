// The worker's cleaner (the repair service CleanerCommand runs) and the shortcut check, missing from the
// first commit; written from their callers (the later version of this worker has a fuller Cleaner).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Services;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.DeviceOptimization
{
    /// <summary>
    /// Repairs the checked rows of the scan result tables through the backend each row names ("Backend"),
    /// deletes the repaired rows and adds the totals to the cleaner statistics.
    /// </summary>
    public class Cleaner : IRepairServiceHost
    {
        /// <summary>
        /// _task is the running repair, and the four counters are both what GetStatus reports and
        /// what Repair adds to the cleaner statistics at its end.
        /// </summary>
        private Task _task;
        private bool _canceled;
        private long _checkedItems, _checkedSize, _repairedItems, _repairedSize;

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        public DefaultResponse StartRepair(RepairStartRepairArgs args)
        {
            // Only one repair runs at a time: while it runs the answer is Busy, otherwise the
            // cancel flag and counters are reset and Repair starts on the thread pool without
            // being awaited.
            if (_task != null && !_task.IsCompleted) return new DefaultResponse { Response = EResponse.Busy };
            _canceled = false;
            _checkedItems = _checkedSize = _repairedItems = _repairedSize = 0;
            _task = Task.Run(() => Repair());
            return new DefaultResponse { Response = EResponse.Successful };
        }

        public DefaultResponse CancelRepair()
        {
            // Only a flag is set; Repair reads it before each row, so the row in progress still
            // finishes.
            _canceled = true;
            return new DefaultResponse { Response = EResponse.Successful };
        }

        /// <summary>
        /// Pending while the task runs, Finished otherwise, including before any repair has
        /// started.
        /// </summary>
        public RepairStatusResponse GetStatus() => new RepairStatusResponse
        {
            Response = _task != null && !_task.IsCompleted ? EResponse.Pending : EResponse.Finished,
            CheckedRepairItems = _checkedItems, CheckedRepairSize = _checkedSize, TotalRepairedItems = _repairedItems, TotalRepairedSize = _repairedSize,
        };

        /// <summary>
        /// File and Registry rows get their own item types, and any other content kind is handled
        /// as a database item.
        /// </summary>
        private static ICleanerItem Create(CleanerItemContent content, DatabaseBackendExecuteResultItem row) =>
            content == CleanerItemContent.File ? new FileCleanerItem(row) : content == CleanerItemContent.Registry ? (ICleanerItem)new RegistryCleanerItem(row) : new DatabaseCleanerItem(row);

        /// <summary>
        /// Rows without a FileSize column count as zero bytes in the repaired size.
        /// </summary>
        private static long Size(DatabaseBackendExecuteResultItem row) =>
            row.TryGetValue(CleanerFileItemsColumn.FileSize.ToString(), out var s) ? TableHelper.ToLong(s) : 0;

        private void Repair()
        {
            var backends = new Dictionary<string, ICleanerBackend>();
            try
            {
                // table.Key is the content kind that chooses the item type, and table.Value is the
                // table repaired rows are deleted from.
                foreach (var table in TableHelper.ScanResultsTable)
                {
                    // int.MaxValue takes every checked row, and the counters go by ref so GetItems
                    // can set the checked totals GetStatus reports.
                    var rows = new CleanerRepairFilterCheckedOnly(Container).GetItems(table.Key, int.MaxValue, ref _checkedItems, ref _checkedSize);
                    foreach (var row in rows)
                    {
                        if (_canceled) return;
                        try
                        {
                            var name = row[CleanerFileItemsColumn.Backend.ToString()];
                            // Backends are cached by name: the first row naming one resolves it
                            // from the container and calls its StartRepair once, later rows reuse
                            // it.
                            if (!backends.TryGetValue(name, out var backend))
                            {
                                backends[name] = backend = Container.Resolve<ICleanerBackend>(name);
                                backend.StartRepair(null);
                            }
                            // A non-zero result means the item was not repaired; its row stays in
                            // the table and the counters stay unchanged, while a repaired row is
                            // counted and then deleted by its Id.
                            if (backend.RepairItem(Create(table.Key, row)) != 0) continue;
                            _repairedItems++;
                            _repairedSize += Size(row);
                            DatabaseService.Delete(table.Value, new Dictionary<string, string> { { CleanerFileItemsColumn.Id.ToString(), row[CleanerFileItemsColumn.Id.ToString()] } });
                        }
                        catch (Exception ex)
                        {
                            // A failing row is logged and skipped, and the loop goes on with the
                            // next one.
                            Log.Warning(LogModule.Cleaner, "Item not repaired: " + ex.Message);
                        }
                    }
                }
            }
            finally
            {
                // The finally block also runs after the return on cancel, so every started backend
                // gets FinishRepair and the statistics are written; for example 4 rows repaired
                // before a cancel add 4 to the totals, set LastRepairRepairedItems to 4 and
                // LastRepairCanceled to 1.
                foreach (var backend in backends.Values) backend.FinishRepair();
                DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalRepairRepairedSize, _repairedSize);
                DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalRepairIssuesSolved, _repairedItems);
                DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.LastRepairTimestamp, TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));
                DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.LastRepairCanceled, _canceled ? 1 : 0);
                DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.LastRepairRepairedItems, _repairedItems);
                DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.LastRepairRepairedSize, _repairedSize);
            }
        }
    }

    public static class ShortCut
    {
        /// <summary>Whether the shortcut's target exists (the link is resolved by the Windows shell).</summary>
        public static bool ShortcutTargetExists(string shortcut)
        {
            var target = new FileSystemBackend().GetShortcutTarget(shortcut, 0, out _);
            // A null or empty resolved target gives false; otherwise the target must exist as
            // either a file or a directory.
            return !string.IsNullOrEmpty(target) && (File.Exists(target) || Directory.Exists(target));
        }
    }
}
