/*
 * Records startup entries (registry run values, startup files and services) into numbered restore
 * snapshots in a database and later puts them back on the system. NewSnapshot inserts a snapshot
 * row, finds its id by its creation time and seeds it with every item of the system startup store.
 * AddItem replaces one item row in a snapshot; for items being removed it first backs up what
 * removal takes away, either by copying a file into a per-snapshot folder or by moving a service
 * key under a backup registry key. Restore reads a snapshot's rows and undoes each item through
 * DoRestoreItem and the apply service. It then empties the optimized store under its update lock
 * and, only on full success, deletes the snapshot rows and backup folder. A snapshot id of -1
 * clears the scheduled startup backend instead.
 */
namespace Dalrotia.Optimizer.Core.Host.Services
{
   using Dalrotia.Optimizer.Common.Native;
   using Dalrotia.Optimizer.Common.Tools;
   using Dalrotia.Optimizer.Core.Common.Library;
   using Dalrotia.Optimizer.Core.Host;
   using Dalrotia.Optimizer.Core.Host.Database;
   using Dalrotia.Optimizer.Core.Host.Services.Startup;
   using Dalrotia.Optimizer.Core.Services.Interface;
   using Dalrotia.Optimizer.Infrastructure.Database;
   using Microsoft.Practices.Unity;
   using Microsoft.Win32;
   using System;
   using System.Collections.Generic;
   using System.IO;
   using System.Linq;
   using System.Security.Principal;

   using System.Threading;

   /// <summary>
   /// The properties marked [Dependency] are filled by the Unity container when it builds this
   /// instance; every method below relies on them being set.
   /// </summary>
   public class BootRestoreService : HostBaseService, IBootRestoreServiceHost
   {
      /// <summary>
      /// Root of the file backups; each snapshot gets a subfolder named by its id, e.g. snapshot 7
      /// uses "...\Removed Startup Entries\7". BackupItem writes into it and DeleteRestoreSnapshot
      /// removes it.
      /// </summary>
      private readonly string _backupFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Dalrotia\Optimizer\", "Removed Startup Entries");
      /// <summary>
      /// Backing field for BootApplyService; null until that property is first read.
      /// </summary>
      private IBootApplyServiceHost _bootApplyService;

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

      /// <summary>
      /// Not injected like the other services: it is resolved from Container on first access, and
      /// the result is cached in _bootApplyService so later reads reuse the same instance.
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

      [Dependency]
      public StartupSearchHelper StartupSearchHelper { get; set; }

