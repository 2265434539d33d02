/*
 * Runs boot-item analysis on a background thread. Analyze opens an update on the Optimizable store
 * and starts a thread that loads exclusions and scan rules, queries file, registry and service
 * startup entries from the scan backend, and refills the Optimizable store from them. Before
 * refilling, the previous Optimizable contents are snapshotted and cleared, so new and changed
 * flags can be carried over by item key. A first pass then prunes vanished entries from the
 * Optimized store and handles state drift through the boot protect service or ResolveCollisions;
 * any reported change triggers one more scan pass without that step. Safe and total counts are
 * kept in fields for GetStatus, and Cancel sets a flag that is checked between backend queries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.Optimizer.Core.Common.Library;

using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Services.Backends;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;

using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Services.Interface;

using Dalrotia.Optimizer.Infrastructure.Database;

using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>
    /// Holds per-scan state in instance fields, so only one scan runs at a time; Analyze answers
    /// Busy while ScanIsBusy reports the thread as running.
    /// </summary>
    public class HostBootScanService : HostBaseService, IBootScanServiceHost
    {
        /// <summary>
        /// Used both to resolve the scan backend for each pass and to check license features
        /// through ServiceHelper.
        /// </summary>
        [Dependency] public IUnityContainer Container { get; set; }
        [Dependency] public IBootStoreServiceHost StoreService { get; set; }
        [Dependency] public IAcpService AcpService { get; set; }
        [Dependency] public IBootScanRulesBackend ScanRules { get; set; }
        [Dependency] public IRegistryBackend RegistryBackend { get; set; }
        [Dependency] public IBootApplyServiceHost BootApplyService { get; set; }
        [Dependency] public IBootProtectServiceHost BootProtectService
        {
            get;
            set;
        }

        /// <summary>
        /// Receives the LastSafeBootItems statistic at the end of a first pass.
        /// </summary>
        [Dependency] public IDatabaseService DatabaseService { get; set; }
        /// <summary>
        /// Updated for optimized entries that were Disabled but no longer appear in the scan.
        /// </summary>
        [Dependency] public IScheduledStartupBackend ScheduledStartupBackend { get; set; }

        /// <summary>
        /// Set by Analyze and inspected through ScanIsBusy by Analyze, Cancel and GetStatus.
        /// </summary>
        private Thread _scanThread;
        /// <summary>
        /// Raised by Cancel and polled by ScanSystemForBootItems after each backend query; reset at
        /// every Analyze.
        /// </summary>
        private bool _canceled = false;
        /// <summary>
        /// Copied from the Analyze arguments; when set, the registry setting alone decides whether
        /// boot protection runs, without the license check.
        /// </summary>
        private bool _fromBootWatch = false;
        private readonly BootOptimizerExclusions _exclusions = new BootOptimizerExclusions();

        // We have to track both newly added or just changed items from one analyze to another
        // We can't sort them by lastmodified, because some flags or other properties might get changed without changing the filetime of the file itself
        // and we cannot store this information on the file, because it may e..g be a shortcut, that is also accessed/changed by other applications after installation
        // also can't use the id, since this changes between the two scans, because of id autoincrement.
        private readonly List<BootStoreItem> _newOrChangedItems = new List<BootStoreItem>(); 
         
        /// <summary>
        /// Snapshot of the Optimizable store taken before it is cleared for a rescan; null when
        /// nothing could be loaded, which AddToStore treats as a first scan.
        /// </summary>
        private List<BootStoreItem> _storeExistingItems;


        private bool _bootProtectEnabled = false;

        private readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "BootOptimizer");
        /// <summary>
        /// Counts file and registry entries that pass IsSafeStartupItem; service entries are never
        /// counted. Published by GetStatus and written to the database.
        /// </summary>
        private long _safeToOptimizeCount = 0;
        /// <summary>
        /// Sum of file and registry entry counts in the current pass; zeroed by Analyze and before
        /// the rescan.
        /// </summary>
        private long _totalToOptimizeCount = 0;

        private bool ScanIsBusy()
        {
            return CleanerCommonUtils.ThreadIsBusy(ref _scanThread);
        }

        /// <summary>
        /// Loads every Optimizable item into _storeExistingItems and then clears that location, so
        /// the following AddToStore calls rebuild it from the fresh scan while still knowing the
        /// previous flags.
        /// </summary>
        private void LoadExistingItemsFromStore()
        {
            UnloadExistingItems();

            var resp = StoreService.GetItems(new BootStoreGetClearItemsArgs
            {
                Location = BootStoreLocation.Optimizable
            });


            // A failed query or an empty store leaves the snapshot null and the store uncleared.
            if (resp.Response != EResponse.Success || !resp.ItemIds.Any())
                return;

            _storeExistingItems = new List<BootStoreItem>(resp.ItemIds.Count);

            foreach (var id in resp.ItemIds)
            {
                var res = StoreService.GetItem(new BootStoreGetDeleteArgs
                {
                    Location = BootStoreLocation.Optimizable,
                    ItemId = id
                });

                // Items that fail to load are left out of the snapshot, so AddToStore treats them
                // as new.
                if (res.Response == EResponse.Success && res.Item != null)
                    _storeExistingItems.Add(res.Item);

            }

            // free memory
            StoreService.ClearItems(new BootStoreGetClearItemsArgs
            {
                Location = BootStoreLocation.Optimizable
            });
        }

        /// <summary>
        /// Deletes Optimized entries whose key no longer appears in the Optimizable store, that is,
        /// entries the latest scan did not find. Runs after the first pass has committed the
        /// Optimizable store.
        /// </summary>
        private void RemoveAbsentOptimizedItemsFromStore()
        {

            var resp = StoreService.GetItems(new BootStoreGetClearItemsArgs
            {
                Location = BootStoreLocation.Optimizable
            });


            // With an empty Optimizable store nothing is removed, even if Optimized entries exist.
            if (resp.Response != EResponse.Success || !resp.ItemIds.Any())
                return;

            var items = new List<string>(resp.ItemIds.Count);

            foreach (var id in resp.ItemIds)
            {
                var res = StoreService.GetItem(new BootStoreGetDeleteArgs
                {
                    Location = BootStoreLocation.Optimizable,
                    ItemId = id
                });

                if (res.Response == EResponse.Success && res.Item != null)
                    items.Add(res.Item.Key);

            }



            var optimizedItems = StoreService.GetItems(new BootStoreGetClearItemsArgs
            {
                Location = BootStoreLocation.Optimized
            });


            if (optimizedItems.Response != EResponse.Success || !optimizedItems.ItemIds.Any())
                return;

            // All deletions happen inside one update on the Optimized location, which the finally
            // block closes even if a delete or backend call throws.
            StoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs
            {
                Location = BootStoreLocation.Optimized,
                CommitOnEndUpdate = false
            });

            try
            {

                foreach (var id in optimizedItems.ItemIds)
                {
                    var res = StoreService.GetItem(new BootStoreGetDeleteArgs
                    {
                        Location = BootStoreLocation.Optimized,
                        ItemId = id
                    });

                    if (res.Response == EResponse.Success && res.Item != null )
                    {
                        // Keys are compared with exact, case-sensitive string equality.
                        if (!items.Any(key => key.Equals(res.Item.Key)))
                        {
                            Dalrotia.Optimizer.Common.Tools.Log.Verbose(LogModule.Boot,"Remove optimized but not found boot item: " + res.Item.Title);


                            StoreService.DeleteItem(new BootStoreGetDeleteArgs
                            {
                                Location = BootStoreLocation.Optimized,
                                ItemId = id
                            });

                            // remove from registration

                            if (res.Item.OptimizedState == BootStoreItemState.Disabled)
                            {
                                // An entry optimized to Disabled is handed to the scheduled
                                // startup backend as optimized Enabled and currently Disabled;
                                // entries with other optimized states skip this step.
                                var delayedItem = StartupItemBase.FromBootStoreItem(res.Item);
                                delayedItem.OptimizedState = BootStoreItemState.Enabled;
                                delayedItem.CurrentState = BootStoreItemState.Disabled;

                                ScheduledStartupBackend.Update(new List<IStartupItemBase>() { delayedItem });
                            }




                        }
                    }
                }

            }
            finally
            {
                 StoreService.EndUpdate(new BootStoreBeginEndUpdateArgs
                {
                    Location = BootStoreLocation.Optimized
                });

            }

        }

        /// <summary>
        /// Clears the snapshot and sets it to null; called before each load and in the scan's
        /// finally block, so no snapshot outlives one pass.
        /// </summary>
        private void UnloadExistingItems()
        {
            if (_storeExistingItems != null)
                _storeExistingItems.Clear();

            _storeExistingItems = null;
        }

        /// <summary>
        /// Carries the IsNew, IsChanged and InitiallyValid flags from the snapshot onto freshly
        /// scanned items by key, then stores each item that is not excluded and passes the scan
        /// rules. Example: the snapshot holds key A with IsNew true; the rescanned A gets IsNew
        /// true and the snapshot's A is recorded in _newOrChangedItems for reset at the end of the
        /// analyze. A key missing from the snapshot becomes IsNew true.
        /// </summary>
        private void AddToStore(List<BootStoreItem> items)
        {
            if (_storeExistingItems != null && _storeExistingItems.Any())
            {
                foreach (var item in items)
                {
                    var storeExistingItem = _storeExistingItems.FirstOrDefault(it => it.Key.Equals(item.Key));

                    if (storeExistingItem != null)
                    {
                        item.IsChanged = storeExistingItem.IsChanged;

                        item.IsNew = storeExistingItem.IsNew;
                        item.InitiallyValid = storeExistingItem.InitiallyValid;

                        if (storeExistingItem.IsChanged || storeExistingItem.IsNew)
                        {
                            // A key already recorded in this analyze keeps its first entry and
                            // only takes the id from the latest snapshot, which on the rescan
                            // holds the ids given when the first pass added the items.
                            var changedItem = _newOrChangedItems.FirstOrDefault(it => it.Key.Equals(storeExistingItem.Key));

                            if (changedItem == null)
                                _newOrChangedItems.Add(storeExistingItem);
                            else
                                changedItem.Id = storeExistingItem.Id;
                        }
                    }
                    else
                    {
                        item.IsNew = true;
                        item.InitiallyValid = item.IsValid;
                    }
                }
            }
            else
            {
                // Without a snapshot no item counts as new, so an empty or unreadable store does
                // not flag the whole system as new.
                foreach (var item in items)
                {
                    item.IsNew = false; //reset, the second scan should add 

                    item.InitiallyValid = item.IsValid;
                }
            }

            foreach (var item in items)
            {
                // Flags are set above even on items that end up not stored here.
                if (!_exclusions.Match(item))
                {
                    if (ScanRules.Apply(item))
                    {
                        StoreService.AddItem(new BootStoreAddUpdateArgs
                        {
                            Location = BootStoreLocation.Optimizable,
                            Item = item
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Converts startup items with ToBootStoreItem and hands them to the BootStoreItem
        /// overload; an empty list returns before any conversion.
        /// </summary>
        private void AddToStore<T>(List<T> items) where T : IStartupItemBase
        {
            if (items.Count == 0)
                return;

            var storeItems = new List<BootStoreItem>(items.Count);
            storeItems.AddRange(items.Select(regItem => regItem.ToBootStoreItem()));

            AddToStore(storeItems);
        }

        /// <summary>
        /// On a failed query it logs and returns an empty list, which makes ResolveCollisions
        /// report zero.
        /// </summary>
        private List<long> GetItemIds(BootStoreLocation location)
        {
            var resp = StoreService.GetItems(new BootStoreGetClearItemsArgs { Location = location });
            if (resp.Response != EResponse.Success)
            {
                Log.Error(LogModule.Boot, $"BootScan: failed to get item ids for location {location}");
                return new List<long>();
            }
            return resp.ItemIds;
        }

        /// <summary>
        /// Finds Optimized entries whose recorded optimized state no longer matches what the scan
        /// found, and reapplies them. Example: key K was optimized to Disabled but the scan reports
        /// K with OriginalState Enabled; K counts as a collision, its Optimizable copy is marked
        /// changed, and the Optimized entry becomes OriginalState Disabled, OptimizedState Enabled
        /// before going to BootApplyService.OptimizeItem. Returns the number of such keys.
        /// </summary>
        private uint ResolveCollisions(int sessionId)
        {
            var optimizedItemIds = GetItemIds(BootStoreLocation.Optimized);
            if (optimizedItemIds.Count == 0)
                return 0;

            var optimizableItemIds = GetItemIds(BootStoreLocation.Optimizable);
            if (optimizableItemIds.Count == 0)
                return 0;

            var optimizableItems = new List<BootStoreItem>();

            foreach (var id in optimizableItemIds)
            {
                // Items whose lookup yields no item are skipped; the response code is not
                // consulted here.
                var res = StoreService.GetItem(new BootStoreGetDeleteArgs
                {
                    Location = BootStoreLocation.Optimizable,
                    ItemId = id
                });
                if (res.Item != null)
                    optimizableItems.Add(res.Item);
            }

            uint collisionsCount = 0;

            foreach (var id in optimizedItemIds)
            {

                var res = StoreService.GetItem(new BootStoreGetDeleteArgs
                {
                    Location = BootStoreLocation.Optimized,
                    ItemId = id
                });

                var optimizedItem = res.Item;

                // Removed entries are never treated as collisions, and only the first Optimizable
                // item with the same key and a differing original state is used.
                if (optimizedItem != null && optimizedItem.OptimizedState != BootStoreItemState.Removed)
                {
                    // the new, unoptimized item is the match
                    var matchingItem = optimizableItems.FirstOrDefault(item => item.Key == optimizedItem.Key &&
                                                                               item.OriginalState !=
                                                                               optimizedItem.OptimizedState);

                    if (matchingItem != null)
                    {
                        // force update
                        matchingItem.IsChanged = true;
                        BootStoreAddUpdateArgs args = new BootStoreAddUpdateArgs
                        {
                            Location = BootStoreLocation.Optimizable,
                            Item = matchingItem
                        };
                        // A failed update is only logged; processing continues with the apply
                        // step.
                        var updateResponse = StoreService.UpdateItem(args);

                        if (updateResponse.Response != EResponse.Success)
                        {
                            Log.Error(LogModule.Boot, $"Can't update BootStoreItem with id={matchingItem.Id}");
                        }

                        // Swapping the states makes the Optimized entry describe a move from the
                        // formerly applied state to the state the scan found.
                        optimizedItem.OriginalState = optimizedItem.OptimizedState;
                        // we re-enable the item, so the cli can really optimize the item
                        optimizedItem.OptimizedState = matchingItem.OriginalState;

                        bool res2 = this.BootApplyService.OptimizeItem(new BootApplyOptimizeItemArgs
                        {
                            Item = optimizedItem,
                            SessionId = sessionId
                        }).Response == EResponse.Success;

                        // If applying fails, the scanned item overwrites the Optimized entry under
                        // that entry's id, so the Optimized record matches the state actually
                        // found.
                        if (!res2)
                        {
                            Log.Info(LogModule.Boot, "Try to fix optimized state in db", false);

                            matchingItem.Id = optimizedItem.Id;
                            args = new BootStoreAddUpdateArgs
                            {
                                Location = BootStoreLocation.Optimized,
                                Item = matchingItem
                            };

                            if (StoreService.UpdateItem(args).Response != EResponse.Success)
                            {
                                Log.Error(LogModule.Boot, $"Can't update BootStoreItem with id={matchingItem.Id}");
                            }
                        }


                        // Counted whether or not the apply succeeded, so any collision triggers
                        // the rescan in ScanSystemForBootItems.
                        collisionsCount++;
                    }
                }
            }

            return collisionsCount;
        }

        /// <summary>
        /// Same filters as AddToStore, exclusions first and then scan rules, plus the safety test;
        /// without the BootOptimizerOureth feature the item must also pass IsFreeBootItem.
        /// </summary>
        private bool IsSafeStartupItem(IStartupItemBase item)
        {
            var storeItem = item.ToBootStoreItem();

            // check if file is excluded
            if (_exclusions.Match(storeItem)) { return false; }

            // check if item is supported by feature
            if (!ScanRules.Apply(storeItem)) { return false; }

            // check if it is a safe item for basic version
            if (!ServiceHelper.IsFeatureEnabled(LicenseFeature.BootOptimizerOureth, Container))
            {
                return storeItem.IsSafeBootItem() && storeItem.IsFreeBootItem();
            }

            return storeItem.IsSafeBootItem();
        }

        /// <summary>
        /// One scan pass. The first pass (resolveCollisions true) also decides boot protection,
        /// commits the Optimizable store, prunes Optimized entries, handles collisions, may run one
        /// rescan with resolveCollisions false, and writes the statistic. The rescan only rebuilds
        /// the store and sets the safe count.
        /// </summary>
        private void ScanSystemForBootItems(int sessionId, bool forceProtection, bool resolveCollisions = true)
        {

            if (resolveCollisions)
            {
                if (RegistryBackend == null)
                {
                    Log.Error(LogModule.Boot, "can't scan for boot items: RegistryBackend is null");
                    return;
                }


                // GuardOptimizedEntries defaults to 1, so protection counts as enabled unless the
                // value is set to something other than 1.
                bool protectionEnabled = RegistryBackend.ReadInteger(_bootOptimizerRegKey,
                        "GuardOptimizedEntries",
                        Convert.ToInt32("1")) ==
                    1;

                var productAllowsProtection = ServiceHelper.IsFeatureEnabled(LicenseFeature.BootOptimizerProtection, Container);

                // Example: with the value at 1, a boot-watch run enables protection regardless of
                // license, and other runs enable it only if the product allows protection; with
                // any other value protection is off. The rescan skips this block and keeps the
                // first pass's result.
                _bootProtectEnabled = this._fromBootWatch ? protectionEnabled : (!protectionEnabled ? false : productAllowsProtection);

            }

            var safeItemCount = 0;


            try
            {
                // Clears the Optimizable location after taking the snapshot; the rest of this
                // block refills it.
                LoadExistingItemsFromStore();

                var scanBackend = Container.Resolve<IBootScanBackend>();

                var fileItems = scanBackend.GetFileStartup(sessionId);

                // The total count is reset by Analyze and again before the rescan, so it holds the
                // items of one pass.
                _totalToOptimizeCount += fileItems.Count;

                safeItemCount += fileItems.Count(IsSafeStartupItem);

                // On the first pass the safe count is published after each category, so GetStatus
                // shows progress; on the rescan it is assigned only at the end.
                if (resolveCollisions)
                    _safeToOptimizeCount = safeItemCount;



                // Cancel is only observed between backend queries. Returning here runs the finally
                // block and skips everything after the try, including the commit and collision
                // handling; the Optimizable update is then ended by ScanThreadAction.
                if (_canceled)
                    return;
                var regItems = scanBackend.GetRegistryStartup(sessionId);

                _totalToOptimizeCount += regItems.Count;

                safeItemCount += regItems.Count(IsSafeStartupItem);

                if (resolveCollisions)
                    _safeToOptimizeCount = safeItemCount;


                if (_canceled)
                    return;


                // Service entries are stored but add nothing to either counter.
                var serviceItems = scanBackend.GetServiceStartup(sessionId);

                if (_canceled)
                    return;


                // The license feature decides only the order of the three AddToStore calls; the
                // same items are stored either way.
                if (ServiceHelper.IsFeatureEnabled(LicenseFeature.BootOptimizerOureth, Container))
                {
                    // Optimize regitry items as first item category. Registry changes may reduce the complexity of the optimization task by reducing the file query and process query operations later on.

                    this.AddToStore(regItems);
                    this.AddToStore(fileItems);
                    this.AddToStore(serviceItems);
                }
                else
                {
                    // keep previous behaviour for trial versions, no adminrights needed for fileitems and serviceitems


                    // Optimize service items as first item category. Service optimization needs the admin redirection service and may block until the user answers the UAC dialog.
                    // Optimization of file items may stop the same admin redirection service by accident. So we optimize services first.

                    this.AddToStore(fileItems);
                    this.AddToStore(serviceItems);
                    this.AddToStore(regItems);

                }

            }
            catch (Exception ex)
            {
                // Any exception in the scan is logged and ends the pass early, like a cancel, with
                // the snapshot still released in finally.
                Log.Error(LogModule.Boot, "Fatal scan error: " + ex.Message);
                return;
            }
            finally
            {
                UnloadExistingItems();
            }


            if (resolveCollisions)
            {


                // Ends the update opened in Analyze, committing the rebuilt Optimizable store
                // before the pruning and collision steps read it.
                StoreService.EndUpdate(new BootStoreBeginEndUpdateArgs
                {
                    Location = BootStoreLocation.Optimizable
                });

                RemoveAbsentOptimizedItemsFromStore();

                uint collisionsCount = 0;

                // forceProtection runs the protect service even when the setting or license left
                // it off; the protect service's changed-item count then takes the place of the
                // collision count.
                if (_bootProtectEnabled || forceProtection)
                {
                    Log.Info(LogModule.Boot, "Reapply protected changes", false);
                    collisionsCount = BootProtectService.Run(new BootProtectRunArgs
                    {
                        Force = forceProtection
                    }).ChangedItemsCount;
                }
                else
                {
                    Log.Info(LogModule.Boot, "Resolve collisions", false);
                    collisionsCount = ResolveCollisions(sessionId);
                }


                Log.Info(LogModule.Boot, "Collisions found: " + collisionsCount, false);

                // Reopens the Optimizable update so the rescan and ResetNewOrChangedItems write
                // inside it; ScanThreadAction's finally ends it.
                StoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs
                {
                    Location = BootStoreLocation.Optimizable,
                    CommitOnEndUpdate = true
                });

                if (collisionsCount > 0)
                {
                    _totalToOptimizeCount = 0;
                    // The rescan passes resolveCollisions false, so it cannot recurse again; only
                    // the total count is zeroed because the safe count is reassigned at the
                    // rescan's end.
                    ScanSystemForBootItems(sessionId, forceProtection, false);
                }

                // Written after any rescan, so the stored value is the rescan's safe count when
                // one completed.
                DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.LastSafeBootItems, _safeToOptimizeCount);
                ResetNewOrChangedItems();

            }
            else
            {
                _safeToOptimizeCount = safeItemCount;
            }
        }

        /// <summary>
        /// Clears IsNew and IsChanged on each item recorded during this analyze, writes it back
        /// under its recorded id, then empties the list, so flags carried over from the previous
        /// analyze last one cycle.
        /// </summary>
        private void ResetNewOrChangedItems()
        {
            if (!_newOrChangedItems.Any()) return;

            foreach (var item in _newOrChangedItems)
            {
                item.IsChanged = false;
                item.IsNew = false;

                StoreService.UpdateItem(new BootStoreAddUpdateArgs
                {
                    Location = BootStoreLocation.Optimizable,
                    Item = item
                });
            }


            _newOrChangedItems.Clear();
        }

        /// <summary>
        /// Body of the scan thread. Exclusions and rules are loaded before the scan and unloaded
        /// after it; the ACP status messages are started as separate tasks.
        /// </summary>
        private void ScanThreadAction(int sessionId, bool forceProtection)
        {
            try
            {
                _exclusions.Init(Container);
                _exclusions.Load(sessionId);

                ScanRules.Load(sessionId);

                TaskFactory.Start("ACP-BootOptimizerAnalyze", () => AcpService.AddStatus("ok", StatusTexts.BootOptimizerAnalyze));

                ScanSystemForBootItems(sessionId, forceProtection);

                TaskFactory.Start("ACP-BootOptimizerAnalyzeDone", () => AcpService.AddStatus("ok", StatusTexts.BootOptimizerAnalyzeDone));

                _exclusions.Unload();
                ScanRules.Unload();

            }
            finally
            {

                // Closes the Optimizable update on every path, covering early returns from cancel
                // or errors as well as the normal path where the first pass reopened it.
                StoreService.EndUpdate(new BootStoreBeginEndUpdateArgs
                {
                    Location = BootStoreLocation.Optimizable
                });
            }
        }


        /// <summary>
        /// Returns Busy while a scan runs, NotAllowed without BootOptimizerCache, Failure if the
        /// Optimizable store cannot be locked, and Success once the thread is started; scan results
        /// are read later through GetStatus.
        /// </summary>
        public DefaultResponse Analyze(BootScanAnalyzeArgs args)
        {
            if (ScanIsBusy())
            {
                Log.Info(LogModule.Boot, "Analyze: Busy", false);
                return new DefaultResponse { Response = EResponse.Busy };
            }

            if (!ServiceHelper.IsFeatureEnabled(LicenseFeature.BootOptimizerCache, Container))
            {
                Log.Warning(LogModule.Boot, "Analyze: Not allowed");
                return new DefaultResponse { Response = EResponse.NotAllowed };
            }

            _safeToOptimizeCount = 0; // reset counter only on new optimization cycle
            _totalToOptimizeCount = 0;

            // This update stays open across the thread start and is ended on the scan thread.
            if (StoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs
            {
                Location = BootStoreLocation.Optimizable,
                CommitOnEndUpdate = true
            }).Response != EResponse.Success)
            {
                Log.Warning(LogModule.Boot, "Analyze: Cannot lock store");
                return new DefaultResponse { Response = EResponse.Failure };
            }

            /*
             * Start scanning thread
             */
            Log.Info(LogModule.Boot, "Analyze: Start", false);

            _canceled = false;
            // Set before the thread starts, so the thread reads this run's values.
            _fromBootWatch = args.FromBootWatch;
            _scanThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ThreadPriority.Normal, () =>
            {
                ScanThreadAction(args.SessionId, args.ForceProtection);
            });

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Only requests a stop; the thread exits at its next check. A second Cancel on the same
        /// run, or a Cancel with no run, returns Failure.
        /// </summary>
        public DefaultResponse Cancel()
        {
            if (ScanIsBusy() && !_canceled)
            {
                _canceled = true;

                Log.Info(LogModule.Boot, "Cancel: Success", false);
                return new DefaultResponse
                {
                    Response = EResponse.Success
                };
            }

            Log.Info(LogModule.Boot, "Cancel: Not running / already canceled", false);
            return new DefaultResponse
            {
                Response = EResponse.Failure
            };
        }

        /// <summary>
        /// While Running, the counts reflect the pass in progress; afterwards they hold the last
        /// finished pass.
        /// </summary>
        public BootScanGetStatusResponse GetStatus()
        {
            var isBusy = ScanIsBusy();
            // Finished when no scan runs, as the master scan and the boot watch count it.
            var eResp = isBusy ? EResponse.Running : EResponse.Finished;

            Log.Spam(LogModule.Boot, "Boot Optimizer status: " + eResp);
            return new BootScanGetStatusResponse
            {
                Response = eResp,
                UnoptimizedSafeItemsCount = _safeToOptimizeCount,
                UnoptimizedTotalItemsCount = _totalToOptimizeCount
                            };
        }
    }

}
