/*
 * Maps boot store items to and from rows of the BootStoreItems table and serves get, add, update,
 * delete and clear requests, each scoped to one location through the Store column. Every public
 * request except BeginUpdate catches exceptions, logs them and answers with an Error response
 * instead of throwing. BeginUpdate and EndUpdate form a per-location lock. While a batch begun
 * with CommitOnEndUpdate is open, AddItem queues items in memory, and EndUpdate writes them in one
 * bulk insert once it frees the lock.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.Optimizer.Common.Tools;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	public class HostBootStoreService : HostBaseService
	{
		/// <summary>
		/// Every table read and write goes through this service; if it is unset, each request that
		/// uses it fails into its catch block and returns Error.
		/// </summary>
		public IDatabaseService DatabaseService { get; set; }

		#region BootEntity -> DbItem

		/// <summary>
		/// Builds the column map written on insert and update. Enums are stored as their integer
		/// value in decimal text, so a Kind whose value is 3 becomes "3"; booleans go through
		/// TableHelper.FromBool and SystemAttributes is written as decimal text. The Id column is
		/// not written; UpdateItem and DeleteItem pass the Id in their filter instead, and the
		/// location comes from the caller rather than from the item.
		/// </summary>
		private DatabaseBackendExecuteResultItem BootItemToDbItem(BootStoreLocation location, BootStoreItem item)
		{
			var row = new DatabaseBackendExecuteResultItem();
			row.Add(BootStoreItemsTableColumn.Kind.ToString(), ((int)item.Kind).ToString());
			row.Add(BootStoreItemsTableColumn.Store.ToString(), ((int)location).ToString());
			row.Add(BootStoreItemsTableColumn.Title.ToString(), item.Title);
			row.Add(BootStoreItemsTableColumn.Publisher.ToString(), item.Publisher);
			row.Add(BootStoreItemsTableColumn.IsNew.ToString(), TableHelper.FromBool(item.IsNew));
			row.Add(BootStoreItemsTableColumn.IsSystem.ToString(), TableHelper.FromBool(item.IsSystem));
			row.Add(BootStoreItemsTableColumn.IsValid.ToString(), TableHelper.FromBool(item.IsValid));
			row.Add(BootStoreItemsTableColumn.OriginalState.ToString(), ((int)item.OriginalState).ToString());
			row.Add(BootStoreItemsTableColumn.OptimizedState.ToString(), ((int)item.OptimizedState).ToString());
			row.Add(BootStoreItemsTableColumn.UserName.ToString(), item.UserName);
			row.Add(BootStoreItemsTableColumn.TargetFile.ToString(), item.TargetFile);
			row.Add(BootStoreItemsTableColumn.TargetIcon.ToString(), item.TargetIcon);
			row.Add(BootStoreItemsTableColumn.TargetArgs.ToString(), item.TargetArgs);
			row.Add(BootStoreItemsTableColumn.SystemEntry.ToString(), item.SystemEntry);
			row.Add(BootStoreItemsTableColumn.SystemPath.ToString(), item.SystemPath);
			row.Add(BootStoreItemsTableColumn.SystemRestore.ToString(), item.SystemRestore);
			row.Add(BootStoreItemsTableColumn.SystemAttributes.ToString(), item.SystemAttributes.ToString());
			row.Add(BootStoreItemsTableColumn.Key.ToString(), item.Key);
			row.Add(BootStoreItemsTableColumn.IsChanged.ToString(), TableHelper.FromBool(item.IsChanged));
			return row;
		}

		#endregion // BootEntity -> DbItem

		#region DbItem -> BootEntity

		/// <summary>
		/// Reverses BootItemToDbItem for a selected row: text columns are copied as they are, and
		/// numeric and flag columns are parsed through TableHelper, so enum values round-trip as
		/// integers. Id is read here even though it is never written, while Store and Key are not
		/// read back, so the caller keeps track of the location.
		/// </summary>
		BootStoreItem DbItemToBootItem(DatabaseBackendExecuteResultItem item)
		{
			var b = new BootStoreItem();
			b.Id = TableHelper.ToLong(item[BootStoreItemsTableColumn.Id.ToString()]);
			b.Kind = (BootStoreItemKind)TableHelper.ToInt(item[BootStoreItemsTableColumn.Kind.ToString()]);
			b.Title = item[BootStoreItemsTableColumn.Title.ToString()];
			b.Publisher = item[BootStoreItemsTableColumn.Publisher.ToString()];
			b.IsNew = TableHelper.ToBool(item[BootStoreItemsTableColumn.IsNew.ToString()]);
			b.IsSystem = TableHelper.ToBool(item[BootStoreItemsTableColumn.IsSystem.ToString()]);
			b.IsValid = TableHelper.ToBool(item[BootStoreItemsTableColumn.IsValid.ToString()]);
			b.OriginalState = (BootStoreItemState)TableHelper.ToInt(item[BootStoreItemsTableColumn.OriginalState.ToString()]);
			b.OptimizedState = (BootStoreItemState)TableHelper.ToInt(item[BootStoreItemsTableColumn.OptimizedState.ToString()]);
			b.UserName = item[BootStoreItemsTableColumn.UserName.ToString()];
			b.TargetFile = item[BootStoreItemsTableColumn.TargetFile.ToString()];
			b.TargetIcon = item[BootStoreItemsTableColumn.TargetIcon.ToString()];
			b.TargetArgs = item[BootStoreItemsTableColumn.TargetArgs.ToString()];
			b.SystemEntry = item[BootStoreItemsTableColumn.SystemEntry.ToString()];
			b.SystemPath = item[BootStoreItemsTableColumn.SystemPath.ToString()];
			b.SystemRestore = item[BootStoreItemsTableColumn.SystemRestore.ToString()];
			b.SystemAttributes = TableHelper.ToInt(item[BootStoreItemsTableColumn.SystemAttributes.ToString()]);
			b.IsChanged = TableHelper.ToBool(item[BootStoreItemsTableColumn.IsChanged.ToString()]);
			return b;
		}

		#endregion // DbItem -> BootEntity

		#region IPC

		/// <summary>
		/// Returns only the Ids of the rows in the requested location, not the items themselves;
		/// each item is then fetched with GetItem. A null or empty result is still Success with an
		/// empty list, while an exception gives Error with ItemIds left unset.
		/// </summary>
		public BootStoreGetItemsResponse GetItems(BootStoreGetClearItemsArgs args)
		{
			try
			{
				var rows = DatabaseService.Select("BootStoreItems", new Dictionary<string, string> { 
					{ BootStoreItemsTableColumn.Store.ToString(), ((int)args.Location).ToString() }
				});

				if (rows != null && rows.Any())
				{
					Log.Verbose(LogModule.Services, "BootStore getting items found");

					return new BootStoreGetItemsResponse
					{
						Response = EResponse.Success,
						Location = args.Location,
						ItemIds = (from r in rows select TableHelper.ToLong(r[BootStoreItemsTableColumn.Id.ToString()])).ToList()
					};
				}
				else
				{
					Log.Verbose(LogModule.Services, "BootStore getting items none");

					return new BootStoreGetItemsResponse
					{
						Response = EResponse.Success,
						Location = args.Location,
						ItemIds = new List<long>()
					};
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.Services, "BootStore GetItems error: " + ex.Message);
			}

			return new BootStoreGetItemsResponse
			{
				Response = EResponse.Error,
				Location = args.Location
			};
		}

		/// <summary>
		/// Both Id and Store must match, so an Id that exists only under the other location gets
		/// Error, the same answer as a missing row or a database exception.
		/// </summary>
		public BootStoreItemResponse GetItem(BootStoreGetDeleteArgs args)
		{
			try
			{
				var rows = DatabaseService.Select("BootStoreItems", new Dictionary<string, string> { 
					{ BootStoreItemsTableColumn.Id.ToString(), args.ItemId.ToString() },
					{ BootStoreItemsTableColumn.Store.ToString(), ((int)args.Location).ToString() }
				});

				if (rows != null && rows.Any())
				{
					Log.Spam(LogModule.Services, "BootStore getting item success");

					// If several rows match, only the first one is converted.
					return new BootStoreItemResponse
					{
						Response = EResponse.Success,
						Item = DbItemToBootItem(rows.First()),
						Location = args.Location
					};
				}
				else
				{
					Log.Verbose(LogModule.Services, "BootStore getting item failure");
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.Services, "BootStore GetItem error: " + ex.Message);
			}

			return new BootStoreItemResponse
			{
				Response = EResponse.Error,
				Item = null,
				Location = args.Location
			};
		}

		#region Locking/Unlocking

		/// <summary>
		/// One single-slot semaphore per location, so a batch on Active does not block one on
		/// Archived; only these two locations have entries.
		/// </summary>
		private readonly Dictionary<BootStoreLocation, SemaphoreSlim> _storeLocks = new Dictionary<BootStoreLocation, SemaphoreSlim>
		{
			{ BootStoreLocation.Active, new SemaphoreSlim(1, 1) },
			{ BootStoreLocation.Archived, new SemaphoreSlim(1, 1) }
		};

		public DefaultResponse BeginUpdate(BootStoreBeginEndUpdateArgs args)
		{
			// Wait(0) tries the lock without blocking: a second BeginUpdate on a location that is
			// already held returns Error at once instead of waiting for EndUpdate.
			if (_storeLocks[args.Location].Wait(0))
			{
				Log.Verbose(LogModule.Services, string.Format("BootStore lock success: {0} ({1})", args.Location, args.CommitOnEndUpdate));
				// Each location keeps its own flag, so a batch begun on one location does not
				// decide whether adds on the other are held back until EndUpdate.
				_commitOnEndUpdate[args.Location] = args.CommitOnEndUpdate;
				return new DefaultResponse { Response = EResponse.Success };
			}

			Log.Verbose(LogModule.Services, "BootStore lock failure: " + args.Location);
			return new DefaultResponse { Response = EResponse.Error };
		}

		/// <summary>
		/// Called only from EndUpdate after the lock is freed with a commit requested; throwing on
		/// a failed insert lets EndUpdate's catch turn the failure into an Error response.
		/// </summary>
		private void CommitPendingItems(BootStoreLocation location)
		{
			// Nothing is written when nothing was queued for the location; EndUpdate on one
			// location writes only the items queued for it.
			var pending = _commitPendingItemsAdd.Where(it => it.Location == location).ToList();
			if (!pending.Any())
				return;
			Log.Verbose(LogModule.Services, "BootStore unlock committing items");
			// Pending adds are written in one bulk insert, and the location's queue is cleared even
			// when the insert reports failure; EndUpdate then reports Error.
			var success = DatabaseService.BulkInsert("BootStoreItems", (from it in pending select BootItemToDbItem(it.Location, it.Item)).Cast<Dictionary<string, string>>().ToList());
			_commitPendingItemsAdd.RemoveAll(it => it.Location == location);
			Log.Verbose(LogModule.Services, success ? "BootStore unlock committing items success" : "BootStore unlock committing items failure");
			if (!success)
				throw new InvalidOperationException("BootStore committing items failed");
		}

		public DefaultResponse EndUpdate(BootStoreBeginEndUpdateArgs args)
		{
			try
			{
				// Release returns the count from before the call, so 0 means this call actually
				// freed the lock, and only then is the commit flag read. Releasing a location that
				// is not held makes SemaphoreSlim throw SemaphoreFullException, which is caught
				// and answered with Error.
				if (_storeLocks[args.Location].Release() == 0)
				{
					var commit = _commitOnEndUpdate[args.Location];
					// The flag is cleared before committing, so even when the bulk insert fails,
					// the next adds on this location are inserted directly.
					_commitOnEndUpdate[args.Location] = false;
					if (commit)
						CommitPendingItems(args.Location);
				}

				Log.Verbose(LogModule.Services, "BootStore unlock success: " + args.Location);

				return new DefaultResponse { Response = EResponse.Success };
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.Services, "BootStore EndUpdate error: " + ex.Message);
			}

			Log.Verbose(LogModule.Services, "BootStore unlock failure: " + args.Location);

			return new DefaultResponse { Response = EResponse.Error };
		}

		/// <summary>
		/// Per-location switch read by AddItem; it is true only between a BeginUpdate with
		/// CommitOnEndUpdate set and the EndUpdate that frees that lock.
		/// </summary>
		private readonly Dictionary<BootStoreLocation, bool> _commitOnEndUpdate = new Dictionary<BootStoreLocation, bool>
		{
			{ BootStoreLocation.Active, false },
			{ BootStoreLocation.Archived, false }
		};
		/// <summary>
		/// Queued add requests for both locations in arrival order; CommitPendingItems filters by
		/// location and removes only that location's entries.
		/// </summary>
		private readonly List<BootStoreAddUpdateArgs> _commitPendingItemsAdd = new List<BootStoreAddUpdateArgs>();

		#endregion // Locking/Unlocking

		public DefaultResponse AddItem(BootStoreAddUpdateArgs args)
		{
			try
			{
				// TryGetValue sends an unknown location straight to a direct insert. A queued item
				// gets Success at once, even though it reaches the table only at EndUpdate, where
				// a write failure is reported instead.
				if (_commitOnEndUpdate.TryGetValue(args.Location, out var commitOnEndUpdate) && commitOnEndUpdate)
				{
					_commitPendingItemsAdd.Add(args);

					Log.Verbose(LogModule.Services, "BootStore adding pending item success");

					return new DefaultResponse { Response = EResponse.Success };
				}
				else
				{
					if (DatabaseService.Insert("BootStoreItems", BootItemToDbItem(args.Location, args.Item)))
					{
						Log.Verbose(LogModule.Services, "BootStore adding item success");

						return new DefaultResponse { Response = EResponse.Success };
					}
					else
					{
						Log.Verbose(LogModule.Services, "BootStore adding item failure");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.Services, "BootStore AddItem error: " + ex.Message);
			}

			return new DefaultResponse { Response = EResponse.Error };
		}

		public DefaultResponse UpdateItem(BootStoreAddUpdateArgs args)
		{
			try
			{
				// The whole item is rewritten, with Store taken from args.Location, on the row
				// whose Id and Store both match; a false result from Update gives Error.
				if (DatabaseService.Update("BootStoreItems", BootItemToDbItem(args.Location, args.Item), new Dictionary<string, string>
				{
					{ BootStoreItemsTableColumn.Id.ToString(), args.Item.Id.ToString() },
					{ BootStoreItemsTableColumn.Store.ToString(), ((int)args.Location).ToString() }
				}))
				{
					Log.Verbose(LogModule.Services, "BootStore updating item success");

					return new DefaultResponse { Response = EResponse.Success };
				}
				else
				{
					Log.Verbose(LogModule.Services, "BootStore updating item failure");
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.Services, "BootStore UpdateItem error: " + ex.Message);
			}

			return new DefaultResponse { Response = EResponse.Error };
		}

		public DefaultResponse DeleteItem(BootStoreGetDeleteArgs args)
		{
			try
			{
				// Only a row that matches both Id and Location is deleted; a false result from
				// Delete gives Error.
				if (DatabaseService.Delete("BootStoreItems", new Dictionary<string, string>
				{
					{ BootStoreItemsTableColumn.Id.ToString(), args.ItemId.ToString() },
					{ BootStoreItemsTableColumn.Store.ToString(), ((int)args.Location).ToString() }
				}))
				{
					Log.Verbose(LogModule.Services, "BootStore deleting item success");

					return new DefaultResponse { Response = EResponse.Success };
				}
				else
				{
					Log.Verbose(LogModule.Services, "BootStore deleting item failure");
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.Services, "BootStore DeleteItem error: " + ex.Message);
			}

			return new DefaultResponse { Response = EResponse.Error };
		}

		public DefaultResponse ClearItems(BootStoreGetClearItemsArgs args)
		{
			try
			{
				// The Delete result is not checked, so clearing a location that is already empty
				// still answers Success; only an exception gives Error.
				DatabaseService.Delete("BootStoreItems", new Dictionary<string, string>
					{
						{ BootStoreItemsTableColumn.Store.ToString(), ((int)args.Location).ToString() }
					});

				Log.Verbose(LogModule.Services, "BootStore clearing items success");

				return new DefaultResponse { Response = EResponse.Success };
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.Services, "BootStore ClearItems error: " + ex.Message);
			}

			return new DefaultResponse { Response = EResponse.Error };
		}

		#endregion // IPC
	}
}