      /// <summary>
      /// Stores one item's change in an existing snapshot. Returns ERROR_INTERNAL when a field is
      /// null or the snapshot id is unknown, RESPONSE_ERROR when the database or the backup fails,
      /// and OK otherwise.
      /// </summary>
      public DefaultResponse AddItem(BootRestoreAddArgs args)
      {
         // Each of these values is written into the item row below, so a null in any of them
         // rejects the call before the database is touched.
         if (args.Item == null ||
            args.Item.TargetFile == null ||
            args.Item.TargetArgs == null ||
            args.Item.TargetIcon == null ||
            args.Item.SystemEntry == null ||
            args.Item.SystemPath == null ||
            args.Item.SystemRestore == null ||
            args.Item.UserName == null)
         {
            Log.Warning(LogModule.CoreHost, "BootRestoreService.AddItem: invalid args");
            return new DefaultResponse() { Response = EResponse.ERROR_INTERNAL };
         }

         // FindSnapshot returns null on a database failure and an empty result when no snapshot
         // has this id; the two cases map to different responses below.
         DatabaseBackendExecuteResults snapshot = FindSnapshot("BootRestoreSnapshots", BootRestoreSnapshotsTableColumn.Id.ToString(), args.SnapshotId);
         if (snapshot == null)
         {
            return new DefaultResponse() { Response = EResponse.RESPONSE_ERROR };
         }

         if (snapshot.Count == 0)
         {
            return new DefaultResponse() { Response = EResponse.ERROR_INTERNAL };
         }

         BootStoreItem itemData = args.Item;
         // Only items whose optimized state is Removed are backed up. itemData then refers to the
         // clone from BackupItem, whose SystemPath or SystemRestore names the backup location that
         // DoRestoreItem later reads.
         if (args.Item.OptimizedState == BootStoreItemState.Removed)
         {
            try
            {
               itemData = this.BackupItem(args.Item, args.SnapshotId);
            }
            catch (Exception ex)
            {
               // Any exception from BackupItem, including its own checks on kind and file name,
               // ends the call here before any row is written.
               Log.Error(LogModule.CoreHost, string.Format("Failed to backup {0} \"{1}\" for restoring, error = {2}", args.Item.Kind, args.Item.Title, ex.Message));
               return new DefaultResponse() { Response = EResponse.RESPONSE_ERROR };
            }
         }

         // Removes an earlier row for the same item in this snapshot. The match uses the
         // identifying columns but not NewState, PreviousState or SystemRestore, so adding the
         // item again with other states replaces its row instead of adding a second one.
         DatabaseService.Delete(
            "BootRestoreItems",
            new Dictionary<string, string>
            {
               { BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId.ToString() },
               { BootRestoreItemsTableColumn.Kind.ToString(), ((int)itemData.Kind).ToString("d") },
               { BootRestoreItemsTableColumn.TargetFile.ToString(), itemData.TargetFile },
               { BootRestoreItemsTableColumn.TargetArgs.ToString(), itemData.TargetArgs },
               { BootRestoreItemsTableColumn.TargetIcon.ToString(), itemData.TargetIcon },
               { BootRestoreItemsTableColumn.UserName.ToString(), itemData.UserName },
               { BootRestoreItemsTableColumn.SystemAttributes.ToString(), itemData.SystemAttributes.ToString() },
               { BootRestoreItemsTableColumn.SystemEntry.ToString(),  itemData.SystemEntry },
               { BootRestoreItemsTableColumn.SystemPath.ToString(), itemData.SystemPath },
               { BootRestoreItemsTableColumn.Title.ToString(), itemData.Title },
               { BootRestoreItemsTableColumn.InitiallyValid.ToString(), TableHelper.FromBool( itemData.InitiallyValid) }
           });

         // The full row records the change, with NewState taken from OptimizedState and
         // PreviousState from OriginalState.
         if (!DatabaseService.Insert(
            "BootRestoreItems",
            new Dictionary<string, string>
               {
                  { BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId.ToString() },
                  { BootRestoreItemsTableColumn.Kind.ToString(), ((int)itemData.Kind).ToString("d") },
                  { BootRestoreItemsTableColumn.TargetFile.ToString(), itemData.TargetFile },
                  { BootRestoreItemsTableColumn.TargetArgs.ToString(), itemData.TargetArgs },
                  { BootRestoreItemsTableColumn.TargetIcon.ToString(), itemData.TargetIcon },
                  { BootRestoreItemsTableColumn.UserName.ToString(), itemData.UserName },
                  { BootRestoreItemsTableColumn.NewState.ToString(), ((int)itemData.OptimizedState).ToString("d") },
                  { BootRestoreItemsTableColumn.PreviousState.ToString(), ((int)itemData.OriginalState).ToString("d") },
                  { BootRestoreItemsTableColumn.SystemAttributes.ToString(), itemData.SystemAttributes.ToString() },
                  { BootRestoreItemsTableColumn.SystemEntry.ToString(), itemData.SystemEntry },
                  { BootRestoreItemsTableColumn.SystemPath.ToString(), itemData.SystemPath },
                  { BootRestoreItemsTableColumn.SystemRestore.ToString(), itemData.SystemRestore },
                  { BootRestoreItemsTableColumn.Title.ToString(), itemData.Title },
                  { BootRestoreItemsTableColumn.InitiallyValid.ToString(), TableHelper.FromBool( itemData.InitiallyValid) }
               }))
         {
            Log.Error(LogModule.CoreHost, string.Format("Failed to insert item \"{0}\" into db", itemData.Title));
            return new DefaultResponse() { Response = EResponse.RESPONSE_ERROR };
         }

         // NewSnapshot creates snapshots with Restorable false. The first item added here switches
         // it to true, and later adds read true and skip the update.
         if (!TableHelper.ToBool(snapshot[0][BootRestoreSnapshotsTableColumn.Restorable.ToString()]))
         {
            Dictionary<string, string> snapshotUpdateMapping = new Dictionary<string, string>
            {
               { BootRestoreSnapshotsTableColumn.Restorable.ToString(), TableHelper.FromBool(true) }
            };

            Dictionary<string, string> snapshotUpdateCondition = new Dictionary<string, string>
            {
               { BootRestoreSnapshotsTableColumn.Id.ToString(), args.SnapshotId.ToString() }
            };

            if (!DatabaseService.Update("BootRestoreSnapshots", snapshotUpdateMapping, snapshotUpdateCondition))
            {
               Log.Error(LogModule.CoreHost, string.Format("could not update 'Restorable' property in 'BootRestoreSnapshotsTable'"));
               return new DefaultResponse() { Response = EResponse.RESPONSE_ERROR };
            }
         }

         return new DefaultResponse() { Response = EResponse.OK };
      }

