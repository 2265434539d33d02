/*
 * Stores boot entries in the BootStoreItems table, each row tagged with a System or User location,
 * and converts between BootStoreItem objects and string-keyed rows in both directions. Reads,
 * updates and deletes go straight to DatabaseService, filtered by Id, Key and/or Store. Each
 * public data method catches exceptions, logs them and returns a Failure response. BeginUpdate and
 * EndUpdate open and close a batch per location with a one-slot semaphore. When a batch asks for
 * CommitOnEndUpdate, AddItem only queues its arguments, and EndUpdate for that location writes the
 * queue in one bulk insert; the queue and flags are instance state shared by these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using Dalrotia.Optimizer.Infrastructure.Exception;
using Microsoft.Practices.Unity;
using System.Threading;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>
    /// One instance holds the locks, flags and pending queue, so batches are coordinated only among
    /// callers of the same instance.
    /// </summary>
    public class HostBootStoreService : HostBaseService, IBootStoreServiceHost
    {
        /// <summary>
        /// A single slot per location allows at most one open batch per location; BeginUpdate takes
        /// it without waiting and EndUpdate gives it back. The data methods never wait on these
        /// semaphores, so reads and writes outside a batch still go through while a slot is held. A
        /// location missing from this map makes the lookup throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<BootStoreLocation, SemaphoreSlim> _storeLocks = new Dictionary<BootStoreLocation, SemaphoreSlim>
            {
                {BootStoreLocation.System, new SemaphoreSlim(1, 1)},
                {BootStoreLocation.User, new SemaphoreSlim(1, 1)}
            };

        /// <summary>
        /// Adds held back while a batch with CommitOnEndUpdate is open; each entry keeps its own
        /// location, so EndUpdate on one location writes only the rows of that location.
        /// </summary>
        private readonly List<BootStoreAddUpdateArgs> _commitPendingItemsAdd = new List<BootStoreAddUpdateArgs>();
        /// <summary>
        /// True while any location's flag below is true; AddItem checks it together with the flag
        /// of its own location.
        /// </summary>
        private bool _commitOnEndUpdate;
        /// <summary>
        /// CommitOnEndUpdate setting of the open batch per location; BeginUpdate sets it from its
        /// args and EndUpdate resets it to false before committing.
        /// </summary>
        private readonly Dictionary<BootStoreLocation, bool> _commitOnEndUpdateLocations = new Dictionary<BootStoreLocation, bool>
            {
                {BootStoreLocation.System, false},
                {BootStoreLocation.User, false}
            };

        /// <summary>
        /// Returns false for a location not in the map instead of throwing, so AddItem and
        /// CommitPendingItems treat such a location as having no open batch.
        /// </summary>
        private bool IsCommitOnEndUpdate(BootStoreLocation location)
        {
            bool commitOnEndUpdate;
            return _commitOnEndUpdateLocations.TryGetValue(location, out commitOnEndUpdate) && commitOnEndUpdate;
        }

        #region IBootStoreServiceHost Members

        /// <summary>
        /// Filled by Unity property injection; while it is null, each data call fails inside its
        /// try block and returns Failure.
        /// </summary>
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary>
        ///   convert an item to database item
        /// </summary>
        private DatabaseBackendExecuteResultItem BootItemToDbItem(BootStoreLocation location, BootStoreItem item)
        {
            // All values are strings: enums are written as their integer value and booleans
            // through TableHelper.FromBool. The Store column comes from the location argument, not
            // from the item. Id is not among the columns, so neither Insert nor Update sets it
            // from the item; UpdateItem uses it only in its filter.
            var dbItem = new DatabaseBackendExecuteResultItem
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
                };

            return dbItem;
        }

        /// <summary>
        ///   convert a database item to a boot item
        /// </summary>
        private BootStoreItem DbItemToBootItem(DatabaseBackendExecuteResultItem item)
        {
            // Reverses BootItemToDbItem and also reads Id, which rows read back from the table
            // carry. Store is not read, since the callers already have the location in their args.
            var bootItem = new BootStoreItem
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
                    SystemAttributes =
                        TableHelper.ToInt(item[BootStoreItemsTableColumn.SystemAttributes.ToString()]),
                    IsChanged = TableHelper.ToBool(item[BootStoreItemsTableColumn.IsChanged.ToString()]),
                    IsChecked = TableHelper.ToBool(item[BootStoreItemsTableColumn.IsChecked.ToString()]),
                    InitiallyValid = TableHelper.ToBool(item[BootStoreItemsTableColumn.InitiallyValid.ToString()])
                };

            return bootItem;
        }

        /// <summary>
        /// Returns only the Ids of one location's rows; GetItem turns one Id plus a location into a
        /// full item.
        /// </summary>
        public BootStoreGetItemsResponse GetItems(BootStoreGetClearItemsArgs args)
        {
            try
            {
                DatabaseBackendExecuteResults result = DatabaseService.Select(
                    "BootStoreItems",
                    new Dictionary<String, String>
                        {
                            {BootStoreItemsTableColumn.Store.ToString(), ((int) args.Location).ToString()}
                        });

                // No matching rows (null or empty) is still Success with an empty list, so an
                // empty store can be told apart from a failed query.
                if (result != null && result.Any())
                {
                    Log.Verbose(LogModule.BootStore, "BootStore getting items found");

                    var response = new BootStoreGetItemsResponse
                    {
                        Response = EResponse.Success,
                        Location = args.Location,
                        ItemIds =
                            result.Select(item => TableHelper.ToLong(item[BootStoreItemsTableColumn.Id.ToString()])).
                            ToList()
                    };

                    return response;
                }

                Log.Verbose(LogModule.BootStore, "BootStore getting items none");

                return new BootStoreGetItemsResponse {Response = EResponse.Success, Location = args.Location, ItemIds = new List<long>()};
            }
            catch (Exception e)
            {
                Log.Error(LogModule.BootStore, "BootStore GetItems error: " + e.Message);
            }

            // Reached only after an exception; ItemIds is left unset here, unlike the empty list
            // returned above.
            return new BootStoreGetItemsResponse { Response = EResponse.Failure, Location = args.Location };
        }

        public BootStoreItemResponse GetItem(BootStoreGetDeleteArgs args)
        {
            try
            {
                // Filters on Id and Store together, so an Id that belongs to the other location is
                // not found.
                DatabaseBackendExecuteResults result = DatabaseService.Select(
                    "BootStoreItems",
                    new Dictionary<String, String>
                        {
                            {BootStoreItemsTableColumn.Id.ToString(), args.ItemId.ToString()},
                            {BootStoreItemsTableColumn.Store.ToString(), ((int) args.Location).ToString()}
                        });

                if (result != null && result.Any())
                {
                    Log.Spam(LogModule.BootStore, "BootStore getting item success");

                    // Only the first row is mapped; if several rows matched, the rest are ignored.
                    var response = new BootStoreItemResponse
                    {
                        Response = EResponse.Success,
                        Item = DbItemToBootItem(result.First()),
                        Location = args.Location
                    };

                    return response;
                }

                Log.Verbose(LogModule.BootStore, "BootStore getting item failure");
            }
            catch (Exception e)
            {
                Log.Error(LogModule.BootStore, "BootStore GetItem error: " + e.Message);
            }

            // Reached both when no row matched and after an exception; Item is null in either
            // case.
            return new BootStoreItemResponse { Response = EResponse.Failure, Item = null, Location = args.Location };
        }

        public DefaultResponse BeginUpdate(BootStoreBeginEndUpdateArgs args)
        {
            // Wait(0) does not block. It takes the location's slot if it is free, or returns false
            // at once if a batch is already open there, which gives Failure. On Failure the flags
            // are left as they are, so the open batch keeps its settings.
            if (_storeLocks[args.Location].Wait(0))
            {
                Log.Verbose(LogModule.BootStore, "BootStore lock success: " + args.Location + " (" + args.CommitOnEndUpdate + ")");

                // Each location keeps its own flag; the shared flag only tells whether any location
                // is queuing adds.
                _commitOnEndUpdateLocations[args.Location] = args.CommitOnEndUpdate;
                // Example: System opened with CommitOnEndUpdate true and User with false gives
                // {System: true, User: false}. The shared flag is then true, and only System adds
                // are queued.
                _commitOnEndUpdate = _commitOnEndUpdateLocations.ContainsValue(true);

                return new DefaultResponse{ Response = EResponse.Success };
            }

            Log.Verbose(LogModule.BootStore, "BootStore lock failure: " + args.Location);

            return new DefaultResponse { Response = EResponse.Failure };
        }

        /// <summary>
        /// EndUpdate calls this after clearing its location's flag. That makes the items queued for
        /// that location eligible to be written, while items of a location still in batch mode stay
        /// queued.
        /// </summary>
        private void CommitPendingItems()
        {
            // Only items whose location no longer has an open batch with CommitOnEndUpdate are
            // written; with none such queued, no database call is made.
            var pendingItems = _commitPendingItemsAdd.Where(a => !IsCommitOnEndUpdate(a.Location)).ToList();
            if (pendingItems.Any())
            {
                Log.Verbose(LogModule.BootStore, "BootStore unlock committing items");

                // The Cast assumes each mapped row is a Dictionary<String, String>. All eligible
                // rows go into this single call.
                bool bulkInsert = DatabaseService.BulkInsert("BootStoreItems", 
                                                             pendingItems.Select(a => BootItemToDbItem(a.Location, a.Item)).Cast<Dictionary<String, String>>().ToList());
              
                // The written items are removed before the result is checked, using the same
                // predicate as the selection above. After a failed bulk insert they are no longer
                // queued, and the exception below is the only report.
                _commitPendingItemsAdd.RemoveAll(a => !IsCommitOnEndUpdate(a.Location));

                Log.Verbose(LogModule.BootStore, bulkInsert ? "BootStore unlock committing items success" : "BootStore unlock committing items failure");

                if (!bulkInsert)
                {
                    // Caught by EndUpdate, which turns it into a Failure response after the slot
                    // has already been released.
                    throw new InvalidOperationException("BootStore committing items failed");
                }
            }
        }

        public DefaultResponse EndUpdate(BootStoreBeginEndUpdateArgs args)
        {
            try
            {
                // Release returns the count before releasing, so 0 means this call gave back a
                // slot taken by BeginUpdate. Releasing a slot that is not taken would exceed the
                // maximum of 1 and throw SemaphoreFullException, which the catch below turns into
                // Failure.
                if (_storeLocks[args.Location].Release() == 0)
                {
                    // The flag is cleared before committing so that IsCommitOnEndUpdate stops
                    // holding back this location's queued items.
                    _commitOnEndUpdateLocations[args.Location] = false;
                    _commitOnEndUpdate = _commitOnEndUpdateLocations.ContainsValue(true);

                    CommitPendingItems();    
                }

                Log.Verbose(LogModule.BootStore, "BootStore unlock success: " + args.Location);
                return new DefaultResponse { Response = EResponse.Success };
            }
            catch (Exception e)
            {
                Log.Error(LogModule.BootStore, "BootStore EndUpdate error: " + e.Message);
            }

            Log.Verbose(LogModule.BootStore, "BootStore unlock failure: " + args.Location);

            return new DefaultResponse { Response = EResponse.Failure };
        }

        public DefaultResponse AddItem(BootStoreAddUpdateArgs args)
        {
            try
            {
                // In batch mode the item is only queued and Success is returned before anything
                // reaches the database; a later failure of the bulk insert is reported by
                // EndUpdate and never to this caller.
                if (_commitOnEndUpdate && IsCommitOnEndUpdate(args.Location))
                {
                    _commitPendingItemsAdd.Add(args);

                    Log.Verbose(LogModule.BootStore, "BootStore adding pending item success");

                    return new DefaultResponse { Response = EResponse.Success };
                }

                // Outside batch mode the item is inserted at once; a false return from Insert
                // gives Failure without an exception.
                var response = DatabaseService.Insert(
                        "BootStoreItems",
                        BootItemToDbItem(args.Location, args.Item));

                if (response)
                {
                    Log.Verbose(LogModule.BootStore, "BootStore adding item success");

                    return new DefaultResponse {Response = EResponse.Success};
                }

                Log.Verbose(LogModule.BootStore, "BootStore adding item failure");
            }
            catch (Exception e)
            {
                Log.Error(LogModule.BootStore, "BootStore AddItem error: " + e.Message);
            }

            return new DefaultResponse { Response = EResponse.Failure };
        }

        public DefaultResponse UpdateItem(BootStoreAddUpdateArgs args)
        {
            try
            {
                // Rewrites every mapped column of the row matched by the item's Id and the
                // location. Store is set to the same location, so an update cannot move a row to
                // the other location.
                bool response = DatabaseService.Update(
                        "BootStoreItems",
                        BootItemToDbItem(args.Location, args.Item),
                        new Dictionary<String, String> { { BootStoreItemsTableColumn.Id.ToString(), args.Item.Id.ToString() }, { BootStoreItemsTableColumn.Store.ToString(), ((int)args.Location).ToString() } });

                if (response)
                {
                    Log.Verbose(LogModule.BootStore, "BootStore updating item success");

                    return new DefaultResponse { Response = EResponse.Success };            
                }

                Log.Verbose(LogModule.BootStore, "BootStore updating item failure");
            }
            catch (Exception e)
            {
                Log.Error(LogModule.BootStore, "BootStore UpdateItem error: " + e.Message);
            }

            return new DefaultResponse { Response = EResponse.Failure };
        }

        public DefaultResponse DeleteItem(BootStoreGetDeleteArgs args)
        {
            try
            {
                // Deletes by Id within one location; a false return from Delete gives Failure.
                bool response = DatabaseService.Delete(
                        "BootStoreItems",
                        new Dictionary<String, String> { { BootStoreItemsTableColumn.Id.ToString(), args.ItemId.ToString() }, { BootStoreItemsTableColumn.Store.ToString(), ((int)args.Location).ToString() } });

                if (response)
                {
                    Log.Verbose(LogModule.BootStore, "BootStore deleting item success");

                    return new DefaultResponse { Response = EResponse.Success };
                }

                Log.Verbose(LogModule.BootStore, "BootStore deleting item failure");
            }
            catch (Exception e)
            {
                Log.Error(LogModule.BootStore, "BootStore DeleteItem error: " + e.Message);
            }

            return new DefaultResponse { Response = EResponse.Failure };
        }

        public DefaultResponse ClearItems(BootStoreGetClearItemsArgs args)
        {
            try
            {
                // The result of Delete is not checked, so only an exception gives Failure; a
                // location with no rows still reports Success.
                DatabaseService.Delete(
                        "BootStoreItems",
                        new Dictionary<String, String> { { BootStoreItemsTableColumn.Store.ToString(), ((int)args.Location).ToString() } });

                Log.Verbose(LogModule.BootStore, "BootStore clearing items success");

                return new DefaultResponse { Response = EResponse.Success };
            }
            catch (Exception e)
            {
                Log.Error(LogModule.BootStore, "BootStore ClearItems error: " + e.Message);
            }

            return new DefaultResponse { Response = EResponse.Failure };
        }

        public BootStoreGetItemIdForKeyResponse GetItemIdForKey(BootStoreGetItemForIdArgs args)
        {
            try
            {
                // Looks up by Key within one location; if several rows share the key, the Id of
                // the first returned row is used.
                DatabaseBackendExecuteResults result = DatabaseService.Select(
                    "BootStoreItems",
                    new Dictionary<String, String>
                        {
                            {BootStoreItemsTableColumn.Key.ToString(), args.ItemKey},
                            {BootStoreItemsTableColumn.Store.ToString(), ((int) args.Location).ToString()}
                        });

                if (result != null && result.Any())
                {
                    Log.Verbose(LogModule.BootStore, "BootStore getting item id for key success");

                    var response = new BootStoreGetItemIdForKeyResponse
                    {
                        Response = EResponse.Success,
                        ItemId = TableHelper.ToLong(result.First()[BootStoreItemsTableColumn.Id.ToString()]),
                        Location = args.Location
                    };

                    return response;
                }

                Log.Verbose(LogModule.BootStore, "BootStore getting item id for key failure");
            }
            catch (Exception e)
            {
                Log.Error(LogModule.BootStore, "BootStore GetItemIdForKey error: " + e.Message);
            }

            // ItemId -1 is returned both when no row has the key and after an exception; Response
            // tells these apart from a real Id.
            return new BootStoreGetItemIdForKeyResponse
                       {Response = EResponse.Failure, ItemId = -1L, Location = args.Location};
        }

        #endregion
    }
}
