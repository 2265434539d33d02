/*
 * Stores boot entries for two locations, Offline and Online, as rows of the BootStoreItems table;
 * every query, update and delete filters on the Store column, and every insert sets it from the
 * location. Two mapping methods convert between BootStoreItem objects and column-name-to-string
 * rows, storing enums as integer text and booleans through TableHelper. Writers bracket a batch
 * with BeginUpdate and EndUpdate: BeginUpdate takes the location's one-slot semaphore without
 * waiting and records whether adds should be queued, AddItem then either queues into a shared
 * pending list or inserts at once, and EndUpdate releases the semaphore and, if queuing was
 * requested, bulk-inserts that location's queued rows. All public methods except BeginUpdate catch
 * exceptions, log them and report Fail in their response instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Items are read from the database on every call; the only items held in memory are the queued
    /// adds in the pending list, and the lock, flag and pending-list fields hold the batch state
    /// shared by BeginUpdate, AddItem, EndUpdate and CommitPendingItems.
    /// </summary>
    public class HostBootStoreService : HostBaseService, IBootStoreServiceHost
    {
        /// <summary>
        /// Set by Unity through property injection, so it is null until the container has built the
        /// object; every public method except BeginUpdate and EndUpdate calls it directly.
        /// </summary>
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary>
        /// One SemaphoreSlim per location with initial and maximum count one, so at most one update
        /// session per location is open at a time, and the two locations never block each other. A
        /// location missing from this dictionary makes the indexer throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<BootStoreLocation, SemaphoreSlim> _storeLocks = new Dictionary<BootStoreLocation, SemaphoreSlim>
        {
            {BootStoreLocation.Offline, new SemaphoreSlim(1, 1)},
            {BootStoreLocation.Online, new SemaphoreSlim(1, 1)}
        };

        /// <summary>
        /// Adds queued while their location's commit flag is set. Each entry keeps its own
        /// location, so EndUpdate on one location writes only the rows of that location.
        /// </summary>
        private readonly List<BootStoreAddUpdateArgs> _commitPendingItemsAdd = new List<BootStoreAddUpdateArgs>();

        /// <summary>
        /// Per-location switch read by AddItem: true from a BeginUpdate that asked for
        /// commit-on-end until the matching EndUpdate, false otherwise.
        /// </summary>
        private readonly Dictionary<BootStoreLocation, bool> _commitOnEndUpdate = new Dictionary<BootStoreLocation, bool>
        {
            {BootStoreLocation.Offline, false},
            {BootStoreLocation.Online, false}
        };

        #region Mapping

        /// <summary>
        /// Builds the row written by AddItem, UpdateItem and CommitPendingItems. Id is left out, so
        /// neither inserts nor updates write it, and the Store column comes from the location
        /// argument, not from the item. Enums become their integer text, e.g. a location whose
        /// value is 1 is stored as "1".
        /// </summary>
        private DatabaseBackendExecuteResultItem BootItemToDbItem(BootStoreLocation location, BootStoreItem item)
        {
            var result = new DatabaseBackendExecuteResultItem
            {
                {BootStoreItemsTableColumn.Kind.ToString(), ((int) item.Kind).ToString()},
                {BootStoreItemsTableColumn.Store.ToString(), ((int) location).ToString()},
                {BootStoreItemsTableColumn.Title.ToString(), item.Title},
                {BootStoreItemsTableColumn.Publisher.ToString(), item.Publisher},
                {BootStoreItemsTableColumn.IsNew.ToString(), TableHelper.FromBool(item.IsNew)},
                {BootStoreItemsTableColumn.IsSystem.ToString(), TableHelper.FromBool(item.IsSystem)},
                {BootStoreItemsTableColumn.IsValid.ToString(), TableHelper.FromBool(item.IsValid)},
                {BootStoreItemsTableColumn.OriginalState.ToString(), ((int) item.OriginalState).ToString()},
                {BootStoreItemsTableColumn.OptimizedState.ToString(), ((int) item.OptimizedState).ToString()},
                {BootStoreItemsTableColumn.UserName.ToString(), item.UserName},
                {BootStoreItemsTableColumn.TargetFile.ToString(), item.TargetFile},
                {BootStoreItemsTableColumn.TargetIcon.ToString(), item.TargetIcon},
                {BootStoreItemsTableColumn.TargetArgs.ToString(), item.TargetArgs},
                {BootStoreItemsTableColumn.SystemEntry.ToString(), item.SystemEntry},
                {BootStoreItemsTableColumn.SystemPath.ToString(), item.SystemPath},
                {BootStoreItemsTableColumn.SystemRestore.ToString(), item.SystemRestore},
                {BootStoreItemsTableColumn.SystemAttributes.ToString(), item.SystemAttributes.ToString()},
                {BootStoreItemsTableColumn.Key.ToString(), item.Key},
                {BootStoreItemsTableColumn.IsChanged.ToString(), TableHelper.FromBool(item.IsChanged)},
                {BootStoreItemsTableColumn.IsChecked.ToString(), TableHelper.FromBool(item.IsChecked)},
                {BootStoreItemsTableColumn.InitiallyValid.ToString(), TableHelper.FromBool(item.InitiallyValid)},
                {BootStoreItemsTableColumn.Description.ToString(), item.Description}
            };
            return result;
        }

        /// <summary>
        /// Reverse of BootItemToDbItem for one selected row; unlike it, this also reads Id. Enum
        /// columns are cast back from their stored integers, and booleans and numbers are parsed
        /// through TableHelper.
        /// </summary>
        private BootStoreItem DbItemToBootItem(DatabaseBackendExecuteResultItem item)
        {
            return new BootStoreItem
            {
                Id = TableHelper.ToLong(item[BootStoreItemsTableColumn.Id.ToString()]),
                Kind = (BootStoreItemKind) TableHelper.ToInt(item[BootStoreItemsTableColumn.Kind.ToString()]),
                Title = item[BootStoreItemsTableColumn.Title.ToString()],
                Publisher = item[BootStoreItemsTableColumn.Publisher.ToString()],
                IsNew = TableHelper.ToBool(item[BootStoreItemsTableColumn.IsNew.ToString()]),
                IsSystem = TableHelper.ToBool(item[BootStoreItemsTableColumn.IsSystem.ToString()]),
                IsValid = TableHelper.ToBool(item[BootStoreItemsTableColumn.IsValid.ToString()]),
                OriginalState =
                    (BootStoreItemState) TableHelper.ToInt(item[BootStoreItemsTableColumn.OriginalState.ToString()]),
                OptimizedState =
                    (BootStoreItemState) TableHelper.ToInt(item[BootStoreItemsTableColumn.OptimizedState.ToString()]),
                UserName = item[BootStoreItemsTableColumn.UserName.ToString()],
                TargetFile = item[BootStoreItemsTableColumn.TargetFile.ToString()],
                TargetIcon = item[BootStoreItemsTableColumn.TargetIcon.ToString()],
                TargetArgs = item[BootStoreItemsTableColumn.TargetArgs.ToString()],
                SystemEntry = item[BootStoreItemsTableColumn.SystemEntry.ToString()],
                SystemPath = item[BootStoreItemsTableColumn.SystemPath.ToString()],
                SystemRestore = item[BootStoreItemsTableColumn.SystemRestore.ToString()],
                SystemAttributes = TableHelper.ToInt(item[BootStoreItemsTableColumn.SystemAttributes.ToString()]),
                IsChanged = TableHelper.ToBool(item[BootStoreItemsTableColumn.IsChanged.ToString()]),
                IsChecked = TableHelper.ToBool(item[BootStoreItemsTableColumn.IsChecked.ToString()]),
                InitiallyValid = TableHelper.ToBool(item[BootStoreItemsTableColumn.InitiallyValid.ToString()]),
                Description = item[BootStoreItemsTableColumn.Description.ToString()]
            };
        }

        #endregion

        /// <summary>
        /// Returns only the Ids of the location's rows; the item fields are read through GetItem. A
        /// null or empty result still counts as Success with an empty list, whereas an exception
        /// gives Fail with ItemIds left unset.
        /// </summary>
        public BootStoreGetItemsResponse GetItems(BootStoreGetClearItemsArgs args)
        {
            try
            {
                var dbResults = DatabaseService.Select("BootStoreItems", new Dictionary<string, string>
                {
                    { BootStoreItemsTableColumn.Store.ToString(), ((int) args.Location).ToString() }
                });

                if (dbResults != null && dbResults.Any())
                {
                    Log.Verbose(LogModule.CoreHost, "BootStore getting items found");

                    return new BootStoreGetItemsResponse
                    {
                        Response = EResponse.Success, 
                        Location = args.Location, 
                        ItemIds = dbResults
                            .Select(item => TableHelper.ToLong(item[BootStoreItemsTableColumn.Id.ToString()]))
                            .ToList()
                    };
                }

                Log.Verbose(LogModule.CoreHost, "BootStore getting items none");
                
                return new BootStoreGetItemsResponse
                {
                    Response = EResponse.Success,
                    Location = args.Location,
                    ItemIds = new List<long>()
                };
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.CoreHost, "BootStore GetItems error: " + ex.Message);
            }

            // Reached only after an exception, since both other paths return inside the try.
            return new BootStoreGetItemsResponse {Response = EResponse.Fail, Location = args.Location};
        }

        public BootStoreItemResponse GetItem(BootStoreGetDeleteArgs args)
        {
            try
            {
                // Matches on Id and Store together, so an Id that belongs to the other location is
                // not found.
                var dbResults = DatabaseService.Select("BootStoreItems", new Dictionary<string, string>
                {
                    { BootStoreItemsTableColumn.Id.ToString(),  args.ItemId.ToString() },
                    { BootStoreItemsTableColumn.Store.ToString(), ((int) args.Location).ToString() }
                });

                if (dbResults != null && dbResults.Any())
                {
                    Log.Spam(LogModule.CoreHost, "BootStore getting item success");

                    // If more than one row matched, only the first is mapped.
                    return new BootStoreItemResponse
                    {
                        Response = EResponse.Success, 
                        Item = DbItemToBootItem(dbResults.First()),
                        Location = args.Location
                    };
                }

                Log.Verbose(LogModule.CoreHost, "BootStore getting item failure");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.CoreHost, "BootStore GetItem error: " + ex.Message);
            }

            // Reached both when no row matched and after an exception; Item is null in either
            // case.
            return new BootStoreItemResponse {Response = EResponse.Fail, Item = null, Location = args.Location};
        }

        /// <summary>
        /// Wait(0) tries the lock without blocking: if another session already holds this location,
        /// the call returns Fail at once instead of waiting. A successful call must be paired with
        /// EndUpdate on the same location, the only place the semaphore is released. There is no
        /// try here, so an unknown location throws to the caller.
        /// </summary>
        public DefaultResponse BeginUpdate(BootStoreBeginEndUpdateArgs args)
        {
            if (_storeLocks[args.Location].Wait(0))
            {
                Log.Verbose(LogModule.CoreHost, $"BootStore lock success: {args.Location} ({args.CommitOnEndUpdate})");

                // Each location keeps its own commit flag, so a batch begun on one location does
                // not decide whether AddItem on the other queues or inserts immediately.
                _commitOnEndUpdate[args.Location] = args.CommitOnEndUpdate;
                return new DefaultResponse {Response = EResponse.Success};
            }

            Log.Verbose(LogModule.CoreHost, "BootStore lock failure: " + args.Location);
            return new DefaultResponse {Response = EResponse.Fail};
        }

        /// <summary>
        /// Called only from EndUpdate, after the lock is released and the flag reset. Example: with
        /// two Offline items and one Online item queued, committing Offline bulk-inserts the two
        /// Offline rows and leaves the Online one queued.
        /// </summary>
        private void CommitPendingItems(BootStoreLocation location)
        {
            // When nothing is queued for the location, this returns without touching the
            // database, so an empty update session costs no write.
            var pendingItems = _commitPendingItemsAdd.Where(a => a.Location == location).ToList();
            if (!pendingItems.Any()) return;
            
            Log.Verbose(LogModule.CoreHost, "BootStore unlock committing items");

            // Rows are built from each entry's own Location, which equals the filtered location,
            // and each row is cast to Dictionary<string, string> to form the list handed to
            // BulkInsert.
            var success = DatabaseService.BulkInsert("BootStoreItems",
                pendingItems.Select(a => BootItemToDbItem(a.Location, a.Item)).ToList()
                    .Cast<Dictionary<string, string>>().ToList()
            );
            // The location's queue is emptied whatever BulkInsert returns; a failure is reported
            // by EndUpdate.
            _commitPendingItemsAdd.RemoveAll(a => a.Location == location);

            Log.Verbose(LogModule.CoreHost, success ? "BootStore unlock committing items success": "BootStore unlock committing items failure");
            // The exception reaches EndUpdate's catch, which turns it into a Fail response; by
            // then the semaphore is already released, so the location can be locked again.
            if (!success)
                throw new InvalidOperationException("BootStore committing items failed");
        }

        public DefaultResponse EndUpdate(BootStoreBeginEndUpdateArgs args)
        {
            try
            {
                // Release returns the count from before the release. With a maximum of one it can
                // succeed only from zero, so this branch runs whenever Release returns; an
                // EndUpdate without a held lock makes Release throw SemaphoreFullException, which
                // the catch below reports as Fail.
                if (_storeLocks[args.Location].Release() == 0)
                {
                    // Resetting the location's flag makes later AddItem calls for it go straight
                    // to the database until the next BeginUpdate asks to commit again; the items
                    // it queued are written now.
                    var commit = _commitOnEndUpdate[args.Location];
                    _commitOnEndUpdate[args.Location] = false;
                    if (commit)
                        CommitPendingItems(args.Location);
                }

                // Reached also when commit was false, so an update session that only locked
                // reports Success here.
                Log.Verbose(LogModule.CoreHost, "BootStore unlock success: " + args.Location);
                return new DefaultResponse {Response = EResponse.Success};
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.CoreHost, "BootStore EndUpdate error: " + ex.Message);
            }

            Log.Verbose(LogModule.CoreHost, "BootStore unlock failure: " + args.Location);
            // Reached only after an exception, from Release, the dictionaries or
            // CommitPendingItems.
            return new DefaultResponse {Response = EResponse.Fail};
        }

        /// <summary>
        /// Does not take the location's semaphore; it only reads the commit flag, so queuing
        /// happens only while a BeginUpdate with CommitOnEndUpdate set is open for that location. A
        /// queued add reports Success before anything is written; a later bulk-insert failure
        /// appears only as Fail from EndUpdate.
        /// </summary>
        public DefaultResponse AddItem(BootStoreAddUpdateArgs args)
        {
            try
            {
                // add item to pending list
                if (_commitOnEndUpdate.TryGetValue(args.Location, out var commitOnEndUpdate) && commitOnEndUpdate)
                {
                    // The args object itself is stored, so its Item is turned into a row only at
                    // commit time, with whatever values it holds then.
                    _commitPendingItemsAdd.Add(args);
                    Log.Verbose(LogModule.CoreHost, "BootStore adding pending item success");
                    return new DefaultResponse { Response = EResponse.Success };
                }

                // add item immediately
                if (DatabaseService.Insert("BootStoreItems", BootItemToDbItem(args.Location, args.Item)))
                {
                    Log.Verbose(LogModule.CoreHost, "BootStore adding item success");
                    return new DefaultResponse {Response = EResponse.Success};
                }

                Log.Verbose(LogModule.CoreHost, "BootStore adding item failure");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.CoreHost, "BootStore AddItem error: " + ex.Message);
            }

            // Reached when Insert returned false or threw.
            return new DefaultResponse {Response = EResponse.Fail};
        }

        /// <summary>
        /// Matches the row by the item's Id and the location and overwrites every mapped column; Id
        /// is not among the mapped values, so it stays as it is. Only rows already in the database
        /// can match; items still in the pending list are not touched.
        /// </summary>
        public DefaultResponse UpdateItem(BootStoreAddUpdateArgs args)
        {
            try
            {
                var success = DatabaseService.Update("BootStoreItems", BootItemToDbItem(args.Location, args.Item),
                    new Dictionary<string, string>
                    {
                        {BootStoreItemsTableColumn.Id.ToString(), args.Item.Id.ToString()},
                        {BootStoreItemsTableColumn.Store.ToString(), ((int) args.Location).ToString()}
                    });

                if (success)
                {
                    Log.Verbose(LogModule.CoreHost, "BootStore updating item success");
                    return new DefaultResponse {Response = EResponse.Success};
                }

                Log.Verbose(LogModule.CoreHost, "BootStore updating item failure");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.CoreHost, "BootStore UpdateItem error: " + ex.Message);
            }

            // Reached when no update succeeded or an exception was thrown.
            return new DefaultResponse {Response = EResponse.Fail};
        }

        /// <summary>
        /// Deletes by Id and Store together, so the same Id in the other location is left alone;
        /// Fail when Delete returns false.
        /// </summary>
        public DefaultResponse DeleteItem(BootStoreGetDeleteArgs args)
        {
            try
            {
                var success = DatabaseService.Delete("BootStoreItems", new Dictionary<string, string>
                    {
                        {BootStoreItemsTableColumn.Id.ToString(), args.ItemId.ToString()},
                        {BootStoreItemsTableColumn.Store.ToString(), ((int) args.Location).ToString()}
                    });

                if (success)
                {
                    Log.Verbose(LogModule.CoreHost, "BootStore deleting item success");
                    return new DefaultResponse {Response = EResponse.Success};
                }

                Log.Verbose(LogModule.CoreHost, "BootStore deleting item failure");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.CoreHost, "BootStore DeleteItem error: " + ex.Message);
            }

            return new DefaultResponse {Response = EResponse.Fail};
        }

        public DefaultResponse ClearItems(BootStoreGetClearItemsArgs args)
        {
            try
            {
                // Delete's return value is ignored, so the call reports Success whenever no
                // exception is thrown, including when the location had no rows. The pending list
                // is left as it is.
                DatabaseService.Delete("BootStoreItems", new Dictionary<string, string>
                {
                    {
                        BootStoreItemsTableColumn.Store.ToString(), ((int) args.Location).ToString()
                    }
                });
                Log.Verbose(LogModule.CoreHost, "BootStore clearing items success");
                return new DefaultResponse {Response = EResponse.Success};
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.CoreHost, "BootStore ClearItems error: " + ex.Message);
            }

            return new DefaultResponse {Response = EResponse.Fail};
        }

        /// <summary>
        /// Looks up by the Key column within the location and returns the Id of the first matching
        /// row.
        /// </summary>
        public BootStoreGetItemIdForKeyResponse GetItemIdForKey(BootStoreGetItemForIdArgs args)
        {
            try
            {
                var dbResults = DatabaseService.Select("BootStoreItems", new Dictionary<string, string>
                {
                    {BootStoreItemsTableColumn.Key.ToString(), args.ItemKey},
                    {BootStoreItemsTableColumn.Store.ToString(), ((int) args.Location).ToString()}
                });

                if (dbResults != null && dbResults.Any())
                {
                    Log.Verbose(LogModule.CoreHost, "BootStore getting item id for key success");

                    return new BootStoreGetItemIdForKeyResponse
                    {
                        Response = EResponse.Success,
                        ItemId = TableHelper.ToLong(dbResults.First()[BootStoreItemsTableColumn.Id.ToString()]),
                        Location = args.Location
                    };
                }

                Log.Verbose(LogModule.CoreHost, "BootStore getting item id for key failure");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.CoreHost, "BootStore GetItemIdForKey error: " + ex.Message);
            }

            // ItemId -1, together with Fail, marks both a missing key and an exception.
            return new BootStoreGetItemIdForKeyResponse
            {
                Response = EResponse.Fail,
                ItemId = -1,
                Location = args.Location
            };
        }
    }
}