      /// <summary>
      /// Returns every snapshot row, because the select is given an empty condition map; an empty
      /// table yields OK with an empty list.
      /// </summary>
      public BootRestoreGetSnapshotsResponse GetSnapshots()
      {
         DatabaseBackendExecuteResults snapshots = DatabaseService.Select("BootRestoreSnapshots", new Dictionary<string, string>());
         if (snapshots == null)
         {
            Log.Error(LogModule.CoreHost, "could not get snapshots from BootRestoreSnapshotsTable");
            return new BootRestoreGetSnapshotsResponse() { Response = EResponse.RESPONSE_ERROR };
         }

         var items = new List<BootRestoreSnapshot>();

         foreach (var item in snapshots)
         {
            items.Add(
               new BootRestoreSnapshot
               {
                  Id = TableHelper.ToInt(item[BootRestoreSnapshotsTableColumn.Id.ToString()]),
                  CreationTime = TableHelper.ToDateTime(item[BootRestoreSnapshotsTableColumn.CreationTime.ToString()]),
                  Restorable = TableHelper.ToBool(item[BootRestoreSnapshotsTableColumn.Restorable.ToString()]),
                  UserName = item[BootRestoreSnapshotsTableColumn.UserName.ToString()]
               });
         }

         return new BootRestoreGetSnapshotsResponse() { Response = EResponse.OK, Snapshots = items };
      }

      /// <summary>
      /// Unlike Restore, an unknown snapshot id gives OK with an empty Items list here, since
      /// FindSnapshot returns null only when the select itself fails.
      /// </summary>
      public BootRestoreGetSnapshotDetailsResponse GetSnapShotDetails(BootRestoreSnapshotArgs args)
      {
         DatabaseBackendExecuteResults items = FindSnapshot("BootRestoreItems", BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId);
         if (items == null)
         {
            return new BootRestoreGetSnapshotDetailsResponse { Response = EResponse.RESPONSE_ERROR };
         }

         return new BootRestoreGetSnapshotDetailsResponse
                   {
                      Response = EResponse.OK,
                      Items = items.Select(item =>
                      {
                         var bootStoreSimpleItem = item.ConvertToBoostStoreSimpleItem();
                         Log.Spam(LogModule.CoreHost, "Load snapshot item: " + bootStoreSimpleItem.Title + " " + bootStoreSimpleItem.OriginalState);
                         return bootStoreSimpleItem;
                      }).ToList()
                   };
      }

      /// <summary>
      /// Seeds a new snapshot with one row per item in the SystemStartup store. OriginalState is
      /// written into both NewState and PreviousState, so each seeded row records no change.
      /// </summary>
      protected void InsertDefaultSnapshotItems(long snapshotId)
      {
         var bootStoreItemsResponse = BootStoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.SystemStartup });
         // Failures in this method are only logged; NewSnapshot still returns OK with the new id.
         if (bootStoreItemsResponse == null || bootStoreItemsResponse.ItemIds == null)
         {
            Log.Warning(LogModule.CoreHost, "BootStoreService GetItems failed for snapshot: " + snapshotId);
            return;
         }

