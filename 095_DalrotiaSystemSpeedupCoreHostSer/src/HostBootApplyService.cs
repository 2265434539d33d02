/*
 * Applies boot optimization: it changes the startup state of selected items, records them in the
 * boot store and a restore snapshot, and in Hyper mode runs pre-defragment scripts, a boot
 * defragmentation and post-defragment scripts. Optimize returns at once and does the work on a
 * background task. Progress is shared through the _stage, _predefragmenterProgress and
 * _degragmenterProgress fields, which GetStatus turns into a percentage. Cancel signals
 * _optimizeCancellationTokenSource, and the task checks that token between steps. Initialize
 * counts down the RestartsLeft registry value, and the system-ready event handler then runs the
 * restart scripts and shows a countdown popup while restarts remain.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;
using Dalrotia.SystemSpeedup.Core.Host.Services.Backends;
using Dalrotia.SystemSpeedup.Core.Host.Services.Helpers;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class HostBootApplyService : HostBaseService, IBootApplyServiceHost
    {
        #region CONST

        private const int PreDefragmentAverageDuration = 15000;

        #endregion CONST

        #region Variables

        /// <summary>
        /// Backing field for Container; assigning a non-null value also subscribes to the
        /// system-ready event.
        /// </summary>
        private IUnityContainer _container;

        /// <summary>
        /// Set synchronously by Optimize before its task starts and cleared by that task's
        /// continuation, so a second Optimize call gets Busy until the first run ends.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// A new source is created for each Optimize run; Cancel, OptimizeStartupItems and
        /// StartupDefragment all read this field, so they act on the most recent run.
        /// </summary>
        private CancellationTokenSource _optimizeCancellationTokenSource;

        /// <summary>
        /// Current phase of the running optimization; GetStatus maps it to progress, and the
        /// continuation resets it to None unless the run reached Done.
        /// </summary>
        private BootOptimizationStage _stage = BootOptimizationStage.None;
        /// <summary>
        /// Last defragmenter progress reported through the OnProgress handler; GetStatus scales it
        /// into the 55–100 band.
        /// </summary>
        private float _degragmenterProgress;
        /// <summary>
        /// Timed progress from 0 to 40 while the pre-defragment scripts run; GetStatus adds it to
        /// 15.
        /// </summary>
        private float _predefragmenterProgress;

        #endregion Variables

        #region Constants

        /// <summary>
        /// -1 until Initialize reads the registry; after that it holds the decremented RestartsLeft
        /// value, and HyperBoostInProgress treats values above zero as an ongoing restart sequence.
        /// </summary>
        private int _restartsLeft = -1;
        /// <summary>
        /// Registry key holding the Optimized, ScheduledStartup, RestartsLeft and NumberOfRestarts
        /// values used below.
        /// </summary>
        private readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");

        #endregion Constants

        #region Properties

        [Dependency]
        public IAcpService AcpService { get; set; }

        [Dependency]
        public IBootStoreServiceHost BootStoreService { get; set; }

        [Dependency]
        public IRestoreServiceHost RestoreService { get; set; }

        [Dependency]
        public IBootTimeServiceHost BootTimeService { get; set; }

        [Dependency]
        public IDefragmenterServiceHost DefragmenterService { get; set; }

        [Dependency]
        public ISystemRestoreServiceHost SystemRestoreService { get; set; }

        [Dependency]
        public IMixpanelServiceHost MixpanelService { get; set; }

        [Dependency]
        public IBootApplyBackend BootApplyBackend { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        [Dependency]
        public IScheduledStartupBackend ScheduledStartupBackend { get; set; }

        /// <summary>
        /// Property injection order matters here: the setter uses BootTimeService, so that
        /// dependency has to be injected before Container.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                _container = value;
                if (_container != null)
                {
                    // OnSystemIsReady unsubscribes itself, so the handler runs at most once per
                    // subscription.
                    BootTimeService.SystemIsReady += OnSystemIsReady;
                }
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Applies one item synchronously: it changes the item's startup state, saves it to storage
        /// and registers it with scheduled startup. It returns Undefined if ChangeItem fails and
        /// Success otherwise.
        /// </summary>
        public DefaultResponse OptimizeItem(BootApplyOptimizeItemArgs args)
        {
            DefaultResponse response = new DefaultResponse { Response = EResponse.Undefined };
            // BeginUpdate is paired with EndUpdate in the finally block, so the storage update is
            // closed even on the early return or on an exception.
            BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Storage });
            try
            {
                BootApplyBackend.SessionId = args.SessionId;

                if (!ChangeItem(args.Item))
                {
                    return response;
                }

                // ScheduledStartupBackend.Update reports whether the item is now managed by the
                // scheduler, and SetupStarter records that in the registry.
                SetupStarter(ScheduledStartupBackend.Update(new List<IStartupItemBase> { StartupItemBase.FromBootStoreItem(args.Item) }));

                response.Response = EResponse.Success;
            }
            finally
            {
                BootStoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Storage });
            }
            return response;
        }

        /// <summary>
        /// Returns Success as soon as the background task is queued, not when the work is done.
        /// Callers poll GetStatus to follow the run and call Cancel to stop it.
        /// </summary>
        public DefaultResponse Optimize(BootApplyOptimizeArgs args)
        {
            if (_isBusy)
            {
                Log.Warning(LogModule.BootOptimizer, "Boot Optimization is already in progress");
                return new DefaultResponse { Response = EResponse.Busy };
            }

            if (!ServiceHelper.IsFeatureEnabled(LicenseFeature.StartupManagementOptimizeSetting, Container))
            {
                Log.Warning(LogModule.BootOptimizer, "Boot Optimization is not allowed");
                return new DefaultResponse { Response = EResponse.LicenseNotGranted };
            }

            // Set before the task is started so that concurrent calls see the busy flag
            // immediately.
            _isBusy = true;
            BootApplyBackend.SessionId = args.SessionId;
            Log.Info(LogModule.BootOptimizer, "BootOptimizer.Optimize", false);

            _optimizeCancellationTokenSource = new CancellationTokenSource();
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                // The status notification is posted on its own task so it does not delay the
                // optimization.
                TaskFactory.Start("ACP-BootOptimizerOptimizeStart", () =>
                {
                    AcpService.AddStatus("ok", StatusTexts.BootOptimizerOptimizeStart_Count_Title_Description, true);
                });

                RestoreSnapshotResponse snapshotResponse = RestoreService.NewSnapshot(new RestoreNewSnapshotArgs
                {
                    SessionId = args.SessionId,
                    RestoreType = RestoreType.startup,
                    Origin = args.Origin
                });

                // Without a snapshot the run stops here with the stage unchanged, and the
                // continuation resets it to None.
                if (snapshotResponse.Response != EResponse.Success)
                {
                    Log.Error(LogModule.BootOptimizer, "Optimizing startup items failed: can't create a restore snapshot");
                    return;
                }

                if (args.CreateRestorePoint)
                {
                    _stage = BootOptimizationStage.CreatingRestorePoint;
                    Log.Info(LogModule.BootOptimizer, "Creating system restore point", false);
                    SystemRestoreService.StartCreate(new SystemRestoreStartCreateArgs { Name = args.RestorePointName });
                    // Polls every 500 ms until the restore service reports Undefined, which this
                    // code treats as the end of the create step.
                    while (SystemRestoreService.GetCreateStatus().Status != SystemRestoreCreateStatus.Undefined)
                    {
                        Thread.Sleep(500);
                    }
                }

                bool anyPositiveChanges = false;

                // The finally block finalizes the restore point on every exit from this block,
                // including the cancellation returns and a failed OptimizeStartupItems.
                try
                {
                    if (_optimizeCancellationTokenSource.Token.IsCancellationRequested)
                    {
                        return;
                    }
                    _stage = BootOptimizationStage.OptimizingStartupItems;
                    // Returns false only when cancellation is seen mid-loop; in that case the Run
                    // entry and scheduled-startup updates below are skipped.
                    if (!OptimizeStartupItems(args.Items, snapshotResponse.SnapshotId, ref anyPositiveChanges))
                    {
                        return;
                    }
                    // These two steps run after the item changes, so EnableDelayLoadFallback sees
                    // the updated storage contents.
                    EnableDelayLoadFallback();
                    UpdateScheduledStartup();
                }
                finally
                {
                    if (args.CreateRestorePoint)
                    {
                        Log.Info(LogModule.BootOptimizer, "Finalizing system restore point", false);
                        SystemRestoreService.FinishCreate();
                        while (SystemRestoreService.GetCreateStatus().Status != SystemRestoreCreateStatus.Undefined)
                        {
                            Thread.Sleep(500);
                        }
                    }
                }

                if (_optimizeCancellationTokenSource.Token.IsCancellationRequested)
                {
                    return;
                }

                if (GlobalDefinitions.SpotlightMode && args.Mode == BootOptimizeMode.Hyper)
                {
                    OptimizerHostTasks.AddMaintenanceLogonTask();
                }

                // Defragmentation runs only in Hyper mode and only when the Defragmenter license
                // feature allows it. A false result means it was cancelled, so the Done stage is
                // never reached.
                if (ServiceHelper.IsOptimizationAllowed(LicenseFeature.Defragmenter, Container))
                {
                    if (args.Mode == BootOptimizeMode.Hyper)
                    {
                        if (!StartupDefragment(args.SessionId))
                        {
                            return;
                        }
                    }
                }

                // The Optimized marker is written only for Manual mode and only when at least one
                // item already had the requested state in the cache.
                if (anyPositiveChanges && args.Mode == BootOptimizeMode.Manual)
                {
                    RegistryBackend.SetValue(_bootOptimizerRegKey, "Optimized", 1, RegistryValueKind.DWord, false);
                }

                _stage = BootOptimizationStage.Done;

                // The item count selects the completion text: for example, 0 items gives the
                // zero-items message and 3 items gives the many-items message with the count 3.
                switch (args.Items.Count)
                {
                    case 0:
                        TaskFactory.Start("ACP-BootOptimizerOptimizeStop", () =>
                        {
                            AcpService.AddStatus("ok", StatusTexts.BootOptimizerOptimizeStopZeroItems_Title_Description);
                        });
                        break;
                    case 1:
                        TaskFactory.Start("ACP-BootOptimizerOptimizeStop", () =>
                        {
                            AcpService.AddStatus("ok", StatusTexts.BootOptimizerOptimizeStopOneItem_Count_Title_Description, true, args.Items.Count);
                        });
                        break;
                    default:
                        TaskFactory.Start("ACP-BootOptimizerOptimizeStop", () =>
                        {
                            AcpService.AddStatus("ok", StatusTexts.BootOptimizerOptimizeStopMoreItems_Count_Title_Description, true, args.Items.Count);
                        });
                        break;
                }
            }, _optimizeCancellationTokenSource.Token).ContinueWith((onFinish) =>
            {
                _isBusy = false;
                if (_stage != BootOptimizationStage.Done)
                {
                    _stage = BootOptimizationStage.None;
                }
            });
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Only requests cancellation; the background task stops at its next token check. The
        /// caller sees Canceling while a run is active and Success when nothing is running.
        /// </summary>
        public DefaultResponse Cancel()
        {
            if (_isBusy)
            {
                _stage = BootOptimizationStage.Canceling;
                try
                {
                    // Exceptions from Cancel are discarded so that the caller still gets a
                    // Canceling response.
                    _optimizeCancellationTokenSource.Cancel();
                }
                catch (Exception)
                {
                }
                return new DefaultResponse { Response = EResponse.Canceling };
            }

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Progress bands: restore point 5, item changes 10, pre-defragment 15–55, defragment
        /// 55–100, Done 100. For example, a defragmenter progress of 50 gives 55 + 50*45/100 =
        /// 77.5. Canceling and None both map to 0.
        /// </summary>
        public BootOptimizerCommandStatusResponse GetStatus()
        {
            float progress;
            switch (_stage)
            {
                case BootOptimizationStage.CreatingRestorePoint:
                    progress = 5;
                    break;
                case BootOptimizationStage.OptimizingStartupItems:
                    progress = 10;
                    break;
                case BootOptimizationStage.PreDefragmenting:
                    progress = 15 + _predefragmenterProgress;
                    break;
                case BootOptimizationStage.Defragmenting:
                    progress = 55 + ((_degragmenterProgress * 45) / 100);
                    break;
                case BootOptimizationStage.Done:
                    progress = 100;
                    break;
                default:
                    progress = 0;
                    break;
            }

            BootOptimizerCommandStatusResponse response = new BootOptimizerCommandStatusResponse
            {
                Stage = _stage,
                Progress = progress,
            };

            if (_isBusy)
            {
                // Canceling is reported only while the task is still running; once the
                // continuation clears _isBusy, the result is NotBusy.
                response.Response = _stage == BootOptimizationStage.Canceling ? EResponse.Canceling : EResponse.Busy;
            }
            else
            {
                response.Response = EResponse.NotBusy;
            }

            return response;
        }

        /// <summary>
        /// Runs the restart countdown step; this has to happen before the system-ready event for
        /// OnSystemIsReady to see a positive _restartsLeft.
        /// </summary>
        public DefaultResponse Initialize(BootApplyInitializeArgs args)
        {
            TriggerRestartsPopup(args.SessionId);
            return new DefaultResponse { Response = EResponse.Success };
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Decrements the stored RestartsLeft counter once per call. A missing value reads as -1
        /// and a value of 0 stops the sequence. For example, a stored 5 is written back as 4, and
        /// the prepare popup is shown.
        /// </summary>
        private void TriggerRestartsPopup(int sessionId)
        {
            _restartsLeft = RegistryBackend.ReadInteger(_bootOptimizerRegKey, "RestartsLeft", -1);
            if (_restartsLeft <= 0)
            {
                return;
            }

            // The prefix decrement updates the field before it is written, so the registry and
            // _restartsLeft hold the same value.
            RegistryBackend.SetValue(_bootOptimizerRegKey, "RestartsLeft", --_restartsLeft, RegistryValueKind.DWord, false);

            Log.Info(LogModule.BootOptimizer, "Restarts left: " + _restartsLeft.ToString(), false);

            ShowRestartsPopup(false, sessionId);
        }

        /// <summary>
        /// Skips all work when the ScheduledStartup value exists at all, whether it holds 0 or 1.
        /// Because SetupStarter writes that value, this method only acts when SetupStarter has not
        /// written it.
        /// </summary>
        private void UpdateScheduledStartup()
        {
            if (RegistryBackend.ValueExists(_bootOptimizerRegKey, "ScheduledStartup", false))
            {
                Log.Warning(LogModule.BootOptimizer, "Scheduled startup is disabled");
                return;
            }

            Log.Verbose(LogModule.BootOptimizer, "Scheduled startup removing invalid entries");
            // Invalid entries are removed before the update, so the update call works on the
            // cleaned list.
            ScheduledStartupBackend.RemoveInvalidEntries();

            Log.Verbose(LogModule.BootOptimizer, "Scheduled startup updating entries");
            List<IStartupItemBase> items = new List<IStartupItemBase>
            {
                // Entry for testing
                new RegistryStartupItem
                {
                    Title = "TestScheduler",
                    Value = string.Format("\"{0}\" -umh -stest", Path.Combine(GlobalFunctions.GetModuleDir(), "Dalrotia.SystemSpeedup.Core.Common.Starter.exe")),
                },
            };

            ScheduledStartupBackend.Update(items);
        }

        /// <summary>
        /// Writes a machine-wide Run value that launches the starter executable when the storage
        /// query returns any item ids or fails. Otherwise it deletes that value if it exists.
        /// </summary>
        private void EnableDelayLoadFallback()
        {
            const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            const string valueName = "Dalrotia System Speedup User Starter";

            bool enable = false;

            // Check if there are any valid items in the delay load group. If not, don't open the delay window.
            BootStoreGetItemsResponse response = BootStoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Storage });
            if (response.ItemIds.Any() || response.Response != EResponse.Success)
            {
                enable = true;
            }

            if (enable)
            {
                // The path is wrapped in quotes so that a module directory containing spaces still
                // forms a single command.
                string valueData = string.Format("\"{0}\"", Path.Combine(GlobalFunctions.GetModuleDir(), "Dalrotia.SystemSpeedup.Core.Common.Starter.exe"));
                RegistryBackend.SetValue(key, valueName, valueData, RegistryValueKind.String);
                Log.Verbose(LogModule.BootOptimizer, "Starter delay load run entry created");
            }
            else
            {
                if (RegistryBackend.ValueExists(key, valueName))
                {
                    RegistryBackend.DeleteValue(key, valueName);
                    Log.Verbose(LogModule.BootOptimizer, "Starter delay load run entry deleted");
                }
            }
        }

        /// <summary>
        /// Returns false only when a real state change fails; in that case the store is not
        /// updated. Items whose CurrentState is None skip the state change and are only saved.
        /// </summary>
        private bool ChangeItem(BootStoreItem item)
        {
            IStartupItemBase scheduledItem = StartupItemBase.FromBootStoreItem(item);

            Log.Verbose(LogModule.BootOptimizer,
                $"Changing boot item {scheduledItem.Title} from state {scheduledItem.CurrentState} to {scheduledItem.OptimizedState}");

            if (scheduledItem.CurrentState != BootStoreItemState.None && !BootApplyBackend.ChangeStartupState(scheduledItem))
            {
                return false;
            }

            if (scheduledItem is IFileStartupItem)
            {
                // For file-based items the backup file path is stored in SystemRestore so the
                // change can be reverted from the stored record.
                item.SystemRestore = ((IFileStartupItem)scheduledItem).BackupFile;
            }

            BootStoreAddUpdateArgs updateArgs = new BootStoreAddUpdateArgs
            {
                Location = BootStoreLocation.Storage,
                Item = item,
            };
            BootStoreService.UpdateItem(updateArgs);

            return true;
        }

        /// <summary>
        /// For each requested id it loads the item from the cache and matches it by key against
        /// storage. It applies the new state and records the item in the restore snapshot, then
        /// adds, updates or deletes the stored record. It returns false only on cancellation, and
        /// true for an empty list.
        /// </summary>
        private bool OptimizeStartupItems(List<BootApplyOptimizeItem> items, int snapshotId, ref bool anyPositiveChanges)
        {
            if (!items.Any())
            {
                return true;
            }

            BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Storage });
            try
            {
                // Without the AdvancedBootOptimizer feature, only RegistryRun and RegistryRunOnce
                // items are processed.
                bool featureEnabled = ServiceHelper.IsFeatureEnabled(LicenseFeature.AdvancedBootOptimizer, Container);

                List<IStartupItemBase> itemsForScheduledStartup = new List<IStartupItemBase>();
                foreach (BootApplyOptimizeItem optimizeItem in items)
                {
                    BootStoreItem item = BootStoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Cache, ItemId = optimizeItem.Id }).Item;
                    if (item == null)
                    {
                        Log.Error(LogModule.BootOptimizer, $"Can't optimize startup item with id {optimizeItem.Id}: item not found in db");
                        continue;
                    }

                    if (!featureEnabled && item.Kind != BootStoreItemKind.RegistryRunOnce && item.Kind != BootStoreItemKind.RegistryRun)
                    {
                        Log.Verbose(LogModule.BootOptimizer, $"Skipping startup item with id {item.Id}: Feature is not enabled");
                        continue;
                    }

                    BootStoreItem bootStoreItem = item;
                    // A negative id means there is no stored record for this key yet, and the item
                    // will be added instead of updated.
                    long idInDatabase = BootStoreService.GetItemIdForKey(new BootStoreGetItemForIdArgs { Location = BootStoreLocation.Storage, ItemKey = item.Key }).ItemId;

                    if (idInDatabase >= 0)
                    {
                        BootStoreItem itemInDatabase = BootStoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Storage, ItemId = idInDatabase }).Item;
                        if (itemInDatabase != null)
                        {
                            bootStoreItem = itemInDatabase;
                        }
                        else
                        {
                            Log.Error(LogModule.BootOptimizer, $"Can't check optimized startup item with id {idInDatabase}: item not found in db");
                            // A dangling id is reset to -1 so that this item is treated as new.
                            idInDatabase = -1;
                        }
                    }

                    // If the stored record's optimized state no longer matches the cache item's
                    // original state, the fresh cache data is used but the stored Id is kept. This
                    // way the record is overwritten rather than duplicated.
                    if (idInDatabase >= 0 && bootStoreItem.OptimizedState != item.OriginalState)
                    {
                        long id = bootStoreItem.Id;
                        bootStoreItem = item;
                        bootStoreItem.Id = id;
                    }

                    if (_optimizeCancellationTokenSource.Token.IsCancellationRequested)
                    {
                        // Returning here skips the remaining items. The finally block still closes
                        // the storage update, but items already processed are not passed to
                        // scheduled startup.
                        return false;
                    }

                    // Computed before the states are overwritten below, so it compares the cache
                    // item's previous optimized state with the requested one.
                    bool wasOptimized = item.OptimizedState == optimizeItem.NewState;

                    if (idInDatabase >= 0)
                    {
                        bootStoreItem.OriginalState = item.OriginalState;
                    }
                    bootStoreItem.OptimizedState = optimizeItem.NewState;

                    // The cache item gets the final id and states so that the restore snapshot
                    // records the same values as storage.
                    item.Id = bootStoreItem.Id;
                    item.OptimizedState = bootStoreItem.OptimizedState;
                    item.OriginalState = bootStoreItem.OriginalState;

                    if (RestoreService.AddItem(new BootRestoreAddArgs
                    {
                        SnapshotId = snapshotId,
                        Item = item,
                    }).Response == EResponse.Success)
                    {
                        // ChangeItem replaces SystemRestore for file items, so the earlier backup
                        // path is kept and put back on the scheduler item built below.
                        string old = bootStoreItem.SystemRestore;
                        if (ChangeItem(bootStoreItem))
                        {
                            IStartupItemBase startupItemBase = StartupItemBase.FromBootStoreItem(bootStoreItem);
                            if (startupItemBase is FileStartupItem && !string.IsNullOrEmpty(old))
                            {
                                ((FileStartupItem)(startupItemBase)).BackupFile = old;
                            }

                            itemsForScheduledStartup.Add(startupItemBase);

                            // An item returned to Enabled that already had a stored record is
                            // deleted, because it no longer differs from its default state. All
                            // other items are updated if they exist or added if they are new.
                            if (bootStoreItem.OptimizedState == BootStoreItemState.Enabled && idInDatabase >= 0)
                            {
                                BootStoreGetDeleteArgs getDeleteArgs = new BootStoreGetDeleteArgs { Location = BootStoreLocation.Storage, ItemId = bootStoreItem.Id };
                                if (BootStoreService.DeleteItem(getDeleteArgs).Response != EResponse.Success)
                                {
                                    Log.Error(LogModule.BootOptimizer, $"Can't delete BootStoreItem with id={idInDatabase} after chaning it");
                                }
                            }
                            else
                            {
                                BootStoreAddUpdateArgs updateArgs = new BootStoreAddUpdateArgs
                                {
                                    Location = BootStoreLocation.Storage,
                                    Item = bootStoreItem,
                                };
                                if ((idInDatabase >= 0 ? BootStoreService.UpdateItem(updateArgs).Response : BootStoreService.AddItem(updateArgs).Response) != EResponse.Success)
                                {
                                    Log.Error(LogModule.BootOptimizer, $"Can't add/update BootStoreItem with id={idInDatabase} after chaning it");
                                }
                            }

                            if (wasOptimized)
                            {
                                anyPositiveChanges = true;
                            }
                        }
                    }
                }

                if (itemsForScheduledStartup.Any())
                {
                    // Scheduled startup is updated once for all changed items, not once per item.
                    SetupStarter(ScheduledStartupBackend.Update(itemsForScheduledStartup));
                }
            }
            finally
            {
                BootStoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Storage });
            }
            return true;
        }

        /// <summary>
        /// Writes ScheduledStartup as 1 or 0. The only case that writes nothing is when the
        /// scheduler manages the items and the value already reads 1; a missing value also reads as
        /// 1.
        /// </summary>
        private void SetupStarter(bool managedByScheduler)
        {
            string key = Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");
            if (managedByScheduler && RegistryBackend.ReadInteger(key, "ScheduledStartup", Convert.ToInt32("1")) == 1)
            {
                return;
            }

            RegistryBackend.SetValue(key, "ScheduledStartup", managedByScheduler ? 1 : 0, RegistryValueKind.DWord, false);
        }

        /// <summary>
        /// Returns false when cancelled and true once defragmentation and the post-defragment
        /// scripts have been started. If the defragmenter is already busy, pre-defragment is
        /// skipped and this run waits for the current job.
        /// </summary>
        private bool StartupDefragment(int sessionId)
        {
            DefragmenterGetStatusResponse defragmenterStatusResponse = DefragmenterService.GetStatus();
            if (defragmenterStatusResponse.Response != EResponse.Busy)
            {
                _predefragmenterProgress = 0;
                _stage = BootOptimizationStage.PreDefragmenting;

                AutoResetEvent preDefragmentScriptFinishedEvent = new AutoResetEvent(false);
                // The simulated progress ticks once per second for up to 15 ticks and stops early
                // when the scripts finish. For example, tick 6 gives 6*40/15 = 16, so GetStatus
                // reports 31.
                TaskFactory.Start("PreDefragmentScriptFakeProgress", () =>
                {
                    int preDefragmentFakeProgressPeriod = 15;

                    for (int i = 1; i <= preDefragmentFakeProgressPeriod && !preDefragmentScriptFinishedEvent.WaitOne(0); ++i)
                    {
                        // Waiting on the token handle instead of sleeping lets cancellation end
                        // the one-second wait at once.
                        _optimizeCancellationTokenSource.Token.WaitHandle.WaitOne(1 * 1000);
                        _predefragmenterProgress = Convert.ToSingle(i * (40.0 / preDefragmentFakeProgressPeriod));
                    }
                });

                BootOptimizerScripts.Run(UltraBootOptimizationStage.PreDefrag, null);
                // Polls the scripts every 500 ms. On cancellation it stops the scripts and also
                // signals the progress task so that task exits.
                while (BootOptimizerScripts.IsRunning())
                {
                    _optimizeCancellationTokenSource.Token.WaitHandle.WaitOne(500);
                    if (_optimizeCancellationTokenSource.IsCancellationRequested)
                    {
                        BootOptimizerScripts.Cancel();
                        preDefragmentScriptFinishedEvent.Set();
                        return false;
                    }
                }
                preDefragmentScriptFinishedEvent.Set();
            }

            if (_optimizeCancellationTokenSource.IsCancellationRequested)
            {
                return false;
            }

            _degragmenterProgress = 0;
            _stage = BootOptimizationStage.Defragmenting;
            // Only a defragmenter that this run started itself is started here; if one was already
            // running, this run waits for that job.
            if (defragmenterStatusResponse.Response != EResponse.Busy)
            {
                StartDefragmentation();
                defragmenterStatusResponse = DefragmenterService.GetStatus();
            }

            while (defragmenterStatusResponse.Response == EResponse.Busy)
            {
                // WaitOne returns true when the token is signalled; the defragmentation job is
                // then cancelled in the BootOptimizer's name.
                if (_optimizeCancellationTokenSource.Token.WaitHandle.WaitOne(500))
                {
                    DefragmenterService.Cancel(new CancelDefragmenterArgs { Requester = DefragRequester.BootOptimizer });
                    return false;
                }
                defragmenterStatusResponse = DefragmenterService.GetStatus();
            }

            // After the post-defragment scripts, the callback resets RestartsLeft to
            // NumberOfRestarts (default 5). This starts the countdown that Initialize and
            // OnSystemIsReady later consume.
            BootOptimizerScripts.Run(UltraBootOptimizationStage.PostDefrag, () =>
            {
                string key = Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");
                int defaultRestarts = RegistryBackend.ReadInteger(key, "NumberOfRestarts", Convert.ToInt32("5"));
                RegistryBackend.SetValue(key, "RestartsLeft", defaultRestarts, RegistryValueKind.DWord, false);
            });

            return true;
        }

        private void StartDefragmentation()
        {
            Log.Info(LogModule.BootOptimizer, "BootOptimizer.StartDefragmentation", false);
            // The handler copies each progress report into the field that GetStatus reads.
            DefragmenterService.OnProgress += (sender, args) => { _degragmenterProgress = args.Progress; };
            DefragmenterService.Start(new StartDefragmenterArgs
            {
                Requester = DefragRequester.BootOptimizer,
                Drives = new List<DefragmenterDrive>
                {
                    new DefragmenterDrive
                    {
                        Drive = GlobalFunctions.GetSystemDrive(),
                        ItemsCount = 0,
                        Mode = DefragmenterMode.Boot
                    }
                }
            });
        }

        /// <summary>
        /// On the first system-ready event it runs the Restart script stage and shows the countdown
        /// popup, but only while _restartsLeft is above zero.
        /// </summary>
        private void OnSystemIsReady(object sender, BootTimeSystemIsReadyEventArgs eventArgs)
        {
            Log.Verbose(LogModule.BootOptimizer, "BootApply: SystemIsReady");
            BootTimeService.SystemIsReady -= OnSystemIsReady;

            if (!HyperBoostInProgress())
            {
                return;
            }

            Log.Verbose(LogModule.BootOptimizer, "BootApply: Restart stage");
            BootOptimizerScripts.ExecuteStage(UltraBootOptimizationStage.Restart);
            ShowRestartsPopup(true, eventArgs.SessionId);
        }

        private bool HyperBoostInProgress()
        {
            return _restartsLeft > 0;
        }

        /// <summary>
        /// Launches the popup executable that sits next to this assembly in the given session. For
        /// example, countdown true with 5 restarts, 4 left and 15 seconds gives the arguments
        /// "RestartsWindowCountdown 5 4 15".
        /// </summary>
        public static void ShowRestartsPopup(bool countdown, int sessionId)
        {
            Log.Verbose(LogModule.BootOptimizer, $"Showing popup countdown = {countdown} in session {sessionId}");

            // Session ids of zero or below are rejected, and no popup is launched for them.
            if (sessionId <= 0)
            {
                return;
            }

            string key = Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");

            int restarts = RegistryHelper.ReadInteger(key, "NumberOfRestarts", "5");
            int restartsLeft = RegistryHelper.ReadInteger(key, "RestartsLeft", -1);

            int seconds = RegistryHelper.ReadInteger(key, "SecondsToRestart", "15");

            OptimizerHostCommandsClient client = new OptimizerHostCommandsClient();

            if (client.Connect())
            {
                string popupLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.SystemSpeedup.UI.Popup.exe");
                // The process id includes the formatted bool, so the countdown and prepare windows
                // get different ids.
                client.StartProcess(client.CreateUniqueProcId(string.Format("{0}PopupBootRestartsWindow{1}", "SystemSpeedup", countdown)),
                    popupLocation, string.Format("RestartsWindow{0} {1} {2} {3}", countdown ? "Countdown" : "Prepare", restarts, restartsLeft, seconds), sessionId);

                // The client is disconnected only after a successful Connect; if Connect fails,
                // nothing is launched.
                client.Disconnect();
            }
        }

        #endregion Private Methods
    }
}
