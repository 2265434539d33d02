/*
 * Records snapshots of startup items (registry run values, startup files, scheduled task files and
 * services) in database tables and puts them back later. NewSnapshot creates a snapshot row, reads
 * its id back by creation time, and seeds it with unchanged copies of the lower boot store's
 * items. AddItem then adds changed items, backing up removed ones first and marking the snapshot
 * restorable. Restore reads a snapshot's rows, brings removed items back through DoRestoreItem,
 * re-applies states through the boot apply service, writes the new states into the upper boot
 * store under its update lock, and deletes the snapshot and its backups only when every step
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Startup;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class BootRestoreService : HostBaseService, IBootRestoreServiceHost
    {
        /// <summary>
        /// Registry key that BackupItem moves removed service keys under, one subkey per
        /// SystemEntry; that location is stored in the item's SystemRestore so DoRestoreItem can
        /// move the key back.
        /// </summary>
        private const string _backupServices = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Speedup\BootRestore\Services";

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public IScheduledStartupBackend ScheduledStartupBackend { get; set; }

        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }

        private IBootApplyServiceHost _bootApplyService;
        /// <summary>
        /// Resolved from Container on the first get and cached in the field, so Container must be
        /// set before this property is first read.
        /// </summary>
        public IBootApplyServiceHost BootApplyService
        {
            get
            {
                if (_bootApplyService == null)
                {
                    _bootApplyService = Container.Resolve<IBootApplyServiceHost>();
                }
                return _bootApplyService;
            }
        }

        [Dependency]
        public IBootStoreServiceHost BootStoreService { get; set; }

        /// <summary>
        /// Adds one item row to an existing snapshot. It returns Invalid when a required string is
        /// null or no snapshot has the id, RetryableError when a query, the backup or a write
        /// fails, and Ok otherwise.
        /// </summary>
        public DefaultResponse AddItem(BootRestoreAddArgs args)
        {
            if (args.Item == null
                || args.Item.TargetFile == null
                || args.Item.TargetArgs == null
                || args.Item.TargetIcon == null
                || args.Item.SystemEntry == null
                || args.Item.SystemPath == null
                || args.Item.SystemRestore == null
                || args.Item.UserName == null)
            {
                Log.Warning(LogModule.HostService, "BootRestoreService.AddItem: invalid args");
                return new DefaultResponse { Response = EResponse.Invalid };
            }

            // FindSnapshot returns null when the query itself failed, which is treated as
            // retryable, and an empty result when the id is unknown, which is treated as invalid
            // input.
            DatabaseBackendExecuteResults snapshotResults = FindSnapshot("BootRestoreSnapshots", BootRestoreSnapshotsTableColumn.Id.ToString(), args.SnapshotId);
            if (snapshotResults == null)
            {
                return new DefaultResponse { Response = EResponse.RetryableError };
            }

            if (snapshotResults.Count == 0)
            {
                return new DefaultResponse { Response = EResponse.Invalid };
            }

            // For removed items this is replaced below by BackupItem's clone, whose SystemPath or
            // SystemRestore point at where the item can be brought back from.
            BootStoreItem itemToInsert = args.Item;

            // backup item in case of removal
            if (args.Item.OptimizedState == BootStoreItemState.Removed)
            {
                // BackupItem throws for unsupported kinds and for failed copies or key moves; any
                // exception becomes RetryableError before anything is written to the database.
                try
                {
                    itemToInsert = BackupItem(args.Item, args.SnapshotId);
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.HostService, string.Format("Failed to backup {0} \"{1}\" for restoring, error = {2}", args.Item.Kind, args.Item.Title, ex.Message));
                    return new DefaultResponse { Response = EResponse.RetryableError };
                }
            }

            // Removes any earlier row for the same entry in this snapshot before inserting, so
            // adding the same item twice leaves one row. NewState and PreviousState are not in the
            // criteria, so the new states replace the old ones.
            DatabaseService.Delete(
                "BootRestoreItems",
                new Dictionary<string, string>
                {
                    {BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId.ToString()},
                    {BootRestoreItemsTableColumn.Kind.ToString(), ((int) itemToInsert.Kind).ToString("d")},
                    {BootRestoreItemsTableColumn.TargetFile.ToString(), itemToInsert.TargetFile},
                    {BootRestoreItemsTableColumn.TargetArgs.ToString(), itemToInsert.TargetArgs},
                    {BootRestoreItemsTableColumn.TargetIcon.ToString(), itemToInsert.TargetIcon},
                    {BootRestoreItemsTableColumn.UserName.ToString(), itemToInsert.UserName},
                    {BootRestoreItemsTableColumn.SystemAttributes.ToString(), itemToInsert.SystemAttributes.ToString()},
                    {BootRestoreItemsTableColumn.SystemEntry.ToString(), itemToInsert.SystemEntry},
                    {BootRestoreItemsTableColumn.SystemPath.ToString(), itemToInsert.SystemPath},
                    {BootRestoreItemsTableColumn.SystemRestore.ToString(), itemToInsert.SystemRestore},
                    {BootRestoreItemsTableColumn.Title.ToString(), itemToInsert.Title},
                }
            );

            // States are stored as integer strings: NewState from OptimizedState and PreviousState
            // from OriginalState.
            bool insertResult = DatabaseService.Insert(
                "BootRestoreItems",
                new Dictionary<string, string>
                {
                    {BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId.ToString()},
                    {BootRestoreItemsTableColumn.Kind.ToString(), ((int) itemToInsert.Kind).ToString("d")},
                    {BootRestoreItemsTableColumn.TargetFile.ToString(), itemToInsert.TargetFile},
                    {BootRestoreItemsTableColumn.TargetArgs.ToString(), itemToInsert.TargetArgs},
                    {BootRestoreItemsTableColumn.TargetIcon.ToString(), itemToInsert.TargetIcon},
                    {BootRestoreItemsTableColumn.UserName.ToString(), itemToInsert.UserName},
                    {BootRestoreItemsTableColumn.NewState.ToString(), ((int) itemToInsert.OptimizedState).ToString("d")},
                    {BootRestoreItemsTableColumn.PreviousState.ToString(), ((int) itemToInsert.OriginalState).ToString("d")},
                    {BootRestoreItemsTableColumn.SystemAttributes.ToString(), itemToInsert.SystemAttributes.ToString()},
                    {BootRestoreItemsTableColumn.SystemEntry.ToString(), itemToInsert.SystemEntry},
                    {BootRestoreItemsTableColumn.SystemPath.ToString(), itemToInsert.SystemPath},
                    {BootRestoreItemsTableColumn.SystemRestore.ToString(), itemToInsert.SystemRestore},
                    {BootRestoreItemsTableColumn.Title.ToString(), itemToInsert.Title},
                }
            );

            if (!insertResult)
            {
                Log.Error(LogModule.HostService, string.Format("Failed to insert item \"{0}\" into db", itemToInsert.Title));
                return new DefaultResponse { Response = EResponse.RetryableError };
            }

            // NewSnapshot creates every snapshot with Restorable false; the first successful
            // AddItem sets it to true. Later adds read true here and skip the update.
            if (!(TableHelper.ToBool(snapshotResults[0][BootRestoreSnapshotsTableColumn.Restorable.ToString()])))
            {

                var values = new Dictionary<string, string>
                {
                    {BootRestoreSnapshotsTableColumn.Restorable.ToString(), TableHelper.FromBool((true))},
                };
                var criteria = new Dictionary<string, string> {{BootRestoreSnapshotsTableColumn.Id.ToString(), args.SnapshotId.ToString()}};

                if (!DatabaseService.Update("BootRestoreSnapshots", values, criteria))
                {
                    Log.Error(LogModule.HostService, "could not update 'Restorable' property in 'BootRestoreSnapshotsTable'");
                    return new DefaultResponse { Response = EResponse.RetryableError };
                }
            }

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Selects every snapshot row (the empty dictionary puts no criteria on the select) and
        /// maps each one to a BootRestoreSnapshot. A failed query gives RetryableError, while an
        /// empty table gives Ok with an empty list.
        /// </summary>
        public BootRestoreGetSnapshotsResponse GetSnapshots()
        {
            DatabaseBackendExecuteResults results = DatabaseService.Select("BootRestoreSnapshots", new Dictionary<string, string>());
            if (results == null)
            {
                Log.Error(LogModule.HostService, "could not get snapshots from BootRestoreSnapshotsTable");
                return new BootRestoreGetSnapshotsResponse { Response = EResponse.RetryableError };
            }

            var snapShots = new List<BootRestoreSnapshot>();
            foreach (DatabaseBackendExecuteResultItem item in results)
            {
                snapShots.Add(new BootRestoreSnapshot
                {
                    Id = TableHelper.ToInt(item[BootRestoreSnapshotsTableColumn.Id.ToString()]),
                    CreationTime = TableHelper.ToDateTime(item[BootRestoreSnapshotsTableColumn.CreationTime.ToString()]),
                    Restorable = TableHelper.ToBool(item[BootRestoreSnapshotsTableColumn.Restorable.ToString()]),
                    UserName = item[BootRestoreSnapshotsTableColumn.UserName.ToString()]
                });
            }

            return new BootRestoreGetSnapshotsResponse { Response = EResponse.Ok, Snapshots = snapShots };
        }

        /// <summary>
        /// Reads the item rows of one snapshot. An unknown id yields Ok with an empty Items list,
        /// because only a null result is treated as an error.
        /// </summary>
        public BootRestoreGetSnapshotDetailsResponse GetSnapShotDetails(BootRestoreSnapshotArgs args)
        {
            DatabaseBackendExecuteResults results = FindSnapshot("BootRestoreItems", BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId);
            if (results == null)
            {
                return new BootRestoreGetSnapshotDetailsResponse { Response = EResponse.RetryableError };
            }

            return new BootRestoreGetSnapshotDetailsResponse
            {
                Response = EResponse.Ok,
                Items = results.Select(item =>
                {
                    BootStoreSimpleItem s = item.ConvertToBoostStoreSimpleItem();
                    Log.Spam(LogModule.HostService, "Load snapshot item: " + s.Title + " " + s.OriginalState);
                    return s;
                }).ToList()
            };
        }

        /// <summary>
        /// Copies each item of the boot store's Lower location into the snapshot with NewState and
        /// PreviousState both set to OriginalState, so RestoreSingleItem later treats these rows as
        /// unchanged. Failures are only logged, and NewSnapshot still reports Ok.
        /// </summary>
        protected void InsertDefaultSnapshotItems(long snapshotId)
        {
            // get items to be cleansed and optimized from bootstore
            BootStoreGetItemsResponse tempResult = BootStoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Lower });
            if (tempResult == null || tempResult.ItemIds == null)
            {
                Log.Warning(LogModule.HostService, @"BootStoreService GetItems failed for snapshot: " + snapshotId);
                return;
            }

            // An id whose lookup fails maps to null and is filtered out, so one missing item does
            // not stop the others from being inserted.
            List<Dictionary<string, string>> itemsToInsert = tempResult.ItemIds.Select(id =>
            {
                BootStoreItemResponse tempResponse = BootStoreService.GetItem(new BootStoreGetDeleteArgs { ItemId = id });
                if (tempResponse == null || tempResponse.Item == null)
                {
                    Log.Warning(LogModule.HostService, @"Item not found in store: " + id + " for snapshot: " + snapshotId);
                    return null;
                }

                BootStoreItem itemToAdd = tempResponse.Item;
                Log.Spam(LogModule.HostService, @"Item to add: " + itemToAdd.Title + " (" + itemToAdd.OriginalState + ") for snapshot: " + snapshotId);

                return new Dictionary<string, string>
                {
                    {BootRestoreItemsTableColumn.SnapshotId.ToString(), snapshotId.ToString()},
                    {BootRestoreItemsTableColumn.Kind.ToString(), ((int) itemToAdd.Kind).ToString("d")},
                    {BootRestoreItemsTableColumn.TargetFile.ToString(), itemToAdd.TargetFile},
                    {BootRestoreItemsTableColumn.TargetArgs.ToString(), itemToAdd.TargetArgs},
                    {BootRestoreItemsTableColumn.TargetIcon.ToString(), itemToAdd.TargetIcon},
                    {BootRestoreItemsTableColumn.UserName.ToString(), itemToAdd.UserName},
                    {BootRestoreItemsTableColumn.NewState.ToString(), ((int) itemToAdd.OriginalState).ToString("d")},
                    {BootRestoreItemsTableColumn.PreviousState.ToString(), ((int) itemToAdd.OriginalState).ToString("d")},
                    {BootRestoreItemsTableColumn.SystemAttributes.ToString(), itemToAdd.SystemAttributes.ToString()},
                    {BootRestoreItemsTableColumn.SystemEntry.ToString(), itemToAdd.SystemEntry},
                    {BootRestoreItemsTableColumn.SystemPath.ToString(), itemToAdd.SystemPath},
                    {BootRestoreItemsTableColumn.SystemRestore.ToString(), itemToAdd.SystemRestore},
                    {BootRestoreItemsTableColumn.Title.ToString(), itemToAdd.Title}
                };
            }).Where(i => (i != null)).ToList();

            // add items to table for restoring
            bool bulkInsertResults = DatabaseService.BulkInsert(
                "BootRestoreItems",
                itemsToInsert
            );

            if (!bulkInsertResults)
            {
                Log.Warning(LogModule.HostService, @"No new default items inserted for snapshot: " + snapshotId);
                return;
            }

            Log.Info(LogModule.HostService, @"Added " + itemsToInsert.Count + " items for snapshot: " + snapshotId);
        }

        /// <summary>
        /// SessionId is set on the helper before GetUserName, so the stored user name belongs to
        /// the session in args; Restore later uses that name to find a session again.
        /// </summary>
        public BootRestoreNewSnapshotResponse NewSnapshot(BootRestoreNewSnapshotArgs args)
        {
            // create a new entry in snapshot
            DateTime now = DateTime.Now;

            UserModeHelperBackend.SessionId = args.SessionId;
            string userName = UserModeHelperBackend.GetUserName();

            // The same `now` value is reused below as the lookup key. If two snapshots share that
            // formatted time, Count is 2 and the call returns RetryableError even though the row
            // was inserted.
            bool insertResult = DatabaseService.Insert(
                "BootRestoreSnapshots",
                new Dictionary<string, string>
                {
                    {BootRestoreSnapshotsTableColumn.CreationTime.ToString(), TableHelper.FromDateTime(now)}, 
                    {BootRestoreSnapshotsTableColumn.Restorable.ToString(), TableHelper.FromBool(false)},
                    {BootRestoreSnapshotsTableColumn.UserName.ToString(), userName}
                }
            );

            if (!insertResult)
            {
                Log.Error(LogModule.HostService, "Could not insert a new snapshot into BootRestoreSnapshotsTable");
                return new BootRestoreNewSnapshotResponse { Response = EResponse.RetryableError };
            }

            // get id of snapshot
            DatabaseBackendExecuteResults snapshotResult = DatabaseService.Select(
                "BootRestoreSnapshots",
                new Dictionary<string, string> { { BootRestoreSnapshotsTableColumn.CreationTime.ToString(), TableHelper.FromDateTime(now) } }
            );
            if (snapshotResult == null || snapshotResult.Count != 1)
            {
                Log.Error(LogModule.HostService, "Could not get id of new generated snapshot from BootRestoreSnapshotsTable");
                return new BootRestoreNewSnapshotResponse { Response = EResponse.RetryableError };
            }

            // The id read back here is what callers pass to AddItem, GetSnapShotDetails and
            // Restore.
            int id = TableHelper.ToInt(snapshotResult[0][BootRestoreSnapshotsTableColumn.Id.ToString()]);

            // Runs only after the snapshot row exists, so the default rows can reference its id;
            // its outcome does not change the response.
            InsertDefaultSnapshotItems(id);
            
            return new BootRestoreNewSnapshotResponse { Response = EResponse.Ok, Id = id };
        }

        /// <summary>
        /// Selects rows of any table where one column equals the id; it is used with the snapshot
        /// table's Id column and the items table's SnapshotId column. On query failure both error
        /// messages are logged whichever table was queried, and null is returned; an empty result
        /// is only logged as a warning and passed on, so each caller decides what no match means.
        /// </summary>
        protected DatabaseBackendExecuteResults FindSnapshot(string tableName, string columnName, long snapShotId)
        {
            DatabaseBackendExecuteResults results = DatabaseService.Select(
                tableName,
                new Dictionary<string, string> { { columnName, snapShotId.ToString() } }
            );
            if (results == null)
            {
                Log.Error(LogModule.HostService, "could not find snapshot from BootRestoreSnapshotsTable: " + snapShotId);
                Log.Error(LogModule.HostService, "Could not get restore items from BootRestoreItemsTable: " + snapShotId);
                return null;
            }

            if (results.Count == 0)
            {
                Log.Warning(LogModule.HostService, "No item does match the given SnapshotId: " + snapShotId);
            }

            return results;
        }

        /// <summary>
        /// Loads every item of the boot store's Upper location, skipping ids whose lookup returns
        /// no Item. RestoreSingleItem changes entries of this list in memory, and
        /// DeleteItemFromBoostStore writes them back.
        /// </summary>
        protected List<BootStoreItem> GetOptimizedItems()
        {
            var items = new List<BootStoreItem>();

            List<long> ids = BootStoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Upper }).ItemIds;

            foreach (long id in ids)
            {
                BootStoreItem item = BootStoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Upper, ItemId = id }).Item;
                if (item != null)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Puts a removed item back by kind: registry kinds write a string value named Title
        /// holding TargetFile under SystemPath, file kinds move the backup at SystemRestore to
        /// SystemPath, and services move the key at SystemRestore back to SystemPath\SystemEntry.
        /// Returns true only when that one call succeeds.
        /// </summary>
        private bool DoRestoreItem(BootStoreItem item)
        {
            switch (item.Kind)
            {
                case BootStoreItemKind.LogonRegistry:
                case BootStoreItemKind.RunOnceRegistry:
                    // get the attributes where the item was originally in the registry
                    bool hidden = ((item.SystemAttributes & 1) > 0);
                    if (RegistryBackend.SetValue(item.SystemPath, item.Title, item.TargetFile, RegistryValueKind.String, hidden))
                    {
                        return true;
                    }
                    break;

                case BootStoreItemKind.LogonFile:
                case BootStoreItemKind.SchedTaskFile:
                    // restore item (item.SystemPath)
                    if (FileSystemBackend.MoveFile(item.SystemRestore, item.SystemPath, true))
                    {
                        return true;
                    }
                    break;

                case BootStoreItemKind.Service:
                    // restore item (item.SystemPath)
                    if (RegistryBackend.MoveKey(item.SystemRestore, false, Path.Combine(item.SystemPath, item.SystemEntry), true, false))
                    {
                        return true;
                    }
                    break;

                // Unsupported kinds return here, so the generic failure message below is logged
                // only for supported kinds whose call failed.
                default:
                    Log.Error(LogModule.HostService, String.Format("BootStoreItem.Kind: {0} is not supported by BootRestoreService", item.Kind));
                    return false;
            }

            Log.Error(LogModule.HostService, String.Format("Failed to restore {0} \"{1}\"", item.Kind, item.Title));

            return false;
        }

        /// <summary>
        /// Returns true when the item needs no work, or when it was brought back and re-applied;
        /// returns false when bringing it back or applying its state fails. It changes
        /// item.OriginalState and copies both states onto the entry with the same Key in
        /// optimizedItems.
        /// </summary>
        protected bool RestoreSingleItem(BootStoreItem item, List<BootStoreItem> optimizedItems, BootRestoreSnapshot snapshot)
        {
            Log.Info(LogModule.HostService,
                     String.Format("Restoring item {0}, from {1} to {2}", item.Title, item.OriginalState, item.OptimizedState));

            // Unchanged items (the snapshot's default rows) need no work and count as restored.
            if (item.OptimizedState == item.OriginalState)
            {
                Log.Spam(LogModule.HostService, String.Format("Ignored to restore unchanged item \"{0}\"", item.Title));
                return true;
            }

            // A removed item is first brought back, after which its OriginalState counts as
            // Enabled. Example: OriginalState Removed and OptimizedState Disabled means the item
            // is restored, Enabled differs from Disabled, and OptimizeItem then moves it from
            // Enabled to Disabled. With OptimizedState Enabled it stops after the restore.
            if (item.OriginalState == BootStoreItemState.Removed)
            {
                if (DoRestoreItem(item))
                {
                    Log.Info(LogModule.HostService, String.Format("Removed item \"{0}\" restored to Enabled", item.Title));
                    // item is back at its original location - set state to Enabled
                    item.OriginalState = BootStoreItemState.Enabled;
                    if (item.OptimizedState == item.OriginalState)
                    {
                        return true; // back as it was: nothing is left to change
                    }
                }
                else
                {
                    Log.Error(LogModule.HostService, String.Format("Failed to restore removed item \"{0}\"", item.Title));
                    return false;
                }
            }

            // optimize item
            Log.Info(LogModule.HostService,
                     String.Format("Optimizing item {0}, from {1} to {2}", item.Title, item.OriginalState, item.OptimizedState));
            // Passes the session id found for the user name stored with the snapshot. Any response
            // other than Ok fails this item, but Restore goes on with the others.
            DefaultResponse response = BootApplyService.OptimizeItem(new BootApplyOptimizeItemArgs { SessionId = UserModeHelper.GetSessionIdByUsername(snapshot.UserName), Item = item });
            if (response.Response != EResponse.Ok)
            {
                Log.Error(LogModule.HostService, String.Format("Failed to restore changed item \"{0}\"", item.Title));
                return false;
            }

            // change state of item without optimizing again (don't change storage)
            BootStoreItem itemInStore = optimizedItems.FirstOrDefault(entry => (entry.Key == item.Key));
            if (itemInStore != null)
            {
                itemInStore.OptimizedState = item.OptimizedState;
                itemInStore.OriginalState = item.OriginalState;
            }

            return true;
        }

        /// <summary>
        /// Writes every entry of optimizedItems back to the Upper store with UpdateItem, between
        /// BeginUpdate and EndUpdate. The lock is tried once and then every 50 ms until 1000 ms
        /// have passed, which is 21 attempts at most. A failed update sets the result to false, but
        /// the remaining items are still written and the lock is still released.
        /// </summary>
        protected bool DeleteItemFromBoostStore(List<BootStoreItem> optimizedItems)
        {
            var returnValue = true;

            // get lock
            const int timeout = 1000;
            var timeToWait = timeout;
            bool lockResults = (BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Upper }).Response == EResponse.Ok);
            while (!lockResults && timeToWait > 0)
            {
                Thread.Sleep(50);
                timeToWait -= 50;
                lockResults = BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Upper }).Response == EResponse.Ok;
            }

            // On timeout nothing is written and no EndUpdate is called; the method returns false,
            // so Restore keeps the snapshot for another try.
            if (!lockResults)
            {
                Log.Warning(LogModule.HostService, "Locking BootStore for deleting BootStoreItem timed out");
                returnValue = false;
            }
            else
            {
                // update those items to reflect their restored state
                foreach (BootStoreItem item in optimizedItems)
                {
                    DefaultResponse tempResult = BootStoreService.UpdateItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Upper, Item = item });
                    if (tempResult.Response != EResponse.Ok)
                    {
                        Log.Error(LogModule.HostService, String.Format("Failed to update optimized item \"{0}\", id {1} from db after restoring", item.Title, item.Id));
                        returnValue = false;
                    }
                }

                // release lock
                BootStoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Upper });
            }

            return returnValue;
        }

        /// <summary>
        /// Restores one snapshot. A missing snapshot or a snapshot with no rows gives Invalid, and
        /// a failed query gives RetryableError. Each row is restored even after earlier rows fail,
        /// and the store is then updated. The snapshot is deleted only if everything returned Ok,
        /// so a retry processes all rows again, including ones already restored.
        /// </summary>
        public DefaultResponse Restore(BootRestoreSnapshotArgs args)
        {
            Log.Info(LogModule.HostService, @"Restore snapshot " + args.SnapshotId);

            DefaultResponse returnValue = new DefaultResponse { Response = EResponse.Ok };

            // SnapshotId -1 only clears the scheduled startup, no restore
            if (args.SnapshotId == -1)
            {
                ScheduledStartupBackend.Clear();
                return returnValue;
            }

            DatabaseBackendExecuteResults snapshotResult = FindSnapshot("BootRestoreSnapshots", BootRestoreSnapshotsTableColumn.Id.ToString(), args.SnapshotId);
            if (snapshotResult == null || snapshotResult.Count == 0)
            {
                return new DefaultResponse { Response = EResponse.Invalid };
            }

            // Built here mainly for UserName, which RestoreSingleItem uses to find the session
            // that the states are applied in.
            var snapshot = new BootRestoreSnapshot
            {
                Id = TableHelper.ToInt(snapshotResult[0][BootRestoreSnapshotsTableColumn.Id.ToString()]),
                CreationTime = TableHelper.ToDateTime(snapshotResult[0][BootRestoreSnapshotsTableColumn.CreationTime.ToString()]),
                Restorable = TableHelper.ToBool(snapshotResult[0][BootRestoreSnapshotsTableColumn.Restorable.ToString()]),
                UserName = snapshotResult[0][BootRestoreSnapshotsTableColumn.UserName.ToString()]
            };

            DatabaseBackendExecuteResults itemsResult = FindSnapshot("BootRestoreItems", BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId);
            if (itemsResult == null)
            {
                return new DefaultResponse { Response = EResponse.RetryableError };
            }

            if (itemsResult.Count == 0)
            {
                return new DefaultResponse { Response = EResponse.Invalid };
            }

            // Loaded once before the loop so that every state change collects in one list and is
            // written under a single store lock.
            List<BootStoreItem> optimizedItems = GetOptimizedItems();

            foreach (DatabaseBackendExecuteResultItem itemResult in itemsResult)
            {
                BootStoreItem item = itemResult.ConvertToBootStoreItem();

                if (!RestoreSingleItem(item, optimizedItems, snapshot))
                {
                    returnValue.Response = EResponse.RetryableError;
                }
            }

            if (!DeleteItemFromBoostStore(optimizedItems))
            {
                returnValue.Response = EResponse.RetryableError;
            }

            if (returnValue.Response == EResponse.Ok && !DeleteRestoreSnapshot(args.SnapshotId))
            {
                returnValue.Response = EResponse.RetryableError;
            }
            return returnValue;
        }

        /// <summary>
        /// Root for file backups, with one subdirectory per snapshot id; for example, snapshot 7 is
        /// kept in "Removed Startup Entries\7" under CommonApplicationData\Dalrotia\SystemSpeedup.
        /// </summary>
        readonly string _backupFilesPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Dalrotia\SystemSpeedup\", @"Removed Startup Entries");

        /// <summary>
        /// The database rows are removed first; the result of deleting the backup directory is not
        /// checked, so the return value depends only on the database deletes.
        /// </summary>
        private bool DeleteRestoreSnapshot(long snapshotId)
        {
            if (!DeleteSnapshotAndEntries(snapshotId))
            {
                Log.Error(LogModule.HostService, @"Could not delete boot restore snapshots and entries from db");
                return false;
            }

            string savedFilesDirectory = Path.Combine(_backupFilesPath, snapshotId.ToString());

            FileSystemBackend.DeleteDirectory(savedFilesDirectory);
            return true;
        }

        /// <summary>
        /// Both deletes run even when the first one fails, because each result is stored before
        /// they are combined.
        /// </summary>
        private bool DeleteSnapshotAndEntries(long snapshotId)
        {
            bool resultSnapshot = DatabaseService.Delete("BootRestoreSnapshots", new Dictionary<string, string> { { BootRestoreSnapshotsTableColumn.Id.ToString(), snapshotId.ToString() } });
            bool resultItems = DatabaseService.Delete("BootRestoreItems", new Dictionary<string, string> { { BootRestoreItemsTableColumn.SnapshotId.ToString(), snapshotId.ToString() } });

            return resultSnapshot && resultItems;
        }

        /// <summary>
        /// Returns a clone of the item whose SystemPath or SystemRestore now point at where
        /// DoRestoreItem can bring it back from. Any failure or unsupported kind throws instead of
        /// returning.
        /// </summary>
        private BootStoreItem BackupItem(BootStoreItem item, long snapshotId)
        {
            BootStoreItem result = item.Clone();
            StartupChangeHelper helper = Container.Resolve<StartupChangeHelper>();

            switch (item.Kind)
            {
                case BootStoreItemKind.LogonRegistry:
                    // overwrite system path that may have been cleaned up in registry
                    result.SystemPath = helper.LocalMachineRun;
                    break;
                // This kind is given CurrentUserRun as its path, while LogonRegistry above is
                // given LocalMachineRun.
                case BootStoreItemKind.RunOnceRegistry:
                    // overwrite system path that may have been cleaned up in registry
                    result.SystemPath = helper.CurrentUserRun;
                    break;

                case BootStoreItemKind.LogonFile:
                case BootStoreItemKind.SchedTaskFile:
                    // backup file
                    string snapshotDirectory = Path.Combine(_backupFilesPath, snapshotId.ToString());
                    if (!FileSystemBackend.DirectoryExists(snapshotDirectory))
                    {
                        FileSystemBackend.ForceDirectories(snapshotDirectory);
                    }

                    // A file that already has a SystemRestore location is copied from there;
                    // otherwise it is copied from its SystemPath.
                    string sourcePath = string.IsNullOrEmpty(item.SystemRestore) ? item.SystemPath : item.SystemRestore;
                    // The resolved destination must lie inside the snapshot directory. An entry
                    // such as "..\x.lnk" resolves outside it and throws. The trailing separator on
                    // snapshotRoot keeps a directory such as "...\70" from matching the root
                    // "...\7\".
                    string destinationPath = Path.GetFullPath(Path.Combine(snapshotDirectory, result.SystemEntry));
                    string snapshotRoot = Path.GetFullPath(snapshotDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (!destinationPath.StartsWith(snapshotRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception(@"can't backup file startup item");
                    }

                    if (FileSystemBackend.CopyFile(sourcePath, destinationPath, true))
                    {
                        // SystemRestore now names the backup copy, and DoRestoreItem moves that
                        // copy back to SystemPath.
                        result.SystemRestore = destinationPath;
                    }
                    else
                    {
                        throw new Exception(@"can't backup file startup item");
                    }
                    break;

                case BootStoreItemKind.Service:
                    // backup service to registry
                    if (RegistryBackend.MoveKey(Path.Combine(item.SystemPath, item.SystemEntry), true, Path.Combine(_backupServices, item.SystemEntry), false, true))
                    {
                        result.SystemRestore = Path.Combine(_backupServices, item.SystemEntry);
                    }
                    else
                    {
                        throw new Exception(@"can't backup service registry key");
                    }
                    break;

                // AddItem catches this exception and reports RetryableError.
                default:
                    throw new Exception(String.Format("BootStoreItem.Kind: {0} is not supported by BootRestoreService", item.Kind));
            }

            return result;
        }
    }
}
