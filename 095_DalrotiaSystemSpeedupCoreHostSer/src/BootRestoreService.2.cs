/*
 * Keeps restore snapshots of startup entries: a row in BootRestoreSnapshots owns item rows in
 * BootRestoreItems, each holding an entry's previous and new state. NewSnapshot inserts a
 * non-restorable snapshot, finds its id by creation time and seeds it with the local-device items.
 * AddItem backs up removed entries, replaces the matching item row and marks the snapshot
 * Restorable. Restore re-creates removed entries, has BootApplyService apply each changed item,
 * writes the changed states back to the user-interface store under its update lock, and deletes
 * the snapshot and its backup folder only when every step succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.Startup;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class BootRestoreService : HostBaseService
    {
        /// <summary>
        /// Must be set before BootApplyService or BackupItem is used, since both resolve their
        /// helpers from it.
        /// </summary>
        public IUnityContainer Container { get; set; }
        public IDatabaseService DatabaseService { get; set; }

        public IScheduledStartupBackend ScheduledStartupBackend { get; set; }
        public IFileSystemBackend FileSystemBackend { get; set; }
        public IRegistryBackend RegistryBackend { get; set; }
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }
        /// <summary>
        /// Resolved from Container on first access and cached in _bootApplyService, so later calls
        /// reuse that instance.
        /// </summary>
        public IBootApplyServiceHost BootApplyService {
            get
            {
                if (_bootApplyService == null)
                    _bootApplyService = Container.Resolve<IBootApplyServiceHost>();
                return _bootApplyService;
            }
        }
        public IBootStoreServiceHost BootStoreService { get; set; }

        public BootRestoreService()
        {
            // Each snapshot gets a subfolder named by its id under this path; BackupItem creates
            // it and DeleteRestoreSnapshot removes it.
            _backupFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia\\SystemSpeedup\\", "Removed Startup Entries");
        }
 
        /// <summary>
        /// Records one item in an existing snapshot. Returns InvalidArgs for missing fields or an
        /// unknown snapshot id, and Failed for a failed query, backup, insert or flag update.
        /// </summary>
        public DefaultResponse AddItem(BootRestoreAddArgs args)
        {
            // The eight checked string fields are written as column values below.
            if (args.Item == null || args.Item.TargetFile == null || args.Item.TargetArgs == null || args.Item.TargetIcon == null || args.Item.SystemEntry == null || args.Item.SystemPath == null || args.Item.SystemRestore == null || args.Item.UserName == null)
            {
                Log.Warning(LogModule.HostServices, "BootRestoreService.AddItem: invalid args");
                return new DefaultResponse { Response = EResponse.InvalidArgs };
            }

            // A null result means the select failed and gives Failed. An empty result means no
            // snapshot has this id and gives InvalidArgs.
            var snapshot = FindSnapshot("BootRestoreSnapshots",
                BootRestoreSnapshotsTableColumn.Id.ToString(), args.SnapshotId);

            if (snapshot == null)
                return new DefaultResponse { Response = EResponse.Failed };
            if (snapshot.Count == 0)
                return new DefaultResponse { Response = EResponse.InvalidArgs };

            // Only items whose OptimizedState is Removed are backed up. The stored row then holds
            // the backup clone's SystemPath and SystemRestore, which DoRestoreItem later reads to
            // bring the entry back.
            BootStoreItem item = args.Item;
            if (args.Item.OptimizedState == BootStoreItemState.Removed)
            {
                try
                {
                    item = BackupItem(args.Item, args.SnapshotId);
                }
                catch (Exception exception)
                {
                    Log.Error(LogModule.HostServices,
                        string.Format("Failed to backup {0} \"{1}\" for restoring, error = {2}",
                        args.Item.Kind, args.Item.Title, exception.Message));
                    return new DefaultResponse { Response = EResponse.Failed };
                }
            }

            // Removes any row in this snapshot that matches the item on every column listed here.
            // The states are not among them, so re-adding an item, or adding one that
            // InsertDefaultSnapshotItems seeded, replaces the old row instead of duplicating it.
            // The delete's result is not checked.
            DatabaseService.Delete("BootRestoreItems", new Dictionary<string, string> {
                    {BootRestoreItemsTableColumn.SnapshotId.ToString(),
                        args.SnapshotId.ToString()},
                   {BootRestoreItemsTableColumn.Kind.ToString(),
                        ((int)item.Kind).ToString("d")},
                   {BootRestoreItemsTableColumn.TargetFile.ToString(),
                    item.TargetFile},
                   {BootRestoreItemsTableColumn.TargetArgs.ToString(),
                    item.TargetArgs},
                   {BootRestoreItemsTableColumn.TargetIcon.ToString(),
                    item.TargetIcon},
                   {BootRestoreItemsTableColumn.UserName.ToString(),
                    item.UserName},
                   {BootRestoreItemsTableColumn.SystemAttributes.ToString(),
                        item.SystemAttributes.ToString()},
                   {BootRestoreItemsTableColumn.SystemEntry.ToString(),
                    item.SystemEntry},
                   {BootRestoreItemsTableColumn.SystemPath.ToString(),
                    item.SystemPath},
                   {BootRestoreItemsTableColumn.SystemRestore.ToString(),
                    item.SystemRestore},
                   {BootRestoreItemsTableColumn.Title.ToString(),
                    item.Title}
                });

            // NewState is taken from OptimizedState and PreviousState from OriginalState. These
            // are the two states RestoreSingleItem later compares.
            var insertResult =
                DatabaseService.Insert("BootRestoreItems", new Dictionary<string, string> {
                   {BootRestoreItemsTableColumn.SnapshotId.ToString(),
                        args.SnapshotId.ToString()},
                   {BootRestoreItemsTableColumn.Kind.ToString(),
                        ((int)item.Kind).ToString("d")},
                   {BootRestoreItemsTableColumn.TargetFile.ToString(),
                    item.TargetFile},
                   {BootRestoreItemsTableColumn.TargetArgs.ToString(),
                    item.TargetArgs},
                   {BootRestoreItemsTableColumn.TargetIcon.ToString(),
                    item.TargetIcon},
                   {BootRestoreItemsTableColumn.UserName.ToString(),
                    item.UserName},
                   {BootRestoreItemsTableColumn.NewState.ToString(),
                    ((int)item.OptimizedState).ToString("d")},
                   {BootRestoreItemsTableColumn.PreviousState.ToString(),
                    ((int)item.OriginalState).ToString("d")},
                   {BootRestoreItemsTableColumn.SystemAttributes.ToString(),
                        item.SystemAttributes.ToString()},
                   {BootRestoreItemsTableColumn.SystemEntry.ToString(),
                    item.SystemEntry},
                   {BootRestoreItemsTableColumn.SystemPath.ToString(),
                    item.SystemPath},
                   {BootRestoreItemsTableColumn.SystemRestore.ToString(),
                    item.SystemRestore},
                   {BootRestoreItemsTableColumn.Title.ToString(),
                    item.Title}
                });

            if (!insertResult)
            {
                Log.Error(LogModule.HostServices,
                    string.Format("Failed to insert item \"{0}\" into db", item.Title));

                return new DefaultResponse { Response = EResponse.Failed };
            }

            // NewSnapshot creates snapshots with Restorable false. The first item added here sets
            // it to true, and later items skip the update because the flag is read from the
            // snapshot row fetched above.
            if (!TableHelper.ToBool(snapshot[0][BootRestoreSnapshotsTableColumn.Restorable.ToString()]))
            {
                var values = new Dictionary<string, string>
                {
                    {BootRestoreSnapshotsTableColumn.Restorable.ToString(),
                        TableHelper.FromBool(true)}
                };
                var where = new Dictionary<string, string>
                {
                    {BootRestoreSnapshotsTableColumn.Id.ToString(),
                        args.SnapshotId.ToString()}
                };

                if (!DatabaseService.Update("BootRestoreSnapshots", values, where))
                {
                    Log.Error(LogModule.HostServices,
                        "could not update 'Restorable' property in 'BootRestoreSnapshotsTable'");

                    return new DefaultResponse { Response = EResponse.Failed };
                }
            }

            return new DefaultResponse { Response = EResponse.Successful };
        }

        /// <summary>
        /// An empty filter selects every snapshot row. A null result is reported as Failed, while
        /// an empty table gives Successful with an empty list.
        /// </summary>
        public BootRestoreGetSnapshotsResponse GetSnapshots()
        {
            var DBResult = DatabaseService.Select(
                "BootRestoreSnapshots",
                new Dictionary<string, string>());

            if(DBResult == null)
            {
                Log.Error(LogModule.HostServices, "could not get snapshots from BootRestoreSnapshotsTable");

                return new BootRestoreGetSnapshotsResponse {
                    Response = EResponse.Failed
                };
            }

            var snapshots = new List<BootRestoreSnapshot>();

            foreach (var item in DBResult)
            {
                snapshots.Add(new BootRestoreSnapshot
                {
                    Id = TableHelper.ToInt(item[BootRestoreSnapshotsTableColumn.Id.ToString()]),
                    CreationTime = TableHelper.ToDateTime(item[BootRestoreSnapshotsTableColumn.CreationTime.ToString()]),
                    Restorable = TableHelper.ToBool(item[BootRestoreSnapshotsTableColumn.Restorable.ToString()]),
                    UserName = item[BootRestoreSnapshotsTableColumn.UserName.ToString()]});
            }

            return new BootRestoreGetSnapshotsResponse { 
                Response = EResponse.Successful,
                Snapshots = snapshots
            };
        }

        /// <summary>
        /// An id with no item rows gives Successful with an empty Items list, whereas Restore
        /// treats the same case as InvalidArgs.
        /// </summary>
        public BootRestoreGetSnapshotDetailsResponse GetSnapShotDetails(BootRestoreSnapshotArgs args)
        {
            var DBResult = FindSnapshot("BootRestoreItems",
                BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId);

            if (DBResult == null)
                return new BootRestoreGetSnapshotDetailsResponse
                {
                    Response = EResponse.Failed,
                };

             return new BootRestoreGetSnapshotDetailsResponse
                {
                    Response = EResponse.Successful,
                    Items = DBResult.Select((item) => 
                        {
                            var i = item.ConvertToBoostStoreSimpleItem(); Log.Spam(LogModule.HostServices, "Load snapshot item: " + i.Title + " " + i.OriginalState); return i; }).ToList()};
        }

        /// <summary>
        /// Seeds the snapshot with one row per item currently in the local-device store. Each row
        /// stores OriginalState as both NewState and PreviousState, so RestoreSingleItem treats it
        /// as unchanged unless AddItem replaces it.
        /// </summary>
        protected void InsertDefaultSnapshotItems(long snapshotId)
        {
            var result = BootStoreService.GetItems(new BootStoreGetClearItemsArgs() { 
                Location = BootStoreLocation.LocalDevice
            });

            // This failure is only logged. The snapshot stays without default rows, and
            // NewSnapshot still reports success.
            if (result == null || result.ItemIds == null)
            {
                Log.Warning(LogModule.HostServices, "BootStoreService GetItems failed for snapshot: " + snapshotId);
                return;
            }

            // Ids whose item cannot be fetched yield null and are filtered out, so fewer rows than
            // ItemIds may be inserted.
            var itemsToInsert = result.ItemIds.Select((id) =>
                {
                    var itemResponse = BootStoreService.GetItem(new BootStoreGetDeleteArgs() { ItemId = id });

                    if (itemResponse == null || itemResponse.Item == null)
                    {
                        Log.Warning(LogModule.HostServices, "Item not found in store: " + id + " for snapshot: " + snapshotId);
                        return null;
                    }

                    var item = itemResponse.Item;

                    Log.Spam(LogModule.HostServices, "Item to add: " + item.Title + " (" + item.OriginalState + ") for snapshot: " + snapshotId);

                    return new Dictionary<string, string> {
                    {BootRestoreItemsTableColumn.SnapshotId.ToString(),
                        snapshotId.ToString()},
                   {BootRestoreItemsTableColumn.Kind.ToString(),
                    ((int)item.Kind).ToString("d")},
                   {BootRestoreItemsTableColumn.TargetFile.ToString(),
                    item.TargetFile},
                   {BootRestoreItemsTableColumn.TargetArgs.ToString(),
                    item.TargetArgs},
                   {BootRestoreItemsTableColumn.TargetIcon.ToString(),
                    item.TargetIcon},
                   {BootRestoreItemsTableColumn.UserName.ToString(),
                    item.UserName},
                   {BootRestoreItemsTableColumn.NewState.ToString(),
                    ((int)item.OriginalState).ToString("d")}, //the item probably will be not optimized
                   {BootRestoreItemsTableColumn.PreviousState.ToString(),
                    ((int)item.OriginalState).ToString("d")},
                   {BootRestoreItemsTableColumn.SystemAttributes.ToString(),
                        item.SystemAttributes.ToString()},
                   {BootRestoreItemsTableColumn.SystemEntry.ToString(),
                    item.SystemEntry},
                   {BootRestoreItemsTableColumn.SystemPath.ToString(),
                    item.SystemPath},
                   {BootRestoreItemsTableColumn.SystemRestore.ToString(),
                    item.SystemRestore},
                   {BootRestoreItemsTableColumn.Title.ToString(), item.Title}

                    };
            }).Where((i) => i != null).ToList();

            // The bulk insert's result is only logged and never reaches the caller.
            var insertResult =
             DatabaseService.BulkInsert("BootRestoreItems", itemsToInsert);

            if (!insertResult)
            {
                Log.Warning(LogModule.HostServices, "No new default items inserted for snapshot: " + snapshotId);
            }
            else
            {
                Log.Info(LogModule.HostServices, "Added " + itemsToInsert.Count + " items for snapshot: " + snapshotId);
            }
        }

        /// <summary>
        /// Creates an empty, non-restorable snapshot for the user of args.SessionId and returns its
        /// new id.
        /// </summary>
        public BootRestoreNewSnapshotResponse NewSnapshot(BootRestoreNewSnapshotArgs args)
        {
            var now = DateTime.Now;
            // The session id is set on the shared backend before GetUserName, so the name returned
            // is that session's user.
            this.UserModeHelperBackend.SessionId = args.SessionId;
            string username = this.UserModeHelperBackend.GetUserName();
            
            var newResult = DatabaseService.Insert(
                "BootRestoreSnapshots",
                new Dictionary<string, string>{
                    {BootRestoreSnapshotsTableColumn.CreationTime.ToString(),
                        TableHelper.FromDateTime(now)},
                    {BootRestoreSnapshotsTableColumn
                        .Restorable.ToString(),
                        TableHelper.FromBool(false)},
                    {BootRestoreSnapshotsTableColumn
                     .PerformingUser.ToString(),
                    username}});

            if (!newResult)
            {
                Log.Error(LogModule.HostServices, "Could not insert a new snapshot into BootRestoreSnapshotsTable");

                return new BootRestoreNewSnapshotResponse
                {
                    Response = EResponse.Failed
                };
            }

            // The new id is found by matching the exact stored CreationTime. If another snapshot
            // has the same stored time, Count is 2 and the call fails even though the row was
            // inserted.
            var selectResult = DatabaseService.Select("BootRestoreSnapshots",
                new Dictionary<string, string>{
                    {BootRestoreSnapshotsTableColumn.CreationTime.ToString(),
                        TableHelper.FromDateTime(now)}});

            if (selectResult == null || selectResult.Count != 1)
            {
                Log.Error(LogModule.HostServices, "Could not get id of new generated snapshot from BootRestoreSnapshotsTable");

                return new BootRestoreNewSnapshotResponse
                {
                    Response = EResponse.Failed
                };
            }

            int snapShotId = TableHelper.ToInt(selectResult[0][BootRestoreSnapshotsTableColumn.Id.ToString()]);

            // Seeding runs only once the id is known, and its outcome does not change the
            // response.
            InsertDefaultSnapshotItems(snapShotId);

            return new BootRestoreNewSnapshotResponse
            {
                Response = EResponse.Successful,
                Id = snapShotId
            };
        }

        /// <summary>
        /// Selects the rows of the table whose column equals the id. Returns null after logging
        /// when the select fails, or a possibly empty result. Callers decide what an empty result
        /// means: AddItem and Restore return InvalidArgs, GetSnapShotDetails returns success.
        /// </summary>
        protected DatabaseBackendExecuteResults FindSnapshot(string tableName, string columnName, long snapShotId)
        {
            var snapshot = DatabaseService.Select(tableName,
                new Dictionary<string, string>{
                    {columnName,
                        snapShotId.ToString()}});

            if (snapshot == null)
            {
                Log.Error(LogModule.HostServices, "could not find snapshot from BootRestoreSnapshotsTable: " + snapShotId);

                Log.Error(LogModule.HostServices, "Could not get restore items from BootRestoreItemsTable: " + snapShotId);
                return null;
            }

            if (snapshot.Count == 0)
                Log.Warning(LogModule.HostServices, "No item does match the given SnapshotId: " + snapShotId);

            return snapshot;
        }

        /// <summary>
        /// Loads every item in the user-interface store. RestoreSingleItem updates these objects in
        /// place, and DeleteItemFromBoostStore writes them back. Ids whose fetch returns a null
        /// Item are skipped.
        /// </summary>
        protected List<BootStoreItem> GetOptimizedItems()
        {
            List<BootStoreItem> optimizedItems = new List<BootStoreItem>();

            //Get optimized entries from db
            var query = BootStoreService.GetItems(new BootStoreGetClearItemsArgs
            {
                Location = BootStoreLocation.UserInterface
            });
            var itemIdList = query.ItemIds;
            foreach (var id in itemIdList)
            {
                var item = BootStoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.UserInterface, ItemId = id }).Item;
                if (item != null)
                {
                    optimizedItems.Add(item);
                }
            }

            return optimizedItems;
        }

        /// <summary>
        /// Puts a removed entry back from where BackupItem left it, choosing the backend call by
        /// Kind. Returns true only when that call succeeds.
        /// </summary>
        private bool DoRestoreItem(BootStoreItem item)
        {
            switch (item.Kind)
            {
                case BootStoreItemKind.RegKeyValue64Bit:
                case BootStoreItemKind.RegKeyValue32Bit:
                    // Bit 0 of SystemAttributes is passed as SetValue's last argument. The value
                    // is written under SystemPath, with Title as its name and TargetFile as string
                    // data.
                    bool volatileFile = (item.SystemAttributes & 1) > 0;
                    if (RegistryBackend.SetValue(item.SystemPath, item.Title, item.TargetFile, Microsoft.Win32.RegistryValueKind.String, volatileFile))
                        return true;
                    break;
                case BootStoreItemKind.File:
                case BootStoreItemKind.Lnk:
                    // Moves the backup copy recorded in SystemRestore back to SystemPath.
                    if (FileSystemBackend.MoveFile(item.SystemRestore, item.SystemPath, true))
                        return true;
                    break;
                case BootStoreItemKind.Service:
                    // Moves the service key from its backup location back to
                    // SystemPath\SystemEntry.
                    if (RegistryBackend.MoveKey(item.SystemRestore, false, Path.Combine(item.SystemPath, item.SystemEntry), true, false))
                        return true;
                    break;
                // Unsupported kinds return here, so the generic failure log below is written only
                // for failed backend calls.
                default:
                    Log.Error(LogModule.HostServices, String.Format("BootStoreItem.Kind: {0} is not supported by BootRestoreService", item.Kind));
                    return false;
            }

            Log.Error(LogModule.HostServices, String.Format("Failed to restore {0} \"{1}\"", item.Kind, item.Title));
            return false;
        }

        /// <summary>
        /// Applies one snapshot row and returns false on any failure. Unchanged rows succeed at
        /// once. Removed entries are re-created first, then BootApplyService applies the item, and
        /// on success the item's states are copied onto the same-Key entry in optimizedItems.
        /// </summary>
        protected bool RestoreSingleItem(BootStoreItem item, List<BootStoreItem> optimizedItems, BootRestoreSnapshot snapshot)
        {
            Log.Info(LogModule.HostServices,  String.Format("Restoring item {0}, from {1} to {2}", item.Title, item.OriginalState, item.OptimizedState));

            // Unchanged items (the snapshot's default rows) need no work and count as restored.
            if (item.OptimizedState == item.OriginalState)
            {
                Log.Spam(LogModule.HostServices, String.Format("Ignored to restore unchanged item \"{0}\"", item.Title));
                return true;
            }

            // An entry whose OriginalState is Removed no longer exists, so it is re-created first.
            // OriginalState is then set to Enabled so the apply step starts from an existing
            // enabled entry. For example, Removed to Disabled becomes re-create, then Enabled to
            // Disabled.
            if (item.OriginalState == BootStoreItemState.Removed)
            {
                if (DoRestoreItem(item))
                {
                    Log.Info(LogModule.HostServices, String.Format("Removed item \"{0}\" restored to Enabled", item.Title));
                    item.OriginalState = BootStoreItemState.Enabled;

                }
                else
                {
                    Log.Error(LogModule.HostServices, String.Format("Failed to restore removed item \"{0}\"", item.Title));
                    return false;
                }
            }

            //Change back optimized items to original state
            Log.Info(LogModule.HostServices, String.Format("Optimizing item {0}, from {1} to {2}", item.Title, item.OriginalState, item.OptimizedState));
            // The session is looked up from the snapshot's UserName, so the item is applied in
            // that user's session.
            DefaultResponse response = BootApplyService.OptimizeItem(new BootApplyOptimizeItemArgs
            {
                SessionId = UserModeHelper.GetSessionIdByUsername(snapshot.UserName),
                Item = item,
            });
            if (response.Response != EResponse.Successful)
            {
                Log.Error(LogModule.HostServices, String.Format("Failed to restore changed item \"{0}\"", item.Title));
                return false;
            }
            // Only items already in the user-interface store are updated, matched by Key. An item
            // missing from the list is not added.
            BootStoreItem foundItem = optimizedItems.FirstOrDefault((entry) => { return (entry.Key == item.Key); });
            if (foundItem != null)
            {
                foundItem.OptimizedState = item.OptimizedState;
                foundItem.OriginalState = item.OriginalState;
            }

            return true;
        }

        /// <summary>
        /// Writes every item in the list back to the user-interface store with UpdateItem, under
        /// the store's BeginUpdate/EndUpdate lock. Returns false on lock timeout or on any failed
        /// update.
        /// </summary>
        protected bool DeleteItemFromBoostStore(List<BootStoreItem> optimizedItems)
        {
            bool result = true;
            // BeginUpdate is retried every 50 ms until this budget runs out. Starting from 1000,
            // that allows 20 retries, about one second after the first attempt.
            int maximumDelay = 1000;

            //Update database
            bool locked = BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs() { Location = BootStoreLocation.UserInterface }).Response == EResponse.Successful;
            while (!locked && (maximumDelay > 0))
            {
                System.Threading.Thread.Sleep(50);
                maximumDelay -= 50;
                locked = BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs() { Location = BootStoreLocation.UserInterface }).Response == EResponse.Successful;
            }

            // After a timeout nothing is written and the result is false, so Restore keeps the
            // snapshot for another try.
            if (!locked)
            {
                Log.Warning(LogModule.HostServices, "Locking BootStore for deleting BootStoreItem timed out");
                result = false;
            }
            else
            {
                // A failed update sets result to false but the loop continues with the other
                // items. EndUpdate runs once afterwards whenever the lock was taken.
                foreach (var item in optimizedItems)
                {
                    var dummy = BootStoreService.UpdateItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.UserInterface, Item = item });
                
                    if (dummy.Response != EResponse.Successful)
                    {
                        Log.Error(LogModule.HostServices, String.Format("Failed to update optimized item \"{0}\", id {1} from db after restoring", item.Title, item.Id));
                        result = false;
                    }
                }

                BootStoreService.EndUpdate(new BootStoreBeginEndUpdateArgs() { Location = BootStoreLocation.UserInterface });
            }
            return result;
        }
 
        /// <summary>
        /// Replays a snapshot and deletes it only if every step succeeded.
        /// </summary>
        public DefaultResponse Restore(BootRestoreSnapshotArgs args)
        {
            Log.Info(LogModule.HostServices, "Restore snapshot " + args.SnapshotId);

            DefaultResponse response = new DefaultResponse { Response = EResponse.Successful };

            // An id of -1 only clears the scheduled startup backend and reports success without
            // touching the database.
            if (args.SnapshotId == -1) {

                this.ScheduledStartupBackend.Clear();
                return response;
            }

            var dbRestoreSnapshot = FindSnapshot("BootRestoreSnapshots",
                BootRestoreSnapshotsTableColumn.Id.ToString(), args.SnapshotId);

            // A failed query and an unknown id both give InvalidArgs here, whereas the item lookup
            // below separates them into Failed and InvalidArgs.
            if (dbRestoreSnapshot == null || dbRestoreSnapshot.Count == 0)
                return new DefaultResponse
                {
                    Response = EResponse.InvalidArgs
                };

            BootRestoreSnapshot snapshot = new BootRestoreSnapshot
            {
                Id = TableHelper.ToInt(dbRestoreSnapshot[0][BootRestoreSnapshotsTableColumn.Id.ToString()]),
                CreationTime = TableHelper.ToDateTime(dbRestoreSnapshot[0][BootRestoreSnapshotsTableColumn.CreationTime.ToString()]),
                Restorable = TableHelper.ToBool(dbRestoreSnapshot[0][BootRestoreSnapshotsTableColumn.Restorable.ToString()]),
                UserName = dbRestoreSnapshot[0][BootRestoreSnapshotsTableColumn.UserName.ToString()]
            };

            var dbRestoreItems = FindSnapshot("BootRestoreItems",
                BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId);

            if (dbRestoreItems == null)
                return new DefaultResponse
                {
                    Response = EResponse.Failed
                };

            if (dbRestoreItems.Count == 0)
                return new DefaultResponse
                {
                    Response = EResponse.InvalidArgs
                };

            // Loaded once before the loop so that every RestoreSingleItem call updates the same
            // list that is written back afterwards.
            List<BootStoreItem> optimizedItems = GetOptimizedItems();
            // A failing item marks the response Failed but does not stop the loop, so every item
            // is attempted.
            foreach (var dbRestoreItem in dbRestoreItems)
            {
                var item = dbRestoreItem.ConvertToBootStoreItem();
                if (!RestoreSingleItem(item, optimizedItems, snapshot))
                {
                    response.Response = EResponse.Failed;
                }
            }

            if (!DeleteItemFromBoostStore(optimizedItems))
            {
                response.Response = EResponse.Failed;
            }

            // On any earlier failure the snapshot and its backups are kept. A later Restore call
            // then runs every row again.
            if (response.Response == EResponse.Successful && !DeleteRestoreSnapshot(args.SnapshotId))
            {
                response.Response = EResponse.Failed;
            }

            return response;
        }

        /// <summary>
        /// Database rows are deleted first. The backup folder is removed only after that succeeds,
        /// and the folder deletion's own result is not checked.
        /// </summary>
        private bool DeleteRestoreSnapshot(long snapshotId)
        {
            if (!DeleteSnapshotAndEntries(snapshotId))
            {
                Log.Error(LogModule.HostServices, "Could not delete boot restore snapshots and entries from db");                
                return false;
            }

            string backupDir = Path.Combine(_backupFilesPath, snapshotId.ToString());
            FileSystemBackend.DeleteDirectory(backupDir);

            return true;
        }

           
        /// <summary>
        /// Both deletes always run. The result is true only when both succeed.
        /// </summary>
        private bool DeleteSnapshotAndEntries(long snapshotId)
        {
            bool queryResult1 = DatabaseService.Delete(
                "BootRestoreSnapshots",
                new Dictionary<string, string>{
                    {BootRestoreSnapshotsTableColumn.Id.ToString(),
                        snapshotId.ToString()}
                    });

            bool queryResult2 = DatabaseService.Delete(
                "BootRestoreItems",
                new Dictionary<string, string>{
                    {BootRestoreItemsTableColumn.SnapshotId.ToString(),
                        snapshotId.ToString()}
                    });

            if (queryResult1)
            {
                return queryResult2;
            }

            return false;
        }

        /// <summary>
        /// Returns a clone of the item describing where its backup lives, leaving the passed item
        /// unchanged. Throws on any failure, which AddItem turns into Failed.
        /// </summary>
        private BootStoreItem BackupItem(BootStoreItem item, long snapshotId)
        {
            //Create a copy of item
            BootStoreItem itemNew = item.Clone();

            StartupChangeHelper helper = Container.Resolve<StartupChangeHelper>();
            switch (item.Kind)
            {
                // Registry values are not copied. Only SystemPath is set, to the helper's
                // LocalMachineRun for 32-bit values and CurrentUserRun for 64-bit ones.
                // DoRestoreItem rewrites the value there from Title and TargetFile.
                case BootStoreItemKind.RegKeyValue32Bit:
                    {
                        itemNew.SystemPath = helper.LocalMachineRun;
                        break;
                    }
                case BootStoreItemKind.RegKeyValue64Bit:
                    {
                        itemNew.SystemPath = helper.CurrentUserRun;
                        break;
                    }
                case BootStoreItemKind.File:
                case BootStoreItemKind.Lnk:
                    {
                        // The backup goes into the snapshot's folder, named by SystemEntry. The
                        // full path must stay inside that folder, so an entry that resolves
                        // outside it, such as one starting with "..\", throws. For example, folder
                        // ...\Removed Startup Entries\7 with entry "a.lnk" gives ...\7\a.lnk,
                        // which passes.
                        string backupPath = Path.Combine(_backupFilesPath, snapshotId.ToString());
                        string backupRoot = Path.GetFullPath(backupPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        string backupFile = Path.GetFullPath(Path.Combine(backupPath, itemNew.SystemEntry));
                        if (!backupFile.StartsWith(backupRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception("invalid file name for startup item backup");
                        }

                        if (!FileSystemBackend.DirectoryExists(backupPath))
                        {
                            FileSystemBackend.ForceDirectories(backupPath);
                        }

                        // Copies from SystemRestore when it is set and otherwise from SystemPath,
                        // overwriting any existing backup file.
                        string systemoriginalfile = String.IsNullOrEmpty(item.SystemRestore) ? item.SystemPath : item.SystemRestore;
                        if (FileSystemBackend.CopyFile(systemoriginalfile, backupFile, true))
                        {
                            itemNew.SystemRestore = backupFile;
                        }
                        else
                        {
                            throw new Exception("can't backup file startup item");
                        }

                        break;
                    }
                case BootStoreItemKind.Service:
                    {
                        string regPath = Path.Combine(item.SystemPath, item.SystemEntry);
                        // The service key is moved, not copied, to a subkey of _backupServices
                        // named by SystemEntry. SystemRestore records that location for
                        // DoRestoreItem.
                        if (RegistryBackend.MoveKey(regPath, true, Path.Combine(_backupServices, item.SystemEntry), false, true))
                        {
                            itemNew.SystemRestore = Path.Combine(_backupServices, item.SystemEntry);
                        }
                        else
                        {
                            throw new Exception("can't backup service registry key");
                        }

                        break;
                    }
                default:
                    // Any other kind throws, and AddItem reports Failed.
                    throw new Exception(String.Format("BootStoreItem.Kind: {0} is not supported by BootRestoreService", item.Kind));
            }

            return itemNew;
        }
    }
}
