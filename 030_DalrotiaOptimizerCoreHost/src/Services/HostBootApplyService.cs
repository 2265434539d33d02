/*
 * Applies boot-startup optimizations and, in automatic mode with the right license, a boot-time
 * defragmentation of the system drive, then tracks restarts through registry counters and popups.
 * Optimize starts a background task that moves through stages: optional restore point, per-item
 * state changes recorded in a restore snapshot and the App boot store, scheduled-startup
 * registration, optional pre-defrag script and defragmentation, then completion. GetStatus turns
 * the shared _stage and progress fields into a 0–100 figure while Cancel signals the shared token
 * source that the task checks between steps. Initialize and the SystemIsReady handler read and
 * decrement the RestartsLeft counter and launch restart popups in the user session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Native.Win32;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Common.Library.Defragmenter;
using Dalrotia.Optimizer.Core.Host.Services.Backends;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using ResponseStatus = Dalrotia.Optimizer.Core.Services.Interface.EResponse;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class HostBootApplyService : HostBaseService, IBootApplyServiceHost
    {
        #region Members
        /// <summary>
        /// Cached RestartsLeft value; -1 until TriggerRestartsPopup reads the registry, and
        /// HyperBoostInProgress treats only values above zero as an active restart sequence.
        /// </summary>
        private int _restartsLeft = -1;
        private readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "BootOptimizer");
        /// <summary>
        /// Drives the time-based pre-defrag progress: 15000 / 1000 gives 15 one-second steps.
        /// </summary>
        private const int PreDefragmentAverageDuration = 15000; // Pre-defragment script runs in 15 seconds average in total, but also depends on # of items
        /// <summary>
        /// Progress points reserved for the pre-defrag script; GetStatus adds them to a base of 15,
        /// so this stage covers 15 to 55.
        /// </summary>
        private const double PreDefragmentProgressShare = 40;

        /// <summary>
        /// Popup modes are sent as the first popup argument and appended to the process name, so
        /// each mode gets its own name.
        /// </summary>
        private const int PopupModeRestartWindow = 0;
        private const int PopupModeRestartPrompt = 1;
        private const int PopupModeRestartStage = 2;

        #endregion

        #region Dependency Injected Services
        [Dependency]
        public IAcpService AcpService { get; set; }
        [Dependency]
        public IBootStoreServiceHost BootStoreService { get; set; }
        [Dependency]
        public IBootRestoreServiceHost BootRestoreService { get; set; }
        [Dependency]
        public IBootTimeServiceHost BootTimeService { get; set; }
        [Dependency]
        public IDefragmenterServiceHost DefragmenterService { get; set; }
        [Dependency]
        public ISystemRestoreServiceHost SystemRestoreService { get; set; }
        [Dependency]
        public IMixpanelServiceHost MixpanelService { get; set; }

        #endregion

        #region Backends

        [Dependency]
        public IBootApplyBackend BootApplyBackend { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        [Dependency]
        public IScheduledStartupBackend ScheduledStartupBackend { get; set; }


        #endregion

        #region IBootApplyServie

        /// <summary>
        /// _stage and the two progress fields are written by background tasks and the defragmenter
        /// progress handler, and read by GetStatus on the caller's thread.
        /// </summary>
        private IUnityContainer _container;
        /// <summary>
        /// Set before the background task starts and cleared only in its continuation, so a second
        /// Optimize call in between gets Running.
        /// </summary>
        private bool _isBusy;
        private CancellationTokenSource _optimizeCancellationTokenSource;
        private BootOptimizationStage _stage;
        private float _degragmenterProgress;
        private float _predefragmenterProgress;

        [Dependency]
        public IUnityContainer Container
        {
            get
            {
                return _container;
            }
            set
            {
                _container = value;
                // Subscribing here needs BootTimeService to be set already; each non-null
                // assignment adds a subscription, and OnSystemIsReady removes one when it fires.
                if (_container != null)
                {
                    BootTimeService.SystemIsReady += OnSystemIsReady;
                }
            }
        }

        /// <summary>
        /// Applies one item synchronously, without the busy or license checks Optimize makes, and
        /// reports Failed when the state change fails.
        /// </summary>
        public DefaultResponse OptimizeItem(BootApplyOptimizeItemArgs args)
        {
            var result = new DefaultResponse
            {
                Response = ResponseStatus.Failed
            };

            // BeginUpdate and the EndUpdate in finally bracket every App store write, including on
            // early return or exception.
            BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.App });
            try
            {
                BootApplyBackend.SessionId = args.SessionId;

                if (!ChangeItem(args.Item))
                {
                    return result;
                }

                // The scheduled-startup backend's bool result decides whether SetupStarter writes
                // 1 or 0 to ScheduledStartup.
                SetupStarter(ScheduledStartupBackend.Update(new List<IStartupItemBase>
                {
                    StartupItemBase.FromBootStoreItem(args.Item)
                }));

                result.Response = ResponseStatus.Success;
            }
            finally
            {
                BootStoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.App });
            }

            return result;
        }

        /// <summary>
        /// Returns Success as soon as the background task is queued; callers follow the outcome
        /// with GetStatus, which shows Completed only when every stage ran.
        /// </summary>
        public DefaultResponse Optimize(BootApplyOptimizeArgs args)
        {
            if (_isBusy)
            {
                Log.Warning(LogModule.ServiceHost, "Boot Optimization is already in progress");

                return new DefaultResponse
                {
                    Response = ResponseStatus.Running
                };
            }

            if (!ServiceHelper.IsFeatureEnabled(LicenseFeature.BootOptimizer, Container))
            {
                Log.Warning(LogModule.ServiceHost, "Boot Optimization is not allowed");

                return new DefaultResponse
                {
                    Response = ResponseStatus.LicenseDisabled
                };
            }

            _isBusy = true;
            BootApplyBackend.SessionId = args.SessionId;

            Log.Info(LogModule.ServiceHost, "BootOptimizer.Optimize");

            _optimizeCancellationTokenSource = new CancellationTokenSource();
            Core.Common.Library.TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                Core.Common.Library.TaskFactory.Start("ACP-BootOptimizerOptimizeStart", () =>
                {
                    AcpService.AddStatus("ok", StatusTexts.BootOptimizerOptimizeStart);
                });

                // The restore point is opened before any item changes and finalized after them, so
                // it brackets the whole change set; both waits poll every 500 ms until the status
                // is back to None.
                if (args.CreateRestorePoint)
                {
                    _stage = BootOptimizationStage.RestorePointCreation;

                    Log.Info(LogModule.ServiceHost, "Creating system restore point");
                    SystemRestoreService.StartCreate(new SystemRestoreStartCreateArgs
                    {
                        Name = args.RestorePointName
                    });

                    while (SystemRestoreService.GetCreateStatus().Status != SystemRestoreCreateStatus.None)
                    {
                        Thread.Sleep(500);
                    }
                }

                // Cancellation is checked only between stages, so a cancel during restore point
                // creation takes effect once that wait ends.
                var optimizationCancellationToken = _optimizeCancellationTokenSource.Token;
                if (optimizationCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                _stage = BootOptimizationStage.ItemsOptimization;

                bool anyPositiveChanges;
                // False means the snapshot could not be made or a cancel was seen, so scheduled
                // startup, the restore point finish and defragmentation are all skipped.
                if (!OptimizeStartupItems(args.Items, args.SessionId, out anyPositiveChanges))
                {
                    return;
                }

                UpdateScheduledStartup();

                if (args.CreateRestorePoint)
                {
                    Log.Info(LogModule.ServiceHost, "Finalizing system restore point");
                    SystemRestoreService.FinishCreate();

                    while (SystemRestoreService.GetCreateStatus().Status != SystemRestoreCreateStatus.None)
                    {
                        Thread.Sleep(500);
                    }
                }

                if (_optimizeCancellationTokenSource.Token.IsCancellationRequested)
                {
                    return;
                }

                // Defragmentation runs only in Automatic mode with HyperBoostAll allowed; a
                // cancelled defrag returns here, leaving the stage short of Completed.
                if (ServiceHelper.IsOptimizationAllowed(LicenseFeature.HyperBoostAll, Container) &&
                    args.Mode == BootOptimizeMode.Automatic &&
                    !StartupDefragment(args.SessionId))
                {
                    return;
                }

                // The Optimized flag is written only in Manual mode and only when
                // OptimizeStartupItems reported a positive change.
                if (anyPositiveChanges && args.Mode == BootOptimizeMode.Manual)
                {
                    RegistryBackend.SetValue(_bootOptimizerRegKey, "Optimized", 1, RegistryValueKind.DWord);
                }

                _stage = BootOptimizationStage.Completed;

                // The start/stop status text is chosen by item count: 0, exactly 1, or 2 and more,
                // the last two also passing the count.
                switch (args.Items.Count)
                {
                    case 0:
                        Core.Common.Library.TaskFactory.Start("ACP-BootOptimizerOptimizeStop", () =>
                        {
                            AcpService.AddStatus("ok", StatusTexts.BootOptimizerOptimizeStopZeroItems);
                        });
                        break;
                    case 1:
                        Core.Common.Library.TaskFactory.Start("ACP-BootOptimizerOptimizeStop", () =>
                        {
                            AcpService.AddStatus("ok", StatusTexts.BootOptimizerOptimizeStopOneItem, true, args.Items.Count);
                        });
                        break;
                    default:
                        Core.Common.Library.TaskFactory.Start("ACP-BootOptimizerOptimizeStop", () =>
                        {
                            AcpService.AddStatus("ok", StatusTexts.BootOptimizerOptimizeStopItems, true, args.Items.Count);
                        });
                        break;
                }

                Core.Common.Library.TaskFactory.Start("Update boot optimizer AI after optimization", () =>
                {
                    var bootOptimizerAi = Container.Resolve<IBootOptimizerAI>();
                    bootOptimizerAi.SendOptimizationEvent();
                });
            }, _optimizeCancellationTokenSource.Token).ContinueWith(onFinish =>
            {
                // Runs however the task ended; a stage other than Completed falls back to None, so
                // GetStatus then reports progress 0 with a Completed response.
                _isBusy = false;
                if (_stage != BootOptimizationStage.Completed)
                {
                    _stage = BootOptimizationStage.None;
                }
            });

            return new DefaultResponse
            {
                Response = ResponseStatus.Success
            };
        }

        /// <summary>
        /// Not busy counts as success; otherwise the stage becomes Cancelling so GetStatus reports
        /// it until the task notices the token and its continuation clears _isBusy.
        /// </summary>
        public DefaultResponse Cancel()
        {
            if (!_isBusy)
            {
                return new DefaultResponse
                {
                    Response = ResponseStatus.Success
                };
            }

            _stage = BootOptimizationStage.Cancelling;
            try
            {
                _optimizeCancellationTokenSource.Cancel();
            }
            catch (Exception)
            {
            }

            return new DefaultResponse
            {
                Response = ResponseStatus.Cancelling
            };
        }

        /// <summary>
        /// Maps stages onto a 0–100 scale: restore point 5, items 10, pre-defrag 15 plus up to 40,
        /// defrag 55 plus 45% of the defragmenter's own percent, completed 100.
        /// </summary>
        public BootOptimizerCommandStatusResponse GetStatus()
        {
            float progress;
            switch (_stage)
            {
                case BootOptimizationStage.RestorePointCreation:
                    progress = 5;
                    break;
                case BootOptimizationStage.ItemsOptimization:
                    progress = 10;
                    break;
                case BootOptimizationStage.PreDefragmentationScript:
                    progress = 15 + _predefragmenterProgress; // we use the first 40% of the progress just for the pre-defragment script, and the remaining at defragment
                    break;
                case BootOptimizationStage.Defragmentation:
                    // For example, defragmenter progress 50 gives 55 + 50 * 45 / 100 = 77.5, and
                    // 100 gives exactly 100.
                    progress = 55 + _degragmenterProgress * 45 / 100; // we use the first 40% of the progress just for the pre-defragment script, and the remaining at defragment
                    break;
                case BootOptimizationStage.Completed:
                    progress = 100;
                    break;
                default:
                    progress = 0;
                    break;
            }

            var result = new BootOptimizerCommandStatusResponse
            {
                Stage = _stage,
                Progress = progress
            };
            // Once the task has finished, Completed is returned even after a cancel or failure;
            // Stage and Progress tell those cases apart.
            if (_isBusy)
            {
                result.Response = _stage != BootOptimizationStage.Cancelling ? ResponseStatus.Running : ResponseStatus.Cancelling;
            }
            else
            {
                result.Response = ResponseStatus.Completed;
            }

            return result;
        }

        public DefaultResponse Initialize(BootApplyInitializeArgs args)
        {
            TriggerRestartsPopup(args.SessionId);

            return new DefaultResponse
            {
                Response = ResponseStatus.Success
            };
        }

        /// <summary>
        /// Each call uses up one restart: a stored value of 3 is written back as 2, and the prompt
        /// popup then reads 2 from the registry.
        /// </summary>
        private void TriggerRestartsPopup(int sessionId)
        {
            _restartsLeft = RegistryBackend.ReadInteger(_bootOptimizerRegKey, "RestartsLeft", -1);

            // A missing value (-1) or 0 ends the sequence; _restartsLeft still keeps the read
            // value, so HyperBoostInProgress stays false.
            if (_restartsLeft <= 0)
            {
                return;
            }

            RegistryBackend.SetValue(_bootOptimizerRegKey, "RestartsLeft", --_restartsLeft, RegistryValueKind.DWord);
            
            Log.Info(LogModule.ServiceHost, "Restarts left: " + _restartsLeft);

            ShowRestartsPopup(PopupModeRestartPrompt, sessionId);
            
        }

        #endregion

        /// <summary>
        /// Scheduled startup is treated as enabled only while the ScheduledStartup value is absent
        /// under the boot optimizer key.
        /// </summary>
        private void UpdateScheduledStartup()
        {
            var isScheduledStartupEnabled = !RegistryBackend.ValueExists(_bootOptimizerRegKey, "ScheduledStartup");

            if (!isScheduledStartupEnabled)
            {
                Log.Warning(LogModule.ServiceHost, "Scheduled startup is disabled");
                return;
            }

            Log.Verbose(LogModule.ServiceHost, "Scheduled startup removing invalid entries");
            // Invalid entries are removed first, then a single registry startup item is registered
            // that runs the starter executable from the module directory.
            ScheduledStartupBackend.RemoveInvalidEntries();

            Log.Verbose(LogModule.ServiceHost, "Scheduled startup updating entries");
            var radminStartupItem = new RegistryStartupItem
            {
                Title = "TestScheduler",
                Value = string.Format("\"{0}\" -umh -stest", Path.Combine(GlobalFunctions.GetModuleDir(), "Dalrotia.Optimizer.Core.Common.Starter.exe"))
            };
            var startupItems = new List<IStartupItemBase>
            {
                radminStartupItem
            };
            ScheduledStartupBackend.Update(startupItems);
        }

        /// <summary>
        /// Builds the startup item, applies its optimized state through the backend, and saves the
        /// item to the App store; false only when the backend change fails.
        /// </summary>
        private bool ChangeItem(BootStoreItem item)
        {
            var startupItem = StartupItemBase.FromBootStoreItem(item);

            Log.Verbose(LogModule.ServiceHost, string.Format("Changing boot item {0} from state {1} to {2}", 
                startupItem.Title, startupItem.CurrentState, startupItem.OptimizedState));

            // Items in the Missing state skip the backend change but are still written to the
            // store.
            if (startupItem.CurrentState != BootStoreItemState.Missing && 
                !BootApplyBackend.ChangeStartupState(startupItem))
            {
                return false;
            }

            var fileStartupItem = startupItem as IFileStartupItem;
            // For file-based items the backend's backup file name is stored in SystemRestore, so
            // the caller has to read the earlier value before this call.
            if (fileStartupItem != null)
            {
                item.SystemRestore = fileStartupItem.BackupFile;
            }

            BootStoreService.UpdateItem(new BootStoreAddUpdateArgs
            {
                Location = BootStoreLocation.App,
                Item = item
            });
            return true;
        }

        /// <summary>
        /// Returns true for an empty list without creating a snapshot; returns false on snapshot
        /// failure or cancellation, leaving items already changed in their new state.
        /// </summary>
        private bool OptimizeStartupItems(List<BootApplyOptimizeItem> items, int sessionId, out bool anyPositiveChanges)
        {
            anyPositiveChanges = false;

            if (!items.Any())
            {
                return true;
            }

            var bootRestore = BootRestoreService;
            var snapshotResponse = bootRestore.NewSnapshot(new BootRestoreNewSnapshotArgs
            {
                SessionId = sessionId
            });
            if (snapshotResponse.Response != ResponseStatus.Success)
            {
                Log.Error(LogModule.ServiceHost, "Optimizing startup items failed: can't create a snapshot");
                return false;
            }

            BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.App });
            try
            {
                // Without HyperBoostMaxItems only NormalExe and Service items are processed; other
                // kinds are skipped.
                var showItemsWithNotEnabledFeature = ServiceHelper.IsFeatureEnabled(LicenseFeature.HyperBoostMaxItems, Container);

                var chandedItems = new List<IStartupItemBase>();

                foreach (var bootApplyItem in items)
                {
                    // Main holds the detected item with its original state; App holds records of
                    // items this service changed, matched by Key.
                    var oldItem = BootStoreService.GetItem(new BootStoreGetDeleteArgs
                    {
                        Location = BootStoreLocation.Main,
                        ItemId = bootApplyItem.Id
                    }).Item;

                    if (oldItem == null)
                    {
                        Log.Error(LogModule.ServiceHost,
                            string.Format("Can't optimize startup item with id {0}: item not found in db",
                                bootApplyItem.Id));
                        continue;
                    }

                    if (!showItemsWithNotEnabledFeature &&
                        oldItem.Kind != BootStoreItemKind.NormalExe &&
                        oldItem.Kind != BootStoreItemKind.Service)
                    {
                        Log.Verbose(LogModule.ServiceHost,
                            string.Format("Skipping startup item with id {0}: Feature is not enabled",
                                oldItem.Id));
                        continue;
                    }

                    var item = oldItem;
                    var appItemsOldId = BootStoreService.GetItemIdForKey(new BootStoreGetItemForIdArgs
                    {
                        Location = BootStoreLocation.App,
                        ItemKey = oldItem.Key
                    }).ItemId;

                    // When an App record exists it replaces the Main item as the base; an id with
                    // no record behind it is treated as -1, meaning no App record.
                    if (appItemsOldId >= 0)
                    {
                        var existingAppItem = BootStoreService.GetItem(new BootStoreGetDeleteArgs
                        {
                            Location = BootStoreLocation.App,
                            ItemId = appItemsOldId
                        }).Item;

                        if (existingAppItem != null)
                        {
                            item = existingAppItem;
                        }
                        else
                        {
                            Log.Error(LogModule.ServiceHost,
                                string.Format("Can't check optimized startup item with id {0}: item not found in db", appItemsOldId));
                            appItemsOldId = -1;
                        }
                    }

                    // If the App record's optimized state no longer equals the Main item's
                    // original state, the Main data is used under the App id; item and oldItem
                    // then point to one object.
                    if (appItemsOldId >= 0 &&
                        item.OptimizedState != oldItem.OriginalState)
                    {
                        long tmpId = item.Id;
                        item = oldItem;
                        item.Id = tmpId;
                    }

                    // Checked once per item before any change, so a cancel stops between items and
                    // the finally block still ends the App update.
                    if (_optimizeCancellationTokenSource.Token.IsCancellationRequested)
                    {
                        return false;
                    }

                    // Compares the Main item's stored optimized state with the requested one
                    // before either is overwritten; a later successful change with this true sets
                    // anyPositiveChanges.
                    var optimizedStateUnchanged = oldItem.OptimizedState == bootApplyItem.NewState;
                    
                    if (appItemsOldId >= 0)
                    {
                        // Keep the original state in the db
                        item.OriginalState = oldItem.OriginalState;
                    }

                    item.OptimizedState = bootApplyItem.NewState;

                    // oldItem is copied with the App id and both states so the snapshot entry
                    // matches what is about to be written; if adding it to the snapshot fails, the
                    // item is left unchanged.
                    oldItem.Id = item.Id;
                    oldItem.OptimizedState = item.OptimizedState;
                    oldItem.OriginalState = item.OriginalState;

                    var restoreResponse = bootRestore.AddItem(new BootRestoreAddArgs
                    {
                        SnapshotId = snapshotResponse.Id,
                        Item = oldItem
                    });
                    if (restoreResponse.Response != ResponseStatus.Success)
                    {
                        continue;
                    }

                    // Saved before ChangeItem, which may overwrite SystemRestore with a new backup
                    // file name.
                    var originalFileName = item.SystemRestore;

                    var result = ChangeItem(item);
                    if (result)
                    {
                        // The startup item sent to scheduled startup carries the earlier backup
                        // file name when there was one, not the one ChangeItem just wrote.
                        var startupItem = StartupItemBase.FromBootStoreItem(item);
                        var itemAsFile = startupItem as FileStartupItem;
                        if (itemAsFile != null &&
                            !String.IsNullOrEmpty(originalFileName))
                        {
                            itemAsFile.BackupFile = originalFileName;
                        }
                        
                        chandedItems.Add(startupItem);

                        // Setting an item back to Enabled deletes its App record; any other state
                        // updates the existing record or adds a new one.
                        if ((item.OptimizedState == BootStoreItemState.Enabled) && 
                            (appItemsOldId >= 0))
                        {
                            var deleteArgs = new BootStoreGetDeleteArgs
                            {
                                Location = BootStoreLocation.App,
                                ItemId = item.Id
                            };

                            var deleteResponse = BootStoreService.DeleteItem(deleteArgs).Response;
                            if (deleteResponse != ResponseStatus.Success)
                            {
                                Log.Error(LogModule.ServiceHost, string.Format("Can't delete BootStoreItem with id={0} after chaning it", appItemsOldId));
                            }
                        }
                        else
                        {
                            var addArgs = new BootStoreAddUpdateArgs
                            {
                                Location = BootStoreLocation.App,
                                Item = item
                            };
                            var response = (appItemsOldId >= 0) ? BootStoreService.UpdateItem(addArgs).Response : BootStoreService.AddItem(addArgs).Response;
                            if (response != ResponseStatus.Success)
                            {
                                Log.Error(LogModule.ServiceHost, string.Format("Can't add/update BootStoreItem with id={0} after chaning it", appItemsOldId));
                            }
                        }

                        if (optimizedStateUnchanged)
                        {
                            anyPositiveChanges = true;
                        }
                    }
                }

                // Scheduled startup is updated only when at least one item changed, and its result
                // feeds SetupStarter.
                if (chandedItems.Any())
                {
                    SetupStarter(ScheduledStartupBackend.Update(chandedItems));
                }
            }
            finally
            {
                BootStoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.App });
            }

            return true;
        }

        /// <summary>
        /// Stores 1 in ScheduledStartup when the scheduler manages the items, otherwise 0; the read
        /// defaults to 1, so a missing value also leaves the registry untouched.
        /// </summary>
        private void SetupStarter(bool managedByScheduler)
        {
            var settingsKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "BootOptimizer");

            if (managedByScheduler)
            {
                // The starter is already active
                if (RegistryBackend.ReadInteger(settingsKey, "ScheduledStartup", Convert.ToInt32("1")) == 1)
                {
                    return;
                }

                RegistryBackend.SetValue(settingsKey, "ScheduledStartup", 1, RegistryValueKind.DWord);

                return;
            }

            RegistryBackend.SetValue(settingsKey, "ScheduledStartup", 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Returns false only on cancellation. If the defragmenter is already running, the
        /// pre-defrag script and a new start are skipped and the running job is followed instead.
        /// </summary>
        private bool StartupDefragment(int sessionId)
        {
            var defragmenterStatus = DefragmenterService.GetStatus();
            if (defragmenterStatus.Response != ResponseStatus.Running)
            {
                _predefragmenterProgress = 0;
                _stage = BootOptimizationStage.PreDefragmentationScript;

                // The event stops the time-based progress task once the script ends or is
                // cancelled, so progress does not keep rising afterwards.
                var preDefragmentScriptFinishedEvent = new AutoResetEvent(false);
                Core.Common.Library.TaskFactory.Start("PreDefragmentScriptFakeProgress", () =>
                {
                    for (int i = 0, totalSeconds = PreDefragmentAverageDuration/1000, sleepSeconds = 1; i < totalSeconds; i += sleepSeconds)
                    {
                        if (preDefragmentScriptFinishedEvent.WaitOne(0))
                        {
                            return;
                        }

                        _optimizeCancellationTokenSource.Token.WaitHandle.WaitOne(sleepSeconds*1000);
                        // Each step adds 40 / 15 points: after step i = 0 progress is 2.67, and
                        // after i = 14 it reaches 40.
                        _predefragmenterProgress = Convert.ToSingle((i + sleepSeconds)*(PreDefragmentProgressShare/totalSeconds));
                    }
                });

                // Run Pre-Defrag script
                BootOptimizerScripts.Run(UltraBootOptimizationStage.StartupDefragmentationStart);

                // Polls every 500 ms; on cancel the script is cancelled and the progress task
                // released before returning.
                while (BootOptimizerScripts.IsRunning())
                {
                    var token = _optimizeCancellationTokenSource.Token;
                    token.WaitHandle.WaitOne(500);
                    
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
            _stage = BootOptimizationStage.Defragmentation;

            // The status is read again after starting so the loop below sees Running when the
            // start succeeded.
            if (defragmenterStatus.Response != ResponseStatus.Running)
            {
                StartDefragmentation();
                defragmenterStatus = DefragmenterService.GetStatus();
            }

            while (defragmenterStatus.Response == ResponseStatus.Running)
            {
                // WaitOne returns true when the token is cancelled, which also ends the wait
                // early; the defrag is then cancelled with BootApply as requester.
                var cancelationRequested = _optimizeCancellationTokenSource.Token.WaitHandle.WaitOne(500);
                if (cancelationRequested)
                {
                    DefragmenterService.Cancel(new CancelDefragmenterArgs
                    {
                        Requester = DefragRequester.BootApply
                    });
                    return false;
                }
                defragmenterStatus = DefragmenterService.GetStatus();
            }


            // The callback passed to the end-stage script run resets RestartsLeft to
            // NumberOfRestarts (default 5) and shows the restart window popup.
            BootOptimizerScripts.Run(UltraBootOptimizationStage.StartupDefragmentationEnd,
                () =>
                {
                    var bootOptimizerRegKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "BootOptimizer");
                    var restartsNumber = RegistryBackend.ReadInteger(bootOptimizerRegKey, "NumberOfRestarts",
                        Convert.ToInt32("5"));
                    RegistryBackend.SetValue(bootOptimizerRegKey, "RestartsLeft", restartsNumber, RegistryValueKind.DWord);

                    ShowRestartsPopup(PopupModeRestartWindow, sessionId); 
                }
                );

            return true;
        }

        /// <summary>
        /// Subscribes a progress handler that feeds GetStatus, then starts a boot-time defrag of
        /// only the system drive.
        /// </summary>
        private void StartDefragmentation()
        {
            Log.Info(LogModule.ServiceHost, "BootOptimizer.StartDefragmentation");
            DefragmenterService.OnProgress += (sender, args) =>
            {
                _degragmenterProgress = args.Progress;
            };

            var defragmenterArgs = new StartDefragmenterArgs
            {
                Requester = DefragRequester.BootApply,
                Drives = new List<DefragmenterDrive>{new DefragmenterDrive
                                    {
                                        Drive = GlobalFunctions.GetSystemDrive(),
                                        ItemsCount = 0,
                                        Mode = DefragmenterMode.BootTime,
                                    }   
                }

            };
            DefragmenterService.Start(defragmenterArgs);
        }

        /// <summary>
        /// The handler unsubscribes on its first call, so it acts once per subscription.
        /// </summary>
        private void OnSystemIsReady(object sender, BootTimeSystemIsReadyEventArgs eventArgs)
        {
            Log.Verbose(LogModule.ServiceHost, "BootApply: SystemIsReady");
            BootTimeService.SystemIsReady -= OnSystemIsReady;

            // Relies on _restartsLeft having been read by Initialize; before that it is -1 and
            // nothing happens.
            if (!HyperBoostInProgress())
            {
                return;
            }

            Log.Verbose(LogModule.ServiceHost, "BootApply: Restart stage");
            BootOptimizerScripts.ExecuteStage(UltraBootOptimizationStage.RestartCount);
            ShowRestartsPopup(PopupModeRestartStage, eventArgs.SessionId);
        }
        
        private bool HyperBoostInProgress()
        {
            return _restartsLeft > 0;
        }

        /// <summary>
        /// Reads restart settings from the registry and asks the host commands client to start the
        /// popup executable next to this assembly in the given session.
        /// </summary>
        private void ShowRestartsPopup(int mode, int sessionId)
        {
            Log.Verbose(LogModule.ServiceHost, string.Format("Showing popup {0} in session {1}", mode, sessionId));

            // Session ids of 0 or below are skipped, so no popup is shown there.
            if (sessionId <= 0)
            {
                return;
            }
            
            var bootOptimizerRegKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "BootOptimizer");
            var restartsNb = RegistryHelper.ReadInteger(bootOptimizerRegKey, "NumberOfRestarts", "5");
            var restartsLeft = RegistryHelper.ReadInteger(bootOptimizerRegKey, "RestartsLeft", -1);
            var countdown = RegistryHelper.ReadInteger(bootOptimizerRegKey, "SecondsToRestart", "15");

            // Arguments are mode, total restarts, restarts left and countdown seconds, e.g. "1 5 2
            // 15" with the defaults and two restarts left.
            var allArguments = String.Format("{0} {1} {2} {3}", mode, restartsNb, restartsLeft, countdown);
            var commandsClient = new OptimizerHostCommandsClient();
            // If the connection fails the popup is skipped without an error.
            if (!commandsClient.Connect())
            {
                return;
            }

            var commandArguments = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.Optimizer.UI.Popup.exe");

            commandsClient.StartProcess("OptimizerPopupBootRestartsWindow" + mode, commandArguments, "RestartsWindow " + allArguments, sessionId);

            commandsClient.Disconnect();
        }
    }
}