         // Ids the store cannot return are mapped to null and then filtered out, so the bulk
         // insert only sees rows for items that were found.
         var argsList = bootStoreItemsResponse.ItemIds.Select(id =>
         {
            var response = BootStoreService.GetItem(new BootStoreGetDeleteArgs { ItemId = id });
            if (response == null || response.Item == null)
            {
               Log.Warning(LogModule.CoreHost, "Item not found in store: " + id + " for snapshot: " + snapshotId);
               return null;
            }

            var item = response.Item;
            Log.Spam(LogModule.CoreHost, "Item to add: " + item.Title + " (" + item.OriginalState + ") for snapshot: " + snapshotId);

            return new Dictionary<string, string>
            {
               { BootRestoreItemsTableColumn.SnapshotId.ToString(), snapshotId.ToString() },
               { BootRestoreItemsTableColumn.Kind.ToString(), ((int)item.Kind).ToString("d") },
               { BootRestoreItemsTableColumn.TargetFile.ToString(), item.TargetFile },
               { BootRestoreItemsTableColumn.TargetArgs.ToString(), item.TargetArgs },
               { BootRestoreItemsTableColumn.TargetIcon.ToString(), item.TargetIcon },
               { BootRestoreItemsTableColumn.UserName.ToString(), item.UserName },
               { BootRestoreItemsTableColumn.NewState.ToString(), ((int)item.OriginalState).ToString("d") },
               { BootRestoreItemsTableColumn.PreviousState.ToString(), ((int)item.OriginalState).ToString("d") },
               { BootRestoreItemsTableColumn.SystemAttributes.ToString(), item.SystemAttributes.ToString() },
               { BootRestoreItemsTableColumn.SystemEntry.ToString(), item.SystemEntry },
               { BootRestoreItemsTableColumn.SystemPath.ToString(), item.SystemPath },
               { BootRestoreItemsTableColumn.SystemRestore.ToString(), item.SystemRestore },
               { BootRestoreItemsTableColumn.Title.ToString(), item.Title },
               { BootRestoreItemsTableColumn.InitiallyValid.ToString(), TableHelper.FromBool(item.InitiallyValid) }
            };
         }).Where(i => i != null).ToList();

         // A failed bulk insert is only logged; the snapshot row itself stays in place with no
         // seeded items.
         bool success = DatabaseService.BulkInsert("BootRestoreItems", argsList);
         if (!success)
         {
            Log.Warning(LogModule.CoreHost, "No new default items inserted for snapshot: " + snapshotId);
            return;
         }

