/*
 * Runs boot optimization for the host service and reports its progress: startup items are changed,
 * scheduled startup is refreshed, and optional restore-point creation and system-drive
 * defragmentation run around them. Optimize starts the work on a background task and returns at
 * once. Callers poll GetStatus, which turns the shared _stage, _isBusy and progress fields into a
 * percentage, and Cancel signals the shared cancellation token that the worker checks between
 * steps. After defragmentation, a registry-held restart countdown drives a popup that Initialize
 * and the SystemIsReady handler show again on later boots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;
using Dalrotia.SystemSpeedup.Core.Host.Services.Backends;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;

using Microsoft.Practices.Unity;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class HostBootApplyService : HostBaseService
    {
        /// <summary>
        /// Injected service dependencies; they must all be assigned before the public commands are
        /// called, since none of them are checked for null.
        /// </summary>
        public IAcpService AcpService { get; set; }
        public IBootStoreServiceHost BootStoreService { get; set; }
        public IBootRestoreServiceHost BootRestoreService { get; set; }
        public IBootTimeServiceHost BootTimeService { get; set; }
        public IDefragmenterServiceHost DefragmenterService { get; set; }
        public ISystemRestoreServiceHost SystemRestoreService { get; set; }
        public IMixpanelServiceHost MixpanelService { get; set; }

        public IBootApplyBackend BootApplyBackend { get; set; }
        public IRegistryBackend RegistryBackend { get; set; }
        public IFileSystemBackend FileSystemBackend { get; set; }
        public IScheduledStartupBackend ScheduledStartupBackend { get; set; }

        /// <summary>
        /// BootTimeService must already be assigned when a non-null Container is set, because the
        /// setter subscribes to its SystemIsReady event.
        /// </summary>
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                _container = value;
                if (_container != null)
                {
                    BootTimeService.SystemIsReady += OnSystemIsReady;
                }
            }
        }

        /// <summary>
        /// Changes one startup item inside a Machine boot-store update bracket. It returns Failed
        /// if the backend change fails and Success otherwise.
        /// </summary>
        public DefaultResponse OptimizeItem(BootApplyOptimizeItemArgs args)
        {
            DefaultResponse response = new DefaultResponse
            {
                Response = EResponse.Failed
            };

            // The matching EndUpdate is in the finally block, so the bracket is closed even on the
            // early Failed return or an exception.
            BootStoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Machine });
            try
            {
                BootApplyBackend.SessionId = args.SessionId;

                if (!ChangeItem(args.Item))
                {
                    return response;
                }

                // The boolean from ScheduledStartupBackend.Update is passed to SetupStarter, which
                // records in the registry whether startup is scheduler-managed.
                SetupStarter(ScheduledStartupBackend.Update(new List<IStartupItemBase> { StartupItemBase.FromBootStoreItem(args.Item) }));

                response.Response = EResponse.Success;
            }
            finally
            {
                BootStoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Machine });
            }

            return response;
        }

        /// <summary>
        /// Returns Success as soon as the work is queued, not when it finishes; the real outcome is
        /// read through GetStatus. A second call while a run is active gets Busy, and an unlicensed
        /// call gets Forbidden.
        /// </summary>
        public DefaultResponse Optimize(BootApplyOptimizeArgs args)
        {
            if (_isBusy)
            {
                Log.Warning(LogModule.BootOptimizer, "Boot Optimization is already in progress");

                return new DefaultResponse
                {
                    Response = EResponse.Busy
                };
            }

            if (!ServiceHelper.IsFeatureEnabled(LicenseFeature.BootOptimizer, Container))
            {
                Log.Warning(LogModule.BootOptimizer, "Boot Optimization is not allowed");

                return new DefaultResponse
                {
                    Response = EResponse.Forbidden
                };
            }
            // Set before the task starts and cleared only in the continuation, so GetStatus
            // reports Busy for the whole run, including a canceled one.
            _isBusy = true;

            BootApplyBackend.SessionId = args.SessionId;

            Log.Info(LogModule.BootOptimizer, "BootOptimizer.Optimize");

            // A fresh token source per run; Cancel and StartupDefragment both read this field.
            _optimizeCancellationTokenSource = new CancellationTokenSource();

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                TaskFactory.Start("ACP-BootOptimizerOptimizeStart", () =>
                {
                    AcpService.AddStatus("ok", StatusTexts.StartBootOptimize);
                });

                // Restore-point creation is polled every 500 ms until Idle and cannot be
                // interrupted; cancellation is checked only after it finishes.
                if (args.CreateRestorePoint)
                {
                    _stage = BootOptimizationStage.RestorePointCreating;
                    Log.Info(LogModule.BootOptimizer, "Creating system restore point");

                    SystemRestoreService.StartCreate(new SystemRestoreStartCreateArgs
                    {
                        Name = args.RestorePointName
                    });
                    while (SystemRestoreService.GetCreateStatus().Status != SystemRestoreCreateStatus.Idle)
                    {
                        Thread.Sleep(500);
                    }
                }

                if (_optimizeCancellationTokenSource.Token.IsCancellationRequested)
                {
                    return;
                }

                _stage = BootOptimizationStage.BootApplying;

                bool restartRequired = false;
                // OptimizeStartupItems can clear the run by returning false, which skips
                // everything below. It also sets restartRequired, which is used later for the
                // Optimized flag.
                if (!OptimizeStartupItems(args.Items, args.SessionId, ref restartRequired))
                {
                    return;
                }

                UpdateScheduledStartup();

                if (args.CreateRestorePoint)
                {
                    Log.Info(LogModule.BootOptimizer, "Finalizing system restore point");

                    // FinishCreate closes the restore point opened before the items were changed,
                    // and the loop waits for it to reach Idle again.
                    SystemRestoreService.FinishCreate();
                    while (SystemRestoreService.GetCreateStatus().Status != SystemRestoreCreateStatus.Idle)
                    {
                        Thread.Sleep(500);
                    }
                }

                if (_optimizeCancellationTokenSource.Token.IsCancellationRequested)
                {
                    return;
                }

                // Defragmentation runs only for user-initiated runs that the license allows. A
                // false return means the run was canceled, so the Completed stage is never
                // reached.
                if (ServiceHelper.IsOptimizationAllowed(LicenseFeature.SmartDeframenter, Container)
                    && args.Mode == BootOptimizeMode.UserInitiated)
                {
                    if (!StartupDefragment(args.SessionId))
                    {
                        return;
                    }
                }

                // The Optimized marker is written only when items needed a restart and the run was
                // started by the system.
                if (restartRequired && args.Mode == BootOptimizeMode.SystemInitiated)
                {
                    RegistryBackend.SetValue(_bootOptimizerRegKey, "Optimized", 1, RegistryValueKind.DWord);
                }

                _stage = BootOptimizationStage.Completed;

                // The status text depends on the item count. For example, 0 items gives
                // StopBootOptimize, 1 gives SelectStartupDisabled, and 3 gives StartBottActive
                // with the count 3.
                switch (args.Items.Count)
                {
                    case 0:
                        TaskFactory.Start("ACP-BootOptimizerOptimizeStop", () =>
                        {
                            AcpService.AddStatus("ok", StatusTexts.StopBootOptimize);
                        });
                        break;
                    case 1:
                        TaskFactory.Start("ACP-BootOptimizerOptimizeStop", () =>
                        {
                            AcpService.AddStatus("ok", StatusTexts.SelectStartupDisabled, true, args.Items.Count);
                        });
                        break;
                    default:
                        TaskFactory.Start("ACP-BootOptimizerOptimizeStop", () =>
                        {
                            AcpService.AddStatus("ok", StatusTexts.StartBottActive, true, args.Items.Count);
                        });
                        break;
                }

                TaskFactory.Start("Update boot optimizer AI after optimization", () =>
                {
                    Container.Resolve<IBootOptimizerAI>().SendOptimizationEvent();
                });
            }, _optimizeCancellationTokenSource.Token, null).ContinueWith((onFinish) =>
            {
                // Runs after the worker ends by any path. A completed run keeps the Completed
                // stage so pollers still see 100; a canceled or aborted run drops back to Idle.
                _isBusy = false;

                if (_stage != BootOptimizationStage.Completed)
                {
                    _stage = BootOptimizationStage.Idle;
                }
            });

            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        /// <summary>
        /// When no run is active this is a no-op that returns Success. Otherwise it marks the stage
        /// UserCanceled and signals the token; the worker stops at its next check.
        /// </summary>
        public DefaultResponse Cancel()
        {
            if (!_isBusy)
            {
                return new DefaultResponse
                {
                    Response = EResponse.Success
                };
            }

            _stage = BootOptimizationStage.UserCanceled;
            try
            {
                // Exceptions from Cancel, for example on a disposed source, are swallowed so the
                // caller still gets Canceled.
                _optimizeCancellationTokenSource.Cancel();
            }
            catch (Exception)
            {
            }

            return new DefaultResponse
            {
                Response = EResponse.Canceled
            };
        }

        /// <summary>
        /// Maps the stage to a 0–100 percentage. The stages split the range as 5, 10, 15–55 for the
        /// pre-defragment script and 55–100 for defragmentation.
        /// </summary>
        public BootOptimizerCommandStatusResponse GetStatus()
        {
            float progress;
            switch (_stage)
            {
                case BootOptimizationStage.RestorePointCreating:
                    progress = 5;
                    break;
                case BootOptimizationStage.BootApplying:
                    progress = 10;
                    break;
                case BootOptimizationStage.Defragmenting:
                    // _predefragmenterProgress runs from 0 to 40. For example, after 6 of the 15
                    // simulated seconds it is 6*40/15 = 16, giving 31.
                    progress = 15 + _predefragmenterProgress * 1;
                    break;
                case BootOptimizationStage.Defragmenting2:
                    // The defragmenter's 0–100 progress is scaled into the last 45 points. For
                    // example, 50 gives 55 + 50*45/100 = 77.5.
                    progress = 55 + _degragmenterProgress * 45 / 100.0f;
                    break;
                case BootOptimizationStage.Completed:
                    progress = 100;
                    break;
                default:
                    progress = 0;
                    break;
            }

            BootOptimizerCommandStatusResponse boostOptimizerGetStatusResponse =
                new BootOptimizerCommandStatusResponse
                {
                    Stage = _stage,
                    Progress = progress
                };

            // A run being canceled still reports Canceled until the continuation clears _isBusy,
            // after which it reports Ready.
            if (_isBusy)
            {
                boostOptimizerGetStatusResponse.Response = _stage == BootOptimizationStage.UserCanceled
                    ? EResponse.Canceled
                    : EResponse.Busy;
            }
            else
            {
                boostOptimizerGetStatusResponse.Response = EResponse.Ready;
            }

            return boostOptimizerGetStatusResponse;
        }

        /// <summary>
        /// Decrements the registry restart countdown and shows popup mode 1 when restarts remain.
        /// It also loads _restartsLeft, which OnSystemIsReady depends on.
        /// </summary>
        public DefaultResponse Initialize(BootApplyInitializeArgs args)
        {
            TriggerRestartsPopup(args.SessionId);

            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        /// <summary>
        /// -1 means no restart countdown is known until TriggerRestartsPopup reads the registry.
        /// </summary>
        public HostBootApplyService()
        {
            _restartsLeft = -1;
            _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, "BootOptimizer");
        }

        /// <summary>
        /// For example, a stored RestartsLeft of 3 is written back as 2 and popup 1 is shown. A
        /// stored 1 becomes 0, so HyperBoostInProgress is false for this boot.
        /// </summary>
        private void TriggerRestartsPopup(int sessionId)
        {
            _restartsLeft = RegistryBackend.ReadInteger(_bootOptimizerRegKey, "RestartsLeft", -1);

            // Both a missing value (default -1) and zero stop here without writing anything.
            if (_restartsLeft <= 0)
            {
                return;
            }

            RegistryBackend.SetValue(_bootOptimizerRegKey, "RestartsLeft", --_restartsLeft, RegistryValueKind.DWord);
            Log.Info(LogModule.BootOptimizer, "Restarts left: " + _restartsLeft);

            ShowRestartsPopup(1, sessionId);
        }

        /// <summary>
        /// Refreshes the scheduler entries only while the ScheduledStartup value is absent; once
        /// SetupStarter has written 0 or 1, the method logs and returns.
        /// </summary>
        private void UpdateScheduledStartup()
        {
            bool managedByScheduler = !RegistryBackend.ValueExists(_bootOptimizerRegKey, "ScheduledStartup");

            if (!managedByScheduler)
            {
                Log.Warning(LogModule.BootOptimizer, "Scheduled startup is disabled");

                return;
            }

            Log.Verbose(LogModule.BootOptimizer, "Scheduled startup removing invalid entries");
            ScheduledStartupBackend.RemoveInvalidEntries();
            Log.Verbose(LogModule.BootOptimizer, "Scheduled startup updating entries");
            // Registers a single TestScheduler entry that runs the starter executable from the
            // module directory with fixed arguments.
            ScheduledStartupBackend.Update(new List<IStartupItemBase>
            {
                new RegistryStartupItem
                {
                    Title = "TestScheduler",
                    Value = string.Format("\"{0}\" -umh -stest", Path.Combine(GlobalFunctions.GetModuleDir(), "Dalrotia.SystemSpeedup.Core.Common.Starter.exe")),
                }
            });
        }

        /// <summary>
        /// Applies one item's new startup state. The boot store is updated only if the backend
        /// change succeeds.
        /// </summary>
        private bool ChangeItem(BootStoreItem item)
        {
            IStartupItemBase baseItem = StartupItemBase.FromBootStoreItem(item);

            if (!BootApplyBackend.ChangeStartupState(baseItem))
            {
                return false;
            }

            // For file-based items, the backend's backup file path is stored in the item's
            // SystemRestore field before the item is saved.
            var fileStartupItem = baseItem as IFileStartupItem;
            if (fileStartupItem != null)
            {
                item.SystemRestore = fileStartupItem.BackupFile;
            }

            BootStoreService.UpdateItem(new BootStoreAddUpdateArgs
            {
                Location = BootStoreLocation.Machine,
                Item = item
            });

            return true;
        }

        /// <summary>
        /// Records whether startup is scheduler-managed. A missing value reads as the default 1, so
        /// for a managed result nothing is written and the value stays absent.
        /// </summary>
        private void SetupStarter(bool managedByScheduler)
        {
            string regKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, "BootOptimizer");

            if (managedByScheduler)
            {
                if (RegistryBackend.ReadInteger(regKey, "ScheduledStartup", Convert.ToInt32("1")) == 1)
                {
                    return;
                }
                RegistryBackend.SetValue(regKey, "ScheduledStartup", 1, RegistryValueKind.DWord);
            }
            else
            {
                // An explicit 0 here also makes UpdateScheduledStartup skip later runs, because it
                // only checks whether the value exists.
                RegistryBackend.SetValue(regKey, "ScheduledStartup", 0, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Runs the pre-defragment script, the defragmenter and then the post-defragment script. It
        /// returns false as soon as cancellation is seen. If the defragmenter is already busy, the
        /// script step is skipped and the existing run is waited on.
        /// </summary>
        private bool StartupDefragment(int sessionId)
        {
            DefragmenterGetStatusResponse status = DefragmenterService.GetStatus();
            if (status.Response != EResponse.Busy)
            {
                _predefragmenterProgress = 0;
                _stage = BootOptimizationStage.Defragmenting;
                AutoResetEvent preDefragmentScriptFinishedEvent = new AutoResetEvent(false);
                // Progress is simulated because the script reports none. The simulation stops
                // early when the finished event is set.
                TaskFactory.Start("PreDefragmentScriptFakeProgress", () =>
                {
                    // Up to 15 steps, each waiting up to a second on the cancellation handle. The
                    // handle returns at once after cancel, so the remaining steps run through
                    // quickly up to 40.
                    for (int seconds = 15, count = 1; count <= seconds && !preDefragmentScriptFinishedEvent.WaitOne(0); ++count)
                    {
                        _optimizeCancellationTokenSource.Token.WaitHandle.WaitOne(1000);
                        _predefragmenterProgress = Convert.ToSingle((double)count * 40 / seconds);
                    }
                });
                BootOptimizerScripts.Run(UltraBootOptimizationStage.PreDefragment);
                while (BootOptimizerScripts.IsRunning())
                {
                    _optimizeCancellationTokenSource.Token.WaitHandle.WaitOne(500);
                    // On cancel the script is stopped and the simulation is released before
                    // returning.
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
            _stage = BootOptimizationStage.Defragmenting2;
            // Defragmentation is started only if none was running; otherwise the loop below just
            // waits for the existing run.
            if (status.Response != EResponse.Busy)
            {
                StartDefragmentation();

                status = DefragmenterService.GetStatus();
            }
            while (status.Response == EResponse.Busy)
            {
                // WaitOne returns true only when the token is canceled. In that case the
                // defragmenter run is canceled on behalf of this requester.
                if (_optimizeCancellationTokenSource.Token.WaitHandle.WaitOne(500))
                {
                    DefragmenterService.Cancel(new CancelDefragmenterArgs { Requester = DefragRequester.SystemSpeedup });

                    return false;
                }
                status = DefragmenterService.GetStatus();
            }

            // After the post-defragment script, the callback resets RestartsLeft to
            // NumberOfRestarts (default 5) and shows popup mode 0. This starts the countdown that
            // Initialize decrements on later boots.
            BootOptimizerScripts.Run(UltraBootOptimizationStage.PostDefragment, () =>
            {
                string regKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, "BootOptimizer");
                int restarts = RegistryBackend.ReadInteger(regKey, "NumberOfRestarts", Convert.ToInt32("5"));
                RegistryBackend.SetValue(regKey, "RestartsLeft", restarts, RegistryValueKind.DWord);
                ShowRestartsPopup(0, sessionId);
            });

            return true;
        }

        private void StartDefragmentation()
        {
            Log.Info(LogModule.BootOptimizer, "BootOptimizer.StartDefragmentation");

            // The handler feeds _degragmenterProgress, which GetStatus scales into the 55–100
            // range.
            DefragmenterService.OnProgress += (sender, args) =>
            {
                _degragmenterProgress = args.Progress;
            };

            DefragmenterService.Start(new StartDefragmenterArgs
            {
                Requester = DefragRequester.SystemSpeedup,
                Drives = new List<DefragmenterDrive>
                {
                    new DefragmenterDrive
                    {
                        // Only the system drive is queued, in Fastboot mode.
                        Drive = GlobalFunctions.GetSystemDrive(),
                        ItemsCount = 0,
                        Mode = DefragmenterMode.Fastboot
                    }
                }
            });
        }

        /// <summary>
        /// Runs the PostRestart script stage and popup mode 2 once the system is ready, but only
        /// while the restart countdown is above zero.
        /// </summary>
        private void OnSystemIsReady(object sender, BootTimeSystemIsReadyEventArgs eventArgs)
        {
            Log.Verbose(LogModule.BootOptimizer, "BootApply: SystemIsReady");

            // Unsubscribes first, so each subscription from the Container setter fires at most
            // once.
            BootTimeService.SystemIsReady -= OnSystemIsReady;

            if (!HyperBoostInProgress())
            {
                return;
            }

            Log.Verbose(LogModule.BootOptimizer, "BootApply: Restart stage");
            BootOptimizerScripts.ExecuteStage(UltraBootOptimizationStage.PostRestart);

            ShowRestartsPopup(2, eventArgs.SessionId);
        }

        /// <summary>
        /// Depends on _restartsLeft as loaded and decremented by TriggerRestartsPopup. If
        /// Initialize has not run, it still holds -1 and this returns false.
        /// </summary>
        private bool HyperBoostInProgress()
        {
            return _restartsLeft > 0;
        }

        /// <summary>
        /// Launches the popup executable in the given user session through the host commands
        /// client. Mode 0 follows defragmentation, 1 follows Initialize and 2 follows a restart.
        /// </summary>
        private void ShowRestartsPopup(int mode, int sessionId)
        {
            Log.Verbose(LogModule.BootOptimizer, string.Format("Showing popup {0} in session {1}", mode, sessionId));
            // A session id of zero or below has no user desktop to show the popup on, so nothing
            // is launched.
            if (sessionId <= 0)
            {
                return;
            }

            string regKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, "BootOptimizer");
            int numberOfRestarts = RegistryHelper.ReadInteger(regKey, "NumberOfRestarts", "5");
            int restartsLeft = RegistryHelper.ReadInteger(regKey, "RestartsLeft", -1);
            int secondsToClose = RegistryHelper.ReadInteger(regKey, "SecondsToRestart", "15");
            // For example, mode 2 with defaults and 3 restarts left gives "2 5 3 15".
            string args = string.Format("{0} {1} {2} {3}", mode, numberOfRestarts, restartsLeft, secondsToClose);

            OptimizerHostCommandsClient client = new OptimizerHostCommandsClient();
            if (client.Connect())
            {
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                           "Dalrotia.SystemSpeedup.UI.Popup.exe");
                // The mode is appended to the process name, so each popup kind is registered under
                // its own name. If Connect fails, nothing is shown.
                client.StartProcess("SystemSpeedupPopupBootRestartsWindow" + mode, path, "RestartsWindow " + args,
                                    sessionId);
                client.Disconnect();
            }
        }
    }
}
