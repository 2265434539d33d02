/*
 * Gathers the startup items reported by a boot-optimizer analysis and stores them in the
 * BootOptimizerItems table, flagging the ones not seen in the previous stored run. The analysis
 * drives it through a callback: OnInitialize sets up per-session helpers and loads exclusions,
 * OnNewItem is called for each found item, and OnDeinitialize writes the buffered rows. Items
 * matching an exclusion are dropped before buffering. At flush, each buffered row is compared with
 * the stored rows, the table is replaced with the current run, and only rows with no stored match
 * are handed to StartupGuardService. SessionId must be set before OnInitialize, which must run
 * before OnNewItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;

using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class BootOptimizerCollector : SpeedupInterface.IBootOptimizerAnalyzeCallback
    {

        private const int CommonAutorun = 2;
        private const int UserAutorun = 3;
        /// <summary>
        /// Used as RegRoot values: OnNewItem treats UserStartup like rtHKU when filling the User
        /// column, and ItemsAreEqual skips the Location check for stored rows whose RegRoot text is
        /// either of these numbers.
        /// </summary>
        public const int CommonStartup = 176;
        public const int UserStartup = 177;
        private readonly BootOptimizerExclusions _exclusions = new BootOptimizerExclusions();

        /// <summary>
        /// Rows from the current run wait here until OnDeinitialize. Both OnNewItem and the flush
        /// lock this list.
        /// </summary>
        private readonly List<TableRowItem> _analyzeResults = new List<TableRowItem>();
        private const string ResultsTableName = "BootOptimizerItems";

        private IDatabaseService DatabaseService;
        private StartupGuardService StartupGuardService;
        private UserModeHelper _umh;

        private IUnityContainer _container;

        /// <summary>
        /// The cast to the concrete StartupGuardService throws InvalidCastException if the
        /// container resolves IStartupGuardService to another type.
        /// </summary>
        public BootOptimizerCollector(IUnityContainer container)
        {
            _container = container;

            DatabaseService = _container.Resolve<IDatabaseService>();
            StartupGuardService = (StartupGuardService)_container.Resolve<IStartupGuardService>();
        }

        public int SessionId { get; set; }

        void SpeedupInterface.IBootOptimizerAnalyzeCallback.OnDeinitialize()
        {
            Log.Info(LogModule.FileMod, "OnDeinitialize <IBoBootOptimizeResult>");
            // Exclusions are only read in OnNewItem, so unloading them before the flush does not
            // affect what is written.
            _exclusions.Unload();
            FlushAnalyzeResultsToDb();
        }

        void SpeedupInterface.IBootOptimizerAnalyzeCallback.OnInitialize()
        {
            Log.Info(LogModule.FileMod, "OnInitialize <IBoBootOptimizeResult>");

            // OnNewItem calls _umh to fill the User column, so OnNewItem must not run before this
            // line.
            _umh = new UserModeHelper(SessionId);
            _exclusions.Init(_container);
            _exclusions.Load(SessionId);
        }

        public void OnNewItem(SpeedupInterface.BootOptimizerItem item)
        {
            if (item != null)
            {
                Log.Verbose(LogModule.FileMod, "OnNewItem File: " + item.GroupTitle + " " + item.Title);

                // An excluded item never reaches the buffer. It is neither stored nor reported as
                // new.
                if (_exclusions.Match(item))
                {
                    Log.Verbose(LogModule.FileMod, "OnNewItem File: " + (item.location ?? string.Empty) + " is excluded");
                    return;
                }

                // New starts as true and is overwritten during the flush. User holds the session's
                // "username" environment value only for rtHKU or UserStartup roots and is empty
                // otherwise. Important becomes a bool from a nonzero number.
                TableRowItem resultItem = new TableRowItem
                {
                    [BootOptimizerItemsTableColumn.Advice] = item.Advice,
                    [BootOptimizerItemsTableColumn.Description] = item.Description,
                    [BootOptimizerItemsTableColumn.Flags] = item.Flags,
                    [BootOptimizerItemsTableColumn.Location] = item.location ?? string.Empty,
                    [BootOptimizerItemsTableColumn.Publisher] = item.Publisher,
                    [BootOptimizerItemsTableColumn.RegAttributes] = item.RegAttributes,
                    [BootOptimizerItemsTableColumn.RegItem] = item.RegItem,
                    [BootOptimizerItemsTableColumn.RegKey] = item.RegKey,
                    [BootOptimizerItemsTableColumn.RegPath] = item.RegPath,
                    [BootOptimizerItemsTableColumn.RegRoot] = (int)item.RegRoot,
                    [BootOptimizerItemsTableColumn.RegValue] = item.RegValue,
                    [BootOptimizerItemsTableColumn.Tag] = item.Tag,
                    [BootOptimizerItemsTableColumn.Title] = item.Title,
                    [BootOptimizerItemsTableColumn.Type] = item.Type,
                    [BootOptimizerItemsTableColumn.GroupId] = item.GroupId,
                    [BootOptimizerItemsTableColumn.GroupTitle] = item.GroupTitle,
                    [BootOptimizerItemsTableColumn.New] = true,
                    [BootOptimizerItemsTableColumn.User] =
                    item.RegRoot == SpeedupInterface.CleanerItemRoot.rtHKU ||
                    item.RegRoot == (SpeedupInterface.CleanerItemRoot)(BootOptimizerCollector.UserStartup)
                        ? _umh.GetEnvironmentVar("username") : "",
                    [BootOptimizerItemsTableColumn.Important] = item.Important != 0,
                };

                lock (_analyzeResults)
                {
                    _analyzeResults.Add(resultItem);
                }
            }
            else { Log.Error(LogModule.FileMod, "OnNewItem bad item"); }
        }

        private void FlushAnalyzeResultsToDb()
        {
            Log.Info(LogModule.FileMod, "Flushing all analyze results to DB");

            // The previous run's rows are read before the table is cleared below. Without this
            // read, no earlier data would be left to compare against.
            var oldResults = DatabaseService.Select(BootOptimizerCollector.ResultsTableName, new DatabaseBackendExecuteResultItem());

            lock (_analyzeResults)
            {
                List<TableRowItem> newItems = new List<TableRowItem>();
                // An empty table means no earlier run. Every row then gets New = false and
                // newItems stays empty, so StartupGuardService is not called on the first run.
                if (DatabaseService.SelectCount(BootOptimizerCollector.ResultsTableName, new DatabaseBackendExecuteResultItem()) > 0)
                {
                    Log.Verbose(LogModule.FileMod, "Checking for new items");

                    foreach (var item in _analyzeResults)
                    {
                        bool isItemNew = true;

                        // Each buffered row is checked against every stored row until the first
                        // match. For example, 30 rows against 40 stored rows can mean up to 1200
                        // ItemsAreEqual calls, and each failed comparison is also logged.
                        foreach (var oldItem in oldResults)
                        {
                            if (ItemsAreEqual(oldItem, item))
                            {
                                LogItemsValues("Items matching", oldItem, item);
                                isItemNew = false;
                                break;
                            }
                            LogItemsValues("Items NOT matching", oldItem, item);
                        }
                        Log.Verbose(LogModule.FileMod, String.Format("Is item {0} new? {1}", item[BootOptimizerItemsTableColumn.Title], isItemNew));
                        item[BootOptimizerItemsTableColumn.New] = isItemNew;
                        if (isItemNew)
                            newItems.Add(item);

                    }
                }
                else
                {
                    Log.Verbose(LogModule.FileMod, "First analyze run - marking all items as new = false");

                    foreach (var item in _analyzeResults)
                    {
                        item[BootOptimizerItemsTableColumn.New] = false;
                    }
                }
                Log.Verbose(LogModule.FileMod, "Writing results to DB");

                // The table is replaced rather than merged, so stored rows that are missing from
                // this run are dropped and cannot count as old next time.
                DatabaseService.Clear(ResultsTableName);
                DatabaseService.BulkInsert(ResultsTableName, _analyzeResults.Select(scanResult => scanResult.Data).ToList());

                if (newItems.Any())
                {
                    // Only rows that had no stored match are passed on, together with the session
                    // they belong to.
                    StartupGuardService.UpdateCurrentState(newItems, SessionId);

                    newItems.Clear();
                }

                // Emptying the buffer means a later flush does not write this run's rows again.
                _analyzeResults.Clear();
            }
        }

        /// <summary>
        /// Writes the compared columns of a stored row and a new row side by side. Stored rows are
        /// indexed by the column's name as a string, and new rows by the column enum.
        /// </summary>
        void LogItemsValues(string msg, DatabaseBackendExecuteResultItem item1, TableRowItem item2)
        {
            var str = string.Format("{0}:\n{1} = \n{2}\n{3} = {4}\n{5} = {6}\n{7} = {8}\n{9} = {10}\n{11} = {12}\n",
                                        msg,
                                        item1[BootOptimizerItemsTableColumn.Location.ToString()],
                                        item2[BootOptimizerItemsTableColumn.Location],
                                        item1[BootOptimizerItemsTableColumn.Title.ToString()],
                                        item2[BootOptimizerItemsTableColumn.Title],
                                        item1[BootOptimizerItemsTableColumn.Publisher.ToString()],
                                        item2[BootOptimizerItemsTableColumn.Publisher],
                                        item1[BootOptimizerItemsTableColumn.GroupId.ToString()],
                                        item2[BootOptimizerItemsTableColumn.GroupId],
                                        item1[BootOptimizerItemsTableColumn.Type.ToString()],
                                        item2[BootOptimizerItemsTableColumn.Type],
                                        item1[BootOptimizerItemsTableColumn.Tag.ToString()],
                                        item2[BootOptimizerItemsTableColumn.Tag]
                                        );

            Log.Verbose(LogModule.FileMod, str);
        }

        /// <summary>
        /// Two rows are equal when Title, Publisher, GroupId, Type and Tag all match with ordinal,
        /// case-insensitive comparison. Location must also match, unless the stored row's RegRoot
        /// is the text of CommonStartup or UserStartup. For example, stored RegRoot "177" with
        /// Title "Foo" equals a new "foo" row at any Location, while a stored row with any other
        /// RegRoot and a different Location does not.
        /// </summary>
        bool ItemsAreEqual(DatabaseBackendExecuteResultItem item1, TableRowItem item2)
        {
            string RegRootstring = item1[BootOptimizerItemsTableColumn.RegRoot.ToString()];
            // The decision rests on the stored row's RegRoot, not on the new row's.
            bool isUserSpecificItem = !BootOptimizerCollector.CommonStartup.ToString().Equals(RegRootstring)
                                    &&
                                      !BootOptimizerCollector.UserStartup.ToString().Equals(RegRootstring)
                                    ;
            if (string.Equals(item1[BootOptimizerItemsTableColumn.Title.ToString()], (string)item2[BootOptimizerItemsTableColumn.Title], StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(item1[BootOptimizerItemsTableColumn.Publisher.ToString()], (string)item2[BootOptimizerItemsTableColumn.Publisher], StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(item1[BootOptimizerItemsTableColumn.GroupId.ToString()], (string)item2[BootOptimizerItemsTableColumn.GroupId], StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(item1[BootOptimizerItemsTableColumn.Type.ToString()], (string)item2[BootOptimizerItemsTableColumn.Type], StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(item1[BootOptimizerItemsTableColumn.Tag.ToString()], (string)item2[BootOptimizerItemsTableColumn.Tag], StringComparison.OrdinalIgnoreCase)
                )
            {
                if (!isUserSpecificItem)
                    return true;
                return string.Equals(item1[BootOptimizerItemsTableColumn.Location.ToString()], (string)item2[BootOptimizerItemsTableColumn.Location], StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

    }
}