         Log.Info(LogModule.CoreHost, "Added " + argsList.Count + " items for snapshot: " + snapshotId, false);
      }

      /// <summary>
      /// Creates the snapshot row, reads back its id and seeds it with the current startup items.
      /// The id is returned to the caller for the later AddItem and Restore calls.
      /// </summary>
      public BootRestoreNewSnapshotResponse NewSnapshot(BootRestoreNewSnapshotArgs args)
      {
         // This time is also the lookup key for the new row's id below, because Insert reports
         // only success or failure.
         DateTime date = DateTime.Now;

         // SessionId is set on the helper before GetUserName is called. The user name stored on
         // the snapshot is later turned back into a session id by RestoreSingleItem.
         UserModeHelperBackend.SessionId = args.SessionId;
         string username = UserModeHelperBackend.GetUserName();
         bool isSuccess = DatabaseService.Insert("BootRestoreSnapshots",
            new Dictionary<string, string>()
            {
               { BootRestoreSnapshotsTableColumn.CreationTime.ToString(), TableHelper.FromDateTime(date) },
               { BootRestoreSnapshotsTableColumn.Restorable.ToString(), TableHelper.FromBool(false) },
               { BootRestoreSnapshotsTableColumn.UserName.ToString(), username }
            });

         if (!isSuccess)
         {
            Log.Error(LogModule.CoreHost, "Could not insert a new snapshot into BootRestoreSnapshotsTable");
            return new BootRestoreNewSnapshotResponse() { Response = EResponse.RESPONSE_ERROR };
         }

         DatabaseBackendExecuteResults results = DatabaseService.Select(
            "BootRestoreSnapshots",
            new Dictionary<string, string> { { BootRestoreSnapshotsTableColumn.CreationTime.ToString(), TableHelper.FromDateTime(date) } });

         // Exactly one row must match. Two snapshots stored with the same time value give a count
         // of 2 and an error response, even after a successful insert.
         if (results == null || results.Count != 1)
         {
            Log.Error(LogModule.CoreHost, "Could not get id of new generated snapshot from BootRestoreSnapshotsTable");
            return new BootRestoreNewSnapshotResponse() { Response = EResponse.RESPONSE_ERROR };
         }

         int snapshotId = TableHelper.ToInt(results[0][BootRestoreSnapshotsTableColumn.Id.ToString()]);

         this.InsertDefaultSnapshotItems(snapshotId);

         return new BootRestoreNewSnapshotResponse() { Response = EResponse.OK, Id = snapshotId };
      }

      /// <summary>
      /// Shared by both tables: selects the rows whose given column equals the id. It returns null
      /// only on a database failure; an empty result is logged as a warning and still returned, so
      /// callers must check Count themselves.
      /// </summary>
      protected DatabaseBackendExecuteResults FindSnapshot(string tableName, string columnName, long snapShotId)
      {
         DatabaseBackendExecuteResults snapshots = DatabaseService.Select(tableName, new Dictionary<string, string> { { columnName, snapShotId.ToString() } });
         if (snapshots == null)
         {
            Log.Error(LogModule.CoreHost, "could not find snapshot from BootRestoreSnapshotsTable: " + snapShotId);
            Log.Error(LogModule.CoreHost, "Could not get restore items from BootRestoreItemsTable: " + snapShotId);
            return null;
         }

         if (snapshots.Count == 0)
         {
            Log.Warning(LogModule.CoreHost, "No item does match the given SnapshotId: " + snapShotId);
         }

         return snapshots;
      }

      /// <summary>
      /// Collects every item currently in the SystemOptimized store and skips ids whose lookup
      /// yields no item. Restore hands this list to RestoreSingleItem and then to
      /// DeleteItemFromBoostStore.
      /// </summary>
      protected List<BootStoreItem> GetOptimizedItems()
      {
         var optimizedItems = new List<BootStoreItem>();
         List<long> itemIds = this.BootStoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.SystemOptimized }).ItemIds;

         foreach (long itemId in itemIds)
         {
            BootStoreItem item = this.BootStoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.SystemOptimized, ItemId = itemId })
               .Item;
            if (item != null)
            {
               optimizedItems.Add(item);
            }
         }

         return optimizedItems;
      }

      /// <summary>
      /// Puts a backed-up system object back. Registry kinds write a string value named Title under
      /// SystemPath holding target plus args. File kinds move the file from SystemRestore to
      /// SystemPath, and services move the key from SystemRestore to SystemPath\SystemEntry. A
      /// failed backend call breaks out to the shared error log; unsupported kinds return false at
      /// once.
      /// </summary>
      private bool DoRestoreItem(BootStoreItem item)
      {
         switch (item.Kind)
         {
            case BootStoreItemKind.RegistryPerUser:
            case BootStoreItemKind.Registry:
               // Only the lowest bit of SystemAttributes is passed on as makeSystemProtected, e.g.
               // 3 & 1 = 1 gives true and 2 & 1 = 0 gives false.
               bool makeSystemProtected = (item.SystemAttributes & 1) > 0;
               if (this.RegistryBackend.SetValue(item.SystemPath, item.Title, FileUtils.CombineTargetAndArgs(item.TargetFile, item.TargetArgs), RegistryValueKind.String, makeSystemProtected))
               {
                  return true;
               }

               break;
            case BootStoreItemKind.FilePerUser:
            case BootStoreItemKind.File:
               if (this.FileSystemBackend.MoveFile(item.SystemRestore, item.SystemPath, true))
               {
                  return true;
               }

               break;
            case BootStoreItemKind.Service:
               // This is the reverse of the MoveKey in BackupItem: the source is the backup key
               // stored in SystemRestore and the target is the original service key path.
               if (this.RegistryBackend.MoveKey(item.SystemRestore, false, Path.Combine(item.SystemPath, item.SystemEntry), true, false))
               {
                  return true;
               }

               break;
            default:
               Log.Error(LogModule.CoreHost, string.Format("BootStoreItem.Kind: {0} is not supported by BootRestoreService", item.Kind));
               return false;
         }

         Log.Error(LogModule.CoreHost, string.Format("Failed to restore {0} \"{1}\"", item.Kind, item.Title));
         return false;
      }

      /// <summary> Help Function that restores a single item. </summary>
      /// <param name="item"> Item to restore. </param>
      /// <param name="optimizedItems"> The optimized Items. </param>
      /// <param name="snapshot"> The snapshot. </param>
      /// <returns> True on success. </returns>
      protected bool RestoreSingleItem(BootStoreItem item, List<BootStoreItem> optimizedItems, BootRestoreSnapshot snapshot)
      {
         // OriginalState is treated as the item's current state and OptimizedState as the state to
         // reach; the apply service does the actual change.
         Log.Info(LogModule.CoreHost, string.Format("Restoring item {0}, from {1} to {2}", item.Title, item.OriginalState, item.OptimizedState), false);

         // Nothing to change, so the item counts as restored.
         if (item.OptimizedState == item.OriginalState)
         {
            Log.Spam(LogModule.CoreHost, string.Format("Ignored to restore unchanged item \"{0}\"", item.Title));
            return true;
         }

         // An item that fails IsValidItem is skipped but still counts as success, and only if it
         // was valid when recorded; an item recorded as initially invalid goes on to be restored.
         if (!this.IsValidItem(item) && item.InitiallyValid)
         {
            Log.Warning(LogModule.CoreHost, string.Format("Invalid item cannot be restored \"{0}\"", item.Title));
            return true;
         }

         // A removed item is first recreated by DoRestoreItem and its state becomes Enabled in
         // memory. For example, Removed to Enabled ends at the early return, while Removed to
         // Disabled continues below as Enabled to Disabled.
         if (item.OriginalState == BootStoreItemState.Removed)
         {
            if (this.DoRestoreItem(item))
            {
               Log.Info(LogModule.CoreHost, string.Format("Removed item \"{0}\" restored to Enabled", item.Title), false);
               item.OriginalState = BootStoreItemState.Enabled;
               if (item.OptimizedState == item.OriginalState)
               {
                  return true; // back as it was: nothing is left to change
               }
            }
            else
            {
               Log.Error(LogModule.CoreHost, string.Format("Failed to restore removed item \"{0}\"", item.Title));
               return false;
            }
         }

         Log.Info(LogModule.CoreHost, string.Format("Optimizing item {0}, from {1} to {2}", item.Title, item.OriginalState, item.OptimizedState), false);

         // The session id is looked up from the user name stored on the snapshot row, not from the
         // current caller.
         DefaultResponse response =
            this.BootApplyService.OptimizeItem(new BootApplyOptimizeItemArgs { SessionId = UserModeHelper.GetSessionIdByUsername(snapshot.UserName), Item = item });

         if (response.Response != EResponse.OK)
         {
            Log.Error(LogModule.CoreHost, string.Format("Failed to restore changed item \"{0}\"", item.Title));
            return false;
         }

         // The first entry of optimizedItems with the same Key takes over the restored states;
         // entries without a match are left as they are.
         BootStoreItem optimizedItem = optimizedItems.FirstOrDefault(entry => entry.Key == item.Key);
         if (optimizedItem != null)
         {
            optimizedItem.OptimizedState = item.OptimizedState;
            optimizedItem.OriginalState = item.OriginalState;
         }

         return true;
      }

      /// <summary>
      /// Checks that the item's target still exists. For registry kinds it checks the file from
      /// TargetFile, for file kinds it asks StartupSearchHelper, and for services it takes the
      /// command target from the service's image path and validates that. Unsupported kinds log an
      /// error and count as invalid.
      /// </summary>
      private bool IsValidItem(BootStoreItem item)
      {
         switch (item.Kind)
         {
            case BootStoreItemKind.RegistryPerUser:
            case BootStoreItemKind.Registry:
               if (!this.FileSystemBackend.FileExistsEnv(item.TargetFile, true))
               {
                  return false;
               }

               break;
            case BootStoreItemKind.FilePerUser:
            case BootStoreItemKind.File:
               if (!this.StartupSearchHelper.FileIsValidItem(item.TargetFile))
               {
                  return false;
               }

               break;
            case BootStoreItemKind.Service:
               string cmdTarget = FileUtils.GetCmdTarget(this.StartupSearchHelper.ServiceGetImagePath(item.SystemEntry, true));
               if (!this.StartupSearchHelper.ServiceIsValidItem(cmdTarget))
               {
                  return false;
               }

               break;
            default:
               Log.Error(LogModule.CoreHost, string.Format("BootStoreItem.Kind: {0} is not supported by BootRestoreService", item.Kind));
               return false;
         }

         return true;
      }

      /// <summary> Help Function that delete an item from boostStore. </summary>
      /// <param name="optimizedItems"> List of optimized Items. Items that should be deleted. </param>
      /// <returns> True on success. </returns>
      protected bool DeleteItemFromBoostStore(List<BootStoreItem> optimizedItems)
      {
         bool success = true;
         int timeout = 1000;
         // Retries BeginUpdate every 50 ms for about 1000 ms, which is 20 more tries after the
         // first. If the lock never succeeds, nothing is deleted, EndUpdate is not called and
         // success is false.
         bool locked = this.BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.SystemOptimized }).Response == EResponse.OK;

         while (!locked && timeout > 0)
         {
            Thread.Sleep(50);
            timeout -= 50;
            locked = this.BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.SystemOptimized }).Response == EResponse.OK;
         }

         if (!locked)
         {
            Log.Warning(LogModule.CoreHost, "Locking BootStore for deleting BootStoreItem timed out");
            success = false;
         }
         else
         {

         // Deletion uses only each item's Id; the states copied in by RestoreSingleItem are not
         // read here.
         foreach (BootStoreItem item in optimizedItems)
         {
            DefaultResponse deleteResponse =
               this.BootStoreService.DeleteItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.SystemOptimized, ItemId = item.Id });
            if (deleteResponse.Response != EResponse.OK)
            {
               Log.Error(LogModule.CoreHost, string.Format("Failed to update optimized item \"{0}\", id {1} from db after restoring", item.Title, item.Id));
               success = false;
            }
         }
            // Runs once after the whole loop and only on the path where BeginUpdate succeeded; its
            // response is not checked.
            this.BootStoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.SystemOptimized });
         }
         return success;
      }

      /// <summary>
      /// Restore all items of a snapshot.
      /// </summary>
      /// <param name="args">The args.</param>
      /// <returns>A response other than OK if failed.</returns>
      public DefaultResponse Restore(BootRestoreSnapshotArgs args)
      {
         Log.Info(LogModule.CoreHost, "Restore snapshot " + args.SnapshotId, false);
         var response = new DefaultResponse { Response = EResponse.OK };

         // Handling special snapshot id in order to clear
         // The built-in ScheduledStartup-Service
         if (args.SnapshotId == -1)
         {
            this.ScheduledStartupBackend.Clear();
            return response;
         }

         // An unknown id and a database failure both lead to ERROR_INTERNAL here.
         DatabaseBackendExecuteResults snapshots = this.FindSnapshot("BootRestoreSnapshots", BootRestoreSnapshotsTableColumn.Id.ToString(), args.SnapshotId);
         if (snapshots == null || snapshots.Count == 0)
         {
            return new DefaultResponse { Response = EResponse.ERROR_INTERNAL };
         }

         // Of these fields, only UserName is read later, by RestoreSingleItem to find the session.
         var snapshot = new BootRestoreSnapshot
         {
            Id = TableHelper.ToInt(snapshots[0][BootRestoreSnapshotsTableColumn.Id.ToString()]),
            CreationTime =
               TableHelper.ToDateTime(snapshots[0][BootRestoreSnapshotsTableColumn.CreationTime.ToString()]),
            Restorable =
               TableHelper.ToBool(snapshots[0][BootRestoreSnapshotsTableColumn.Restorable.ToString()]),
            UserName = snapshots[0][BootRestoreSnapshotsTableColumn.UserName.ToString()]
         };

         var items = this.FindSnapshot("BootRestoreItems", BootRestoreItemsTableColumn.SnapshotId.ToString(), args.SnapshotId);
         if (items == null)
         {
            return new DefaultResponse { Response = EResponse.RESPONSE_ERROR }; // db error
         }

         if (items.Count == 0)
         {
            // a snapshot is only created if there are items to change,
            // so not finding items for a snapshot indicates data consistency error
            return new DefaultResponse { Response = EResponse.ERROR_INTERNAL };
         }

         // Read once before the loop, so every RestoreSingleItem call updates the same list
         // objects.
         List<BootStoreItem> optimizedItems = this.GetOptimizedItems();

         foreach (var rawItem in items)
         {
            BootStoreItem item = BootStoreItemExtension.ConvertToBootStoreItem(rawItem);

            if (!this.RestoreSingleItem(item, optimizedItems, snapshot))
            {
               response.Response = EResponse.RESPONSE_ERROR;
            }
         }

         // Runs even when some items failed. It deletes every item read from SystemOptimized,
         // whether or not that item belongs to this snapshot.
         bool ret = this.DeleteItemFromBoostStore(optimizedItems);
         if (!ret)
         {
            response.Response = EResponse.RESPONSE_ERROR;
         }

         // The snapshot rows and backup folder are removed only when everything above succeeded,
         // so after a failure they remain for another Restore call.
         if (response.Response == EResponse.OK && !DeleteRestoreSnapshot(args.SnapshotId))
         {
            response.Response = EResponse.RESPONSE_ERROR;
         }
         return response;
      }

      /// <summary>
      /// Deletes the restore snapshot and all content from snapshot.
      /// </summary>
      /// <param name="snapshotId">The snapshot identifier.</param>
      /// <returns>False if no full success.</returns>
      private bool DeleteRestoreSnapshot(
         long snapshotId)
      {
         if (!DeleteSnapshotAndEntries(snapshotId))
         {
            Log.Error(LogModule.CoreHost, "Could not delete boot restore snapshots and entries from db");
            return false;
         }

         // This is the same per-snapshot folder that BackupItem fills for file items.
         string snapshotPath = Path.Combine(this._backupFilesPath, snapshotId.ToString());
         this.FileSystemBackend.DeleteDirectory(snapshotPath);

         return true;
      }

      /// <summary>
      /// Deletes the snapshot and entries.
      /// </summary>
      /// <param name="snapshotId">The snapshot identifier.</param>
      /// <returns>
      /// False if no success.
      /// </returns>
      private bool DeleteSnapshotAndEntries(long snapshotId)
      {
         bool snapshotTableSuccess = DatabaseService.Delete(
            "BootRestoreSnapshots",
            new Dictionary<string, string> { { BootRestoreSnapshotsTableColumn.Id.ToString(), snapshotId.ToString() } });

         bool itemTableSuccess = DatabaseService.Delete(
            "BootRestoreItems",
            new Dictionary<string, string> { { BootRestoreItemsTableColumn.SnapshotId.ToString(), snapshotId.ToString() } });

         return snapshotTableSuccess && itemTableSuccess;
      }

      /// <summary>
      /// Returns a clone of item that points at the backup location and leaves the passed item
      /// unchanged. It throws on any failure, which AddItem turns into RESPONSE_ERROR.
      /// </summary>
      private BootStoreItem BackupItem(BootStoreItem item, long snapshotId)
      {
         BootStoreItem backup = item.Clone();

         var startupHelper = Container.Resolve<StartupChangeHelper>();

         switch (item.Kind)
         {
            case BootStoreItemKind.Registry:
               // Registry items copy nothing; only SystemPath is set to the helper's run key path,
               // which DoRestoreItem later writes the value under.
               backup.SystemPath = startupHelper.LocalMachineRun;
               break;
            case BootStoreItemKind.RegistryPerUser:
               backup.SystemPath = startupHelper.CurrentUserRun;
               break;
            case BootStoreItemKind.FilePerUser:
            case BootStoreItemKind.File:
               string backupFilePath = Path.Combine(this._backupFilesPath, snapshotId.ToString());
               // The folder is created by the first file backup made for this snapshot.
               if (!this.FileSystemBackend.DirectoryExists(backupFilePath))
               {
                  this.FileSystemBackend.ForceDirectories(backupFilePath);
               }

               string backupTargetFile = Path.Combine(backupFilePath, backup.SystemEntry);
               // This rejects entry names that leave the folder. For example, "..\x.lnk" resolves
               // to the parent folder, and a rooted SystemEntry makes Path.Combine return that
               // path unchanged; both fail the check.
               if (!IsInsideFolder(backupFilePath, backupTargetFile))
               {
                  throw new Exception("invalid file name for startup item backup");
               }

               // The file is copied, not moved, from SystemRestore when that is set and from
               // SystemPath otherwise.
               string sourceFile = string.IsNullOrEmpty(item.SystemRestore) ? item.SystemPath : item.SystemRestore;
               if (this.FileSystemBackend.CopyFile(sourceFile, backupTargetFile, true))
               {
                  backup.SystemRestore = backupTargetFile;
               }
               else
               {
                  throw new Exception("can't backup file startup item");
               }

               break;
            case BootStoreItemKind.Service:
               // The service key is moved, not copied, under a backup key named by SystemEntry.
               // SystemRestore records that location so DoRestoreItem can move it back.
               if (this.RegistryBackend.MoveKey(Path.Combine(item.SystemPath, item.SystemEntry), true, Path.Combine(@"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Optimizer\BootRestore\Services", item.SystemEntry), false, true))
               {
                  backup.SystemRestore = Path.Combine(@"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Optimizer\BootRestore\Services", item.SystemEntry);
               }
               else
               {
                  throw new Exception("can't backup service registry key");
               }

               break;
            default:
               throw new Exception(string.Format("BootStoreItem.Kind: {0} is not supported by BootRestoreService", item.Kind));
         }

         return backup;
      }

      /// <summary>
      /// Trailing separators are trimmed and then exactly one is added, so "C:\a\b" matches
      /// "C:\a\b\x" but not "C:\a\bc\x" nor the folder itself. The comparison ignores case.
      /// </summary>
      private static bool IsInsideFolder(string folder, string path)
      {
         string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
         return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
      }
   }
}
