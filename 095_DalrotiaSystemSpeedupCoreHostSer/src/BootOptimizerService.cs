// ReSharper disable RedundantUsingDirective
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using DefragDatabase = Dalrotia.SystemSpeedup.Core.Host.Database;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using SpeedupInterface = Dalrotia.SystemSpeedup.Core.Services.Interface;
using System.Reflection;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Cleaner = Dalrotia.SystemSpeedup.Core.Common.Library.Cleaner;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

// ReSharper restore RedundantUsingDirective

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class BootOptimizerService : HostPipeService,
                                        SpeedupInterface.IBootOptimizerServiceCommunication,
                                        SpeedupInterface.IBootOptimizerServiceBase,
                                        SpeedupInterface.ICleanOptimizedStartupEntries
    {
        /// <summary>
        /// Table of analyzed startup items. StartOptimizeStartupItems snapshots it, GetItems lists
        /// it for display and DeleteItemsFromDb removes rows from it by Id.
        /// </summary>
        private const string ResultsTableName = "BootOptimizerItems";
        /// <summary>
        /// Boot-time history table. AddBootTime inserts one row per measured boot,
        /// UpdateHistoryInDB bulk-inserts rows read from the event log, and ReadHistoryFromDB reads
        /// them back for GetBootHistory.
        /// </summary>
        private const string HistoryTableName = "BootOptimizerHistory";
        /// <summary>
        /// Startup guard table, read into _startupGuardItems at the start of optimization together
        /// with the results table.
        /// </summary>
        private const string StartupGuardTableName = "StartupGuardItems";

        /// <summary>
        /// How long the constructor's fallback task waits for OnSystemReady to cancel it before it
        /// shows the restarts popup itself: 120*1000 = 120000 ms, two minutes.
        /// </summary>
        private const int SystemReadyMaxWaitTime = 120*1000; // ms

        #region private fields

        /// <summary>
        /// Cancels the delayed backend start scheduled by InitDelayedLoadThread. Dispose cancels
        /// it, so a start still waiting on its delay does not run after disposal.
        /// </summary>
        private readonly CancellationTokenSource _delayLoadCancellationToken = new CancellationTokenSource();

        /// <summary>
        /// Resolved lazily and cached by GetBackend; it stays null while the container has no
        /// registration for IBootOptimizerBackend.
        /// </summary>
        private IBootOptimizerBackend _backend;
        /// <summary>
        /// Resolved when Container is injected. The optimization steps suspend it for the duration
        /// of the run and resume it at the end.
        /// </summary>
        private StartupGuardService _startupGuardService;

        /// <summary>
        /// Non-null only between StartOptimizeStartupItems and FinishOptimizeStartupItems.
        /// DeleteItemsFromDb refuses to delete while it is set, so rows are not removed during an
        /// optimization.
        /// </summary>
        private DatabaseBackendExecuteResults _itemsToOptimize;
        private DatabaseBackendExecuteResults _startupGuardItems;

        private IUnityContainer _container;

        private readonly BootOptimizerWatcher _watcher;

        /// <summary>
        /// Created on the first Analyze and reused afterwards, with SessionId overwritten on each
        /// call. FinishOptimizeStartupItems reads that SessionId, so it relies on Analyze having
        /// created the collector first.
        /// </summary>
        private Utilities.BootOptimizerCollector _collector;

        /// <summary>
        /// Current optimization stage. Analyze, Optimize, Stop and the Optimize continuation write
        /// it, and GetStatus turns it into a progress percentage.
        /// </summary>
        private SpeedupInterface.BootOptimizationStage _stage;
        /// <summary>
        /// Last percentage reported by the defragmenter's OnProgress event. GetStatus scales it
        /// into the 15..100 range during the Defragmentation stage.
        /// </summary>
        private float _degragmenterProgress;

        /// <summary>
        /// Non-null while a delayed-load task is pending. StartServicesDelayed uses it to avoid
        /// starting a second task, and the task sets it back to null when it ends.
        /// </summary>
        private Task _delayLoadThread;
        /// <summary>
        /// A new source is created on each Analyze and Optimize. Stop cancels whichever one was
        /// created last.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Created only in the constructor when restarts are pending. OnSystemReady cancels it,
        /// which stops the fallback popup timer.
        /// </summary>
        private readonly CancellationTokenSource _restartsCancellationTokenSource;

        /// <summary>
        /// Set once a restarts popup has been triggered. It is read and written under the lock on
        /// _watcher so the timer call and the boot-time call do not race.
        /// </summary>
        private bool _restartPopupIsTriggered;

        /// <summary>
        /// Set before Analyze or Optimize starts its background task and cleared in that task's
        /// continuation. Analyze, Optimize, DeleteItemsFromDb and GetStatus all read it.
        /// </summary>
        private bool _isBusy;

        #endregion

        #region constant values

        /// <summary>
        /// Registry path of the BootOptimizer settings section. RestartsLeft is read and deleted
        /// here to decide between the restarts popup and the "systemready.t" marker.
        /// </summary>
        private readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, SpeedupInterface.SettingsSections.BootOptimizer);

        #endregion

        #region Dependency Injection

        [Microsoft.Practices.Unity.Dependency]
        public SpeedupInterface.ISettingsService SettingsService { get; set; }

        [Microsoft.Practices.Unity.Dependency]
        public SpeedupInterface.ILicenseService LicenseService { get; set; }

        [Microsoft.Practices.Unity.Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Microsoft.Practices.Unity.Dependency]
        public SpeedupInterface.IMixpanelService MixpanelService { get; set; }

        [Microsoft.Practices.Unity.Dependency]
        public SpeedupInterface.ISystemRestoreService SystemRestoreService { get; set; }

        [Microsoft.Practices.Unity.Dependency]
        public SpeedupInterface.IDefragmenterService DefragmenterService { get; set; }

        [Microsoft.Practices.Unity.Dependency]
        public SpeedupInterface.IAcpService AcpService { get; set; }

        [Microsoft.Practices.Unity.Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            // Setting the container also resolves the startup guard service and casts it to the
            // concrete StartupGuardService. The cast throws InvalidCastException if a different
            // IStartupGuardService implementation is registered.
            set
            {
                _container = value;
                if (_container != null)
                {
                    _startupGuardService = (StartupGuardService)_container.Resolve<SpeedupInterface.IStartupGuardService>();
                }
            }
        }

        #endregion
        // ReSharper restore UnusedAutoPropertyAccessor.Global

        public BootOptimizerService()
        {
            // remove the session specific files, which does not exist anyway, because we didnt boot once since installing SUS
            if (Directory.Exists(UserModeHelper.FullSessionDir))
            {
                // File.Delete does not throw when the file is missing, so only the directory check
                // is needed before these calls.
                File.Delete(Path.Combine(UserModeHelper.FullSessionDir, "systemready"));
                File.Delete(Path.Combine(UserModeHelper.FullSessionDir, "systemready.t"));
            }

            // On systems older than Vista the constructor stops here. _watcher is then never
            // created and no boot time is measured, and OnSystemReady repeats the same version
            // check.
            if (GlobalFunctions.IsVistaOrHigher() == false)
            {
                return;
            }

            BootTimeHelper.SaveServiceAutoStartTime();

            // Fire-and-forget: the constructor does not wait for the shortcuts. AddBootTime
            // deletes them again once the system is ready.
            CreateTestShortcutsAsync();

            // start watching for "systemready" file
            _watcher = new BootOptimizerWatcher("systemready", OnSystemReady);

            // Open or removing the popup in case when a reboot was scheduled, but SUS service was started to late and "systemready" file was triggered already
            if (IsRestartsPopup())
            {
                // Fallback for a pending restart series: if the "systemready" event does not
                // cancel this token within SystemReadyMaxWaitTime, the popup is triggered by the
                // timer instead.
                _restartsCancellationTokenSource = new CancellationTokenSource();

                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    // WaitOne on the token's wait handle returns true as soon as OnSystemReady
                    // cancels the token, and false when the timeout elapses first.
                    var ticketFound = _restartsCancellationTokenSource.Token.WaitHandle.WaitOne(SystemReadyMaxWaitTime);
                    if (ticketFound == false)
                    {
                        Log.Info(LogModule.BootOptimizerService, "Service started too late, restart popup is actived by timer", true);
                        // The context value 1 marks the timer-triggered popup.
                        // TriggerRestartsPopup ignores another call with 1 once a popup has been
                        // triggered.
                        TriggerRestartsPopup(1);
                    }
                }, _restartsCancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Starts a background task that creates the test shortcuts. The token is local and never
        /// cancelled elsewhere, so the outcome depends only on TaskDelay.Wait.
        /// </summary>
        private void CreateTestShortcutsAsync()
        {
            // create shortcuts
            CancellationTokenSource cancelToken = new CancellationTokenSource();

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    // The shortcuts are created only when the wait reports true.
                    var wait = TaskDelay.Wait(cancelToken, TaskDelayItem.Immediate);
                    if (wait)
                    {
                        BootTimeHelper.CreateTestShortcuts();
                    }
                }, cancelToken.Token);
        }

        /// <summary>
        /// Resolves the backend on first use and caches it. It needs Container to be set first, and
        /// it returns null when no backend is registered; callers here use the result directly.
        /// </summary>
        private IBootOptimizerBackend GetBackend()
        {
            if (_backend == null && _container.IsRegistered<IBootOptimizerBackend>())
            {
                _backend = _container.Resolve<IBootOptimizerBackend>();
            }

            return _backend;
        }

        /// <summary>
        /// Watcher callback for the "systemready" file. It cancels the fallback timer so the timer
        /// cannot also trigger the popup, stops the watcher so it fires only once per service run,
        /// deletes the marker file and then records the boot time.
        /// </summary>
        private void OnSystemReady(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            if (GlobalFunctions.IsVistaOrHigher() == false)
            {
                return;
            }
            if (_restartsCancellationTokenSource != null)
            {
                _restartsCancellationTokenSource.Cancel();
            }

            _watcher.Stop();

            string fullFileName = Path.Combine(UserModeHelper.FullSessionDir, "systemready");
            if (File.Exists(fullFileName))
            {
                try
                {
                    // A failed delete is only logged, and the boot time is still recorded
                    // afterwards.
                    File.Delete(fullFileName);
                }
                catch (System.Exception exc)
                {
                    Log.Warning(LogModule.BootOptimizerService, "Cannot delete watch file: " + exc.Message);
                }
            }

            AddBootTime();
        }

        /// <summary>
        /// Test shortcuts are removed first. If a boot time has already been requested the method
        /// stops; otherwise the measurement runs in a callback once BootTimeHelper detects idle.
        /// </summary>
        private void AddBootTime()
        {
            BootTimeHelper.DeleteTestShortcuts();

            if (BootTimeHelper.IsBootTimeRequested())
            {
                return;
            }

            // The callback receives the seconds spent waiting for idle. The second argument, 300,
            // is passed through to ExecuteOnIdle unchanged.
            BootTimeHelper.ExecuteOnIdle(elapsedSeconds =>
                {
                    Log.Info(LogModule.BootOptimizerService, String.Format("Waited for idle {0} sec.", elapsedSeconds));

                    // A computed boot time of 0 ends the callback early. Nothing is stored,
                    // RestartsLeft is left alone and no marker file is written.
                    int bootTime = BootTimeHelper.CalcBootTime(elapsedSeconds);
                    if (bootTime == 0)
                    {
                        return;
                    }

                    // A missing value reads as -1. A value of 0 means a scheduled restart series
                    // has run out: the value is deleted and this boot is stored with Optimized =
                    // true. A missing value gives -1, so the boot is stored with Optimized =
                    // false.
                    int restartsLeft = RegistryHelper.ReadInteger(_bootOptimizerRegKey, SpeedupInterface.BootOptimizerKeys.RestartsLeft, -1);
                    var wasScheduledRestart = restartsLeft == 0;
                    if (wasScheduledRestart)
                    {
                        RegistryHelper.DeleteValue(_bootOptimizerRegKey, SpeedupInterface.BootOptimizerKeys.RestartsLeft);
                    }

                    // reject boot times that are too big
                    if (bootTime < 900)
                    {
                        DatabaseService.Insert(HistoryTableName, new Dictionary<string, string>
                        {
                            {DefragDatabase.BootOptimizerHistoryTableColumn.Time.ToString(), DefragDatabase.TableHelper.FromDateTime(DateTime.Now)},
                            {DefragDatabase.BootOptimizerHistoryTableColumn.Duration.ToString(), bootTime.ToString()},
                            {DefragDatabase.BootOptimizerHistoryTableColumn.Optimized.ToString(), DefragDatabase.TableHelper.FromBool(wasScheduledRestart)}
                        });
                    }
                    else
                    {
                        Log.Error(LogModule.BootOptimizerService, String.Format("Boot time is not added to the db, since it is too big: {0}", bootTime));
                    }

                    // The session directory must exist because both branches below write a marker
                    // file into it.
                    if (Directory.Exists(UserModeHelper.FullSessionDir) == false)
                    {
                        Directory.CreateDirectory(UserModeHelper.FullSessionDir);
                    }

                    // A restartsLeft of -1 or 0 writes "systemready.t" containing the boot time. A
                    // positive value triggers the popup with the real boot time; any value other
                    // than 1 passes TriggerRestartsPopup's once-only guard.
                    if (restartsLeft <= 0) // scheduled startup is not activated
                    {
                        File.WriteAllText(Path.Combine(UserModeHelper.FullSessionDir, "systemready.t"), bootTime.ToString());
                    }
                    else
                    {
                        TriggerRestartsPopup(bootTime);
                    }

                    MixpanelService.UpdateProfileProperty(new MixpanelProfilePropertyArgs
                        {Key = "Speedup Boot Time", Value = bootTime.ToString()});
                }, 300);
        }

        /// <summary>
        /// Writes "systemready.r" containing the context value once the PostReboot scripts have
        /// run. Only a call with 1 is dropped after a popup was triggered. Example: the timer fires
        /// with 1 and sets the flag; a later call with 45 still rewrites the file with "45".
        /// </summary>
        private void TriggerRestartsPopup(int bootTime)
        {
            lock (_watcher)
            {
                if (_restartPopupIsTriggered && bootTime == 1)
                {
                    return;
                }
                _restartPopupIsTriggered = true;
            }

            // The flag is set before the scripts run, so a second timer call during the script run
            // is already rejected.
            BootOptimizerScripts.Run(UltraBootOptimizationStage.PostReboot, () =>
            {
                Log.Info(LogModule.BootOptimizerService, "Trigger the restarts popup, context = " + bootTime, true);
                File.WriteAllText(Path.Combine(UserModeHelper.FullSessionDir, "systemready.r"), bootTime.ToString());
            });
        }

        /// <summary>
        /// True only for a positive RestartsLeft; a missing value reads as -1 and gives false.
        /// </summary>
        private bool IsRestartsPopup()
        {
            var restartsLeft = RegistryHelper.ReadInteger(_bootOptimizerRegKey, SpeedupInterface.BootOptimizerKeys.RestartsLeft, -1);
            return restartsLeft > 0;
        }

        /// <summary>
        /// Builds the registry backup path under the common application data folder, with a
        /// ddMMyyyyHHmmss timestamp in the name. Two calls within the same second produce the same
        /// path.
        /// </summary>
        protected string GetOptimizeBackupFilename()
        {
            string backupDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dalrotia\\SystemSpeedup\\Backup\\";
            string filename = "BootOptimizer" + "-" + DateTime.Now.ToLocalTime().ToString("ddMMyyyyHHmmss") + ".reg";

            Log.Info(LogModule.BootOptimizerService, "GetOptimizeBackupFilename: " + Path.Combine(backupDir, filename));
            return Path.Combine(backupDir, filename);
        }

        // only date, hour and second 
        protected static DateTime TrimMilliseconds(DateTime dt)
        {
            // This DateTime constructor creates a value of kind Unspecified, whatever the kind of
            // the input.
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, 0);
        }

        #region Communication Methods

        /// <summary>
        /// Rejects the call while busy or when the feature is unlicensed, then marks the service
        /// busy, resets the stage to Idle and runs the collector in the background. It returns Ok
        /// before the analysis finishes.
        /// </summary>
        public DefaultResponse Analyze(SpeedupInterface.BootOptimizerStartAnalyzeArgs args)
        {
            if (_isBusy)
            {
                Log.Warning(LogModule.BootOptimizerService, "Can't analyze items, BootOptimizer is busy");
                return new DefaultResponse {Response = EResponse.Busy};
            }

            if (ServiceHelper.IsFeatureEnabled(SpeedupInterface.LicenseFeature.BootOptimization, Container) == false)
            {
                Log.Warning(LogModule.BootOptimizerService, "Boot analysis is not allowed");
                return new DefaultResponse {Response = EResponse.NotAllowed};
            }

            _isBusy = true;

            _stage = SpeedupInterface.BootOptimizationStage.Idle;
            Log.Info(LogModule.BootOptimizerService, "BootOptimizer.Analyze");

            if (_collector == null)
            {
                _collector = new Utilities.BootOptimizerCollector(_container);
            }

            // The collector is shared across calls, so a new session id replaces the previous one,
            // and FinishOptimizeStartupItems later reads it.
            _collector.SessionId = args.SessionId;
            _cancellationTokenSource = new CancellationTokenSource();

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                // The status is posted on its own task so that the reply to the caller does not
                // wait for it.
                AcpService.AddStatus("ok", StatusTexts.BootOptimizerAnalyseStarted, true, 0L);
            }, null);

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    _collector.AnalyzeItems(Dalrotia.SystemSpeedup.Core.Services.Interface.Defaults.BootOptimizerOptimizeAll);
                }, _cancellationTokenSource.Token)
                .ContinueWith(onFinish =>
                    {
                        // The continuation clears the busy flag however the analysis task ends,
                        // whether it completes, faults or is cancelled.
                        _isBusy = false;
                    });

            return new DefaultResponse {Response = EResponse.Ok};
        }

        /// <summary>
        /// Order matters: the guard is suspended so it does not react to the changes being made,
        /// the backend starts with a backup file, and then both tables are snapshotted for use
        /// until FinishOptimizeStartupItems.
        /// </summary>
        private void StartOptimizeStartupItems()
        {
            Log.Info(LogModule.BootOptimizerService, "BootOptimizer.StartOptimizeStartupItems");
            _startupGuardService.Suspended = true;

            IBootOptimizerBackend backend = GetBackend();
            backend.StartOptimize(GetOptimizeBackupFilename());
            _itemsToOptimize = DatabaseService.Select(ResultsTableName, new DatabaseBackendExecuteResultItem());
            _startupGuardItems = DatabaseService.Select(StartupGuardTableName, new DatabaseBackendExecuteResultItem());
        }

        private void FinishOptimizeStartupItems()
        {
            Log.Info(LogModule.BootOptimizerService, "BootOptimizer.FinishOptimizeStartupItems");

            IBootOptimizerBackend backend = GetBackend();
            // The snapshots are cleared after the backend finishes; this re-enables
            // DeleteItemsFromDb.
            backend.FinishOptimize();

            _itemsToOptimize = null;
            _startupGuardItems = null;

            // The guard records the post-optimization state before it is resumed, so that state
            // becomes its new baseline. This uses the collector's session id, so _collector must
            // exist.
            _startupGuardService.RememberCurrentState(new StartupGuardRememberCurrentStateArgs {SessionId = _collector.SessionId});
            _startupGuardService.Suspended = false;
        }

        /// <summary>
        /// Builds an item's location string. For rows whose RegRoot is anything other than 176 or
        /// 177, RegItem is returned as is.
        /// </summary>
        private string GetStartupLocation(DatabaseBackendExecuteResultItem dbItem)
        {
            int regRoot = DefragDatabase.TableHelper.ToInt(dbItem[DefragDatabase.BootOptimizerItemsTableColumn.RegRoot.ToString()]);

            if (regRoot != 176 && regRoot != 177)
            {
                return dbItem[DefragDatabase.BootOptimizerItemsTableColumn.RegItem.ToString()];
            }

            // For a .lnk entry, any quotes around Location are stripped before it is re-quoted, so
            // the path is not double-quoted, and a non-empty RegKey is appended after a space.
            // Example: Location "\"C:\\a.exe\"" with RegKey "-min" gives "\"C:\\a.exe\" -min".
            if (dbItem[DefragDatabase.BootOptimizerItemsTableColumn.RegPath.ToString()].EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
            {
                string location = String.Format("\"{0}\"", dbItem[DefragDatabase.BootOptimizerItemsTableColumn.Location.ToString()].Trim('\"'));
                if (!String.IsNullOrEmpty(dbItem[DefragDatabase.BootOptimizerItemsTableColumn.RegKey.ToString()]))
                {
                    location += " " + dbItem[DefragDatabase.BootOptimizerItemsTableColumn.RegKey.ToString()];
                }

                return location;
            }

            // Otherwise the first character of RegPath is dropped and the rest is wrapped in
            // quotes.
            return String.Format("\"{0}\"", dbItem[DefragDatabase.BootOptimizerItemsTableColumn.RegPath.ToString()].Substring(1));
        }

        /// <summary>
        /// Writes ScheduledStartup as a DWORD. True writes 1 unless the value already reads 1, and
        /// then nothing is written. False writes 0 unconditionally.
        /// </summary>
        private void SetupStarter(bool managedByScheduler)
        {
            string keyPath = Path.Combine(GlobalDefinitions.SpeedupRegKey, SpeedupInterface.SettingsSections.BootOptimizer);

            if (managedByScheduler)
            {
                if (RegistryHelper.ReadInteger(keyPath, SpeedupInterface.BootOptimizerKeys.ScheduledStartup, SpeedupInterface.Defaults.ScheduledStartup) == 1)
                {
                    return;
                }
                Registry.SetValue(keyPath, SpeedupInterface.BootOptimizerKeys.ScheduledStartup, 1, RegistryValueKind.DWord);
            }
            else
            {
                Registry.SetValue(keyPath, SpeedupInterface.BootOptimizerKeys.ScheduledStartup, 0, RegistryValueKind.DWord);
            }
        }

        private void StartDefragmentation()
        {
            Log.Info(LogModule.BootOptimizerService, "BootOptimizer.StartDefragmentation");
            // The progress handler is attached before Start so that the first progress events
            // already update _degragmenterProgress.
            DefragmenterService.OnProgress += OnDefragmentProgress;
            // Requests an offline simple defragmentation of the system drive only, without
            // updating items or fragmentation data.
            var startDefragmenterArgs = new SpeedupInterface.StartDefragmenterArgs
            {
                Requester = DefragRequester.BootOptimizer,
                UpdateItems = false,
                UpdateFragmentation = false,
                Drives = new List<SpeedupInterface.DefragmenterDrive>
                {
                    new SpeedupInterface.DefragmenterDrive
                    {
                        Drive = GlobalFunctions.GetSystemDrive(),
                        ItemsCount = 0L,
                        Mode = Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter.DefragmenterMode.OfflineSimple
                    }
                }
            };
            DefragmenterService.Start(startDefragmenterArgs);
        }

        private void OnDefragmentProgress(object sender, DefragmenterProgressEventArgs args)
        {
            _degragmenterProgress = args.Progress;
        }

        /// <summary>
        /// Same guards as Analyze, except that busy returns InProgress. The background sequence is:
        /// optional restore point, item optimization, restore point finalization, optional Ultra
        /// mode (pre-shutdown scripts, defragmentation, PreReboot scripts), then Finish.
        /// Cancellation is checked between phases.
        /// </summary>
        public DefaultResponse Optimize(SpeedupInterface.BootOptimizerOptimizeArgs args)
        {
            if (_isBusy)
            {
                Log.Warning(LogModule.BootOptimizerService, "Boot Optimization is already in progress");
                return new DefaultResponse {Response = EResponse.InProgress};
            }
            if (ServiceHelper.IsFeatureEnabled(SpeedupInterface.LicenseFeature.BootOptimization, Container) == false)
            {
                Log.Warning(LogModule.BootOptimizerService, "Boot Optimization is not allowed");
                return new DefaultResponse {Response = EResponse.NotAllowed};
            }

            _isBusy = true;

            Log.Info(LogModule.BootOptimizerService, "BootOptimizer.Optimize");

            _cancellationTokenSource = new CancellationTokenSource();

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    TaskFactory.Start("ACP-BootOptimizerOptimizeStart", () =>
                        {
                            AcpService.AddStatus("ok", StatusTexts.BootOptimizerOptimizeStarted, true, 0L);
                        },
                    null);

                    if (args.CreateRestorePoint)
                    {
                        _stage = SpeedupInterface.BootOptimizationStage.RestorePoint;
                        Log.Info(LogModule.BootOptimizerService, "Creating system restore point");
                        SystemRestoreService.StartCreate(new SpeedupInterface.SystemRestoreStartCreateArgs{Name = args.RestorePointName});

                        // Restore-point creation is polled every 500 ms until its status returns
                        // to Idle. This wait does not check cancellation.
                        while (SystemRestoreService.GetCreateStatus().Status != SpeedupInterface.SystemRestoreCreateStatus.Idle)
                        {
                            Thread.Sleep(500);
                        }
                    }
                    // A cancel here skips the optimization entirely. The Start/Finish pair never
                    // runs, so the guard is never suspended.
                    if (_cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        return;
                    }

                    _stage = SpeedupInterface.BootOptimizationStage.Optimization;
                    // These three calls must stay in this order. Start suspends the guard and
                    // takes the snapshots, and Finish clears them and resumes the guard.
                    StartOptimizeStartupItems();
                    OptimizeStartupItems(args.Items);
                    FinishOptimizeStartupItems();

                    if (args.CreateRestorePoint)
                    {
                        Log.Info(LogModule.BootOptimizerService, "Finalizing system restore point");
                        SystemRestoreService.FinishCreate();

                        // should wait till it is really finished. Otherwise we can't create another system restore point.
                        while (SystemRestoreService.GetCreateStatus().Status != SpeedupInterface.SystemRestoreCreateStatus.Idle)
                        {
                            Thread.Sleep(500);
                        }
                    }

                    if (_cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        return;
                    }

                    // Ultra mode
                    if (ServiceHelper.IsOptimizationAllowed(SpeedupInterface.LicenseFeature.Ultra, Container) && args.BootOptimizerMode == 1)
                    {
                        var defragmenterStatus = DefragmenterService.GetStatus();

                        if (defragmenterStatus.Response != EResponse.InProgress)
                        {
                            // Run scripts to do a pre system shutdown
                            _stage = SpeedupInterface.BootOptimizationStage.Commands;
                            BootOptimizerScripts.Run(UltraBootOptimizationStage.PreShutdown, null);

                            while (BootOptimizerScripts.IsRunning())
                            {
                                // Waiting on the token's handle gives a 500 ms poll that wakes at
                                // once when Stop cancels. The scripts are then cancelled and the
                                // task returns without reaching Finish.
                                if (_cancellationTokenSource.Token.WaitHandle.WaitOne(500))
                                {
                                    // called after BootOptimizerScripts.Run()
                                    // ReSharper disable once AccessToModifiedClosure
                                    BootOptimizerScripts.Cancel();
                                    return;
                                }
                            }
                        }

                        _stage = SpeedupInterface.BootOptimizationStage.Defragmentation;
                        // This checks the status read before the scripts ran. When the
                        // defragmentation starts here, the status is read again so the loop sees
                        // InProgress.
                        if (defragmenterStatus.Response != EResponse.InProgress)
                        {
                            StartDefragmentation();
                            defragmenterStatus = DefragmenterService.GetStatus();
                        }

                        while (defragmenterStatus.Response == EResponse.InProgress)
                        {
                            // On cancellation, the defragmentation started for this requester is
                            // cancelled and the task returns, and the continuation resets the
                            // stage to Idle.
                            if (_cancellationTokenSource.Token.WaitHandle.WaitOne(500))
                            {
                                // called after DefragmenterService.Start()
                                // ReSharper disable once AccessToModifiedClosure
                                DefragmenterService.Cancel(new SpeedupInterface.CancelDefragmenterArgs{Requester = DefragRequester.BootOptimizer});
                                return;
                            }

                            defragmenterStatus = DefragmenterService.GetStatus();
                        }

                        // After the PreReboot scripts, the callback copies NumberOfRestarts into
                        // RestartsLeft and writes "r" into "systemready.r". A positive
                        // RestartsLeft is what IsRestartsPopup and AddBootTime check on the
                        // following boots.
                        BootOptimizerScripts.Run(UltraBootOptimizationStage.PreReboot, () =>
                            {
                                string settingsKeyPath = Path.Combine(GlobalDefinitions.SpeedupRegKey, SpeedupInterface.SettingsSections.BootOptimizer);

                                int numberOfRestarts = RegistryHelper.ReadInteger(settingsKeyPath, SpeedupInterface.BootOptimizerKeys.NumberOfRestarts, SpeedupInterface.Defaults.NumberOfRestarts);

                                Registry.SetValue(settingsKeyPath, SpeedupInterface.BootOptimizerKeys.RestartsLeft, numberOfRestarts, RegistryValueKind.DWord);
                                File.WriteAllText(Path.Combine(UserModeHelper.FullSessionDir, "systemready.r"), "r");
                            });
                    }

                    // Finish is set before the status is posted, so GetStatus reports 100 from
                    // this point on.
                    _stage = SpeedupInterface.BootOptimizationStage.Finish;
                    // More than one item uses the plural text; 0 or 1 items use the single text.
                    if (args.Items.Count > 1)
                    {
                        TaskFactory.Start("ACP-BootOptimizerOptimizeStop", () =>
                            {
                                AcpService.AddStatus("ok", StatusTexts.BootOptimizerOptimizeSuccess, true, args.Items.Count);
                            },
                        null);
                    }
                    else
                    {
                        TaskFactory.Start("ACP-BootOptimizerOptimizeStop", () =>
                            {
                                AcpService.AddStatus("ok", StatusTexts.BootOptimizerOptimizeSuccessSingle, true, args.Items.Count);
                            },
                            null);
                    }
				
                }, _cancellationTokenSource.Token)
                .ContinueWith(onFinish =>
                    {
                        _isBusy = false;
                        // Any exit other than reaching Finish (a cancel, an early return or an
                        // exception) resets the stage to Idle, so GetStatus then reports 0 with an
                        // Idle response.
                        if (_stage != SpeedupInterface.BootOptimizationStage.Finish)
                        {
                            _stage = SpeedupInterface.BootOptimizationStage.Idle;
                        }
                    });

            return new DefaultResponse {Response = EResponse.Ok};
        }

        /// <summary>
        /// When idle, Stop returns Ok and changes nothing. Otherwise it marks the stage Cancel and
        /// signals the token, and the running task stops at its next check or 500 ms wait. It
        /// returns Diabled without waiting.
        /// </summary>
        public DefaultResponse Stop()
        {
            if (!_isBusy)
            {
                return new DefaultResponse {Response = EResponse.Ok};
            }

            _stage = SpeedupInterface.BootOptimizationStage.Cancel;

            try
            {
                _cancellationTokenSource.Cancel();
            }
            catch (System.Exception)
            {
                // sometimes the task is being disposed while Cancel() is getting called what is throwing an exception.
                // this can be catch here
            }
            return new DefaultResponse {Response = EResponse.Diabled};
        }

        public DefaultResponse StartAutorunDelayed(SpeedupInterface.BootOptimizerStartDelayArgs args)
        {
            var res = new DefaultResponse {Response = EResponse.InternalError};
            // Only a backend return of 0 counts as success; any other value leaves InternalError.
            // The arguments 4 and Async are passed through unchanged.
            if (GetBackend().StartDelayed(args.SessionId, 4, args.Async) == 0)
            {
                res.Response = EResponse.Ok;
            }
            return res;
        }

        /// <summary>
        /// Starts the delayed load at most once at a time. A call made while the earlier task is
        /// still pending returns Ok without doing anything.
        /// </summary>
        public DefaultResponse StartServicesDelayed()
        {
            // initialize the thread after backend is initialized (update is done)
            if (_delayLoadThread == null)
            {
                InitDelayedLoadThread();
            }
            return new DefaultResponse {Response = EResponse.Ok};
        }

        /// <summary>
        /// Returns up to numOfLastItems of the newest history rows. The last optimized boot is kept
        /// in the result even when it is older than that range.
        /// </summary>
        private Dictionary<DateTime, Tuple<uint, bool>> ReadHistoryFromDB(int numOfLastItems)
        {
            // A SortedDictionary keyed by boot time orders entries from oldest to newest, which
            // the index arithmetic below relies on.
            SortedDictionary<DateTime, Tuple<uint, bool>> allHistory = new SortedDictionary<DateTime, Tuple<uint, bool>>();

            DatabaseBackendExecuteResults results = DatabaseService.Select(
                HistoryTableName,  
                new Dictionary<string, string>
                    {
                        { "BootTime", "! < " + 900 }
                    });
            
            // Counts rows returned by the history select. The filter string is handed to the
            // database service as it stands.
            int totalNumerOfItems = results.Count;
            int foundAt = -1;
            var foundDateTime = DateTime.MinValue;
            int idx = 0;
            foreach (var resItem in results)
            {
                var bootTS = DefragDatabase.TableHelper.ToDateTime(resItem[DefragDatabase.BootOptimizerHistoryTableColumn.Time.ToString()]);
                try
                {
                    var bootDuration = Convert.ToUInt32(DefragDatabase.TableHelper.ToLong(resItem[DefragDatabase.BootOptimizerHistoryTableColumn.Duration.ToString()]));
                    var optimized = DefragDatabase.TableHelper.ToBool(resItem[DefragDatabase.BootOptimizerHistoryTableColumn.Optimized.ToString()]);
                    // A row whose values fail to convert, or whose timestamp duplicates an earlier
                    // one (Add throws on a duplicate key), is logged and dropped from
                    // totalNumerOfItems.
                    allHistory.Add(bootTS, new Tuple<uint, bool>(bootDuration, optimized));

                    // Later optimized rows overwrite earlier ones, so this ends up holding the
                    // last optimized row in result order.
                    if (optimized)
                    {
                        foundDateTime = bootTS;
                        foundAt = idx;
                    }
                    ++idx;
                }
                catch (System.Exception exc)
                {
                    Log.Error(LogModule.BootOptimizerService, "Skip boot time db-record due to error: " + exc.Message);
                    totalNumerOfItems -= 1;
                }
            }

            // counting backwards, so need to correct that
            if (foundAt >= 0)
            {
                // Turns the forward index into a distance from the newest row. Example: 10 rows
                // with the optimized row at index 2 give 10 - 1 - 2 = 7.
                foundAt = results.Count - 1 - foundAt;
            }

            Dictionary<DateTime, Tuple<uint, bool>> ret = new Dictionary<DateTime, Tuple<uint, bool>>();

            if (totalNumerOfItems == 0)
            {
                return ret;
            }

            // from needs to be restricted to the available range
            if (totalNumerOfItems < numOfLastItems)
            {
                // Example: 3 valid rows with 10 requested gives a limit of 3.
                numOfLastItems = totalNumerOfItems;
            }

            // read "count" items from history, dictionary contains the optimized one at the end
            for (int from = totalNumerOfItems - 1, i = 0; i < numOfLastItems && from >= 0; i++, from--)
            {
                var fromElement = allHistory.ElementAt(from);
                ret.Add(fromElement.Key, new Tuple<uint, bool>(fromElement.Value.Item1, fromElement.Value.Item2));
            }

            // if optimized boot time is not inside of the requested range (countkey-1), than need to replace the last with our one, because of safety reasons (gets confusing otherwise in the UI)
            if (foundAt >= numOfLastItems)
            {
                ret.Remove(ret.ElementAt(numOfLastItems - 1).Key);
                ret.Add(foundDateTime, new Tuple<uint, bool>(allHistory[foundDateTime].Item1, true));
            }

            return ret;
        }

        public SpeedupInterface.BootOptimizerHistoryResponse GetBootHistory(SpeedupInterface.BootOptimizerGetHistoryArgs args)
        {
            try
            {
                if (GlobalFunctions.IsVistaOrHigher() == false)
                {
                    // not supported on Windows XP
                    return new SpeedupInterface.BootOptimizerHistoryResponse();
                }

                // A zero or negative request becomes 0 and is passed to both the event-log reader
                // and ReadHistoryFromDB.
                int nrTakeNrLastItems = 0;
                if (args.NumOfLastItems > 0)
                {
                    nrTakeNrLastItems = args.NumOfLastItems;
                }

                // New boot times from the event log are merged into the database first, so the
                // history read below includes them.
                Dictionary<DateTime, uint> newHistory = BootTimeEventLogReader.Read(nrTakeNrLastItems);

                if (newHistory.Any())
                {
                    UpdateHistoryInDB(newHistory);
                }

                Dictionary<DateTime, Tuple<uint, bool>> diskHistory = ReadHistoryFromDB(nrTakeNrLastItems);
                Dictionary<DateTime, Tuple<uint, bool>> finalHistory = diskHistory;

                if (finalHistory.Any())
                {
                    // Sorted newest first. The newest duration is also pushed to the Mixpanel
                    // profile.
                    IOrderedEnumerable<KeyValuePair<DateTime, Tuple<uint, bool>>> history = finalHistory.OrderByDescending(item => item.Key);

                    // Not really to share boot time information
                    if (history.Any())
                    {
                        MixpanelService.UpdateProfileProperty(new SpeedupInterface.MixpanelProfilePropertyArgs
                            {Key = "Speedup Boot Time", Value = history.First().Value.Item1.ToString()});
                    }

                    return new SpeedupInterface.BootOptimizerHistoryResponse(history);
                }
            }
            catch (System.Exception exc)
            {
                // Any failure in reading, merging or sorting is logged and answered with an empty
                // response.
                Log.Error(LogModule.BootOptimizerService, "Unable to get boot history: " + exc.Message);
            }

            return new SpeedupInterface.BootOptimizerHistoryResponse();
        }

        public DefaultResponse Migrate(SpeedupInterface.BootOptimizerMigrateArgs args)
        {
            Log.Info(LogModule.BootOptimizerService, "Migrate disabled items to msconfig style");

            IBootOptimizerBackend backend = GetBackend();
            backend.Migrate(args.SessionId);

            return new DefaultResponse {Response = EResponse.Ok};
        }

        /// <summary>
        /// Adds event-log boot times that have no database row within five minutes on either side
        /// (the bounds are exclusive). Example: with a row at 08:00, an entry at 08:03 is skipped
        /// and one at 08:06 is queued.
        /// </summary>
        private void UpdateHistoryInDB(IEnumerable<KeyValuePair<DateTime, uint>> newHistory)
        {
            // Matching is done only against rows that existed before this call, not against
            // entries queued in the same call.
            DatabaseBackendExecuteResults results = DatabaseService.Select(HistoryTableName, new Dictionary<string, string>());
            var toInsert = new List<Dictionary<string, string>>();

            if (newHistory != null)
            {
                // Entries are processed in reverse of the order the reader supplied, and the bulk
                // insert receives them in that order.
                foreach (var newItem in newHistory.Reverse())
                {
                    var item = results.FirstOrDefault(
                        p =>
                        {
                            var dbTime = DefragDatabase.TableHelper.ToDateTime(p[DefragDatabase.BootOptimizerHistoryTableColumn.Time.ToString()]);
                            return dbTime > newItem.Key.AddMinutes(-5) && dbTime < newItem.Key.AddMinutes(5);
                        });

                    if (item == null)
                    {
                        // Rows from the event log are stored with Optimized = false. Only
                        // AddBootTime marks a row as optimized.
                        toInsert.Add(new Dictionary<string, string>
                        {
                            {DefragDatabase.BootOptimizerHistoryTableColumn.Time.ToString(), DefragDatabase.TableHelper.FromDateTime(newItem.Key)},
                            {DefragDatabase.BootOptimizerHistoryTableColumn.Duration.ToString(), newItem.Value.ToString()},
                            {DefragDatabase.BootOptimizerHistoryTableColumn.Optimized.ToString(), DefragDatabase.TableHelper.FromBool(false)}
                        });
                    }
                }
            }
            try
            {
                if (toInsert.Any())
                {
                    DatabaseService.BulkInsert(HistoryTableName, toInsert);
                }
            }
            catch (System.Exception exc)
            {
                // A failed bulk insert is only logged, and GetBootHistory continues with the rows
                // already stored.
                Log.Error(LogModule.BootOptimizerService, "Can't update boot time history: " + exc.Message);
            }
        }

        /// <summary>
        /// Maps the stage to a fixed progress value. Defragmentation maps 0..100 onto 15..100: a
        /// defragmenter progress of 40 gives 15 + 40*85/100 = 49. Idle, Cancel and any other stage
        /// give 0.
        /// </summary>
        public SpeedupInterface.BootOptimizerCommandStatusResponse GetStatus()
        {
            float progress;
            switch (_stage)
            {
                case SpeedupInterface.BootOptimizationStage.RestorePoint:
                    progress = 5.0f;
                    break;
                case SpeedupInterface.BootOptimizationStage.Optimization:
                    progress = 10.0f;
                    break;
                case SpeedupInterface.BootOptimizationStage.Commands:
                    progress = 15.0f;
                    break;
                case SpeedupInterface.BootOptimizationStage.Defragmentation:
                    progress = 15.0f + (_degragmenterProgress * 85 / 100);
                    break;
                case SpeedupInterface.BootOptimizationStage.Finish:
                    progress = 100.0f;
                    break;
                default:
                    // No progress by default
                    progress = 0.0f;
                    break;
            }

            var res = new SpeedupInterface.BootOptimizerCommandStatusResponse {Stage = _stage, Progress = progress};

            // The busy flag decides the response: while busy, Cancel reports Diabled and any other
            // stage reports InProgress; when not busy the response is Idle even if the stage is
            // Finish.
            if (_isBusy)
            {
                res.Response = (_stage == SpeedupInterface.BootOptimizationStage.Cancel) ? EResponse.Diabled : EResponse.InProgress;
            }
            else
            {
                res.Response = EResponse.Idle;
            }
            return res;
        }

        /// <summary>
        /// Builds a display item for every row of the results table and counts the rows flagged
        /// New. NewState starts out with the value of the CurrentState column.
        /// </summary>
        public SpeedupInterface.BootOptimizerDisplayItemResponse GetItems()
        {
            Log.Spam(LogModule.BootOptimizerService, "GetItems <IBoBootOptimizeResult>");

            DatabaseBackendExecuteResults results = DatabaseService.Select(ResultsTableName, new DatabaseBackendExecuteResultItem());

            SpeedupInterface.BootOptimizerDisplayNewItemArgs newItemsArgs = new SpeedupInterface.BootOptimizerDisplayNewItemArgs
            {
                Items = new List<SpeedupInterface.BootOptimizerDisplayItem>()
            };

            int countNewItems = 0;

            foreach (DatabaseBackendExecuteResultItem item in results)
            {
                newItemsArgs.Items.Add(new SpeedupInterface.BootOptimizerDisplayItem
                    {
                        Id = DefragDatabase.TableHelper.ToInt(item[DefragDatabase.BootOptimizerItemsTableColumn.Id.ToString()]),
                        Group = DefragDatabase.TableHelper.ToInt(item[DefragDatabase.BootOptimizerItemsTableColumn.Group.ToString()]),
                        Title = item[DefragDatabase.BootOptimizerItemsTableColumn.Name.ToString()],
                        Publisher = item[DefragDatabase.BootOptimizerItemsTableColumn.Publisher.ToString()],
                        CurrentState = DefragDatabase.TableHelper.ToInt(item[DefragDatabase.BootOptimizerItemsTableColumn.CurrentState.ToString()]),
                        NewState = DefragDatabase.TableHelper.ToInt(item[DefragDatabase.BootOptimizerItemsTableColumn.CurrentState.ToString()]),
                        Advice = DefragDatabase.TableHelper.ToInt(item[DefragDatabase.BootOptimizerItemsTableColumn.Advice.ToString()]),
                        AppBitmapData = ShellIcon.GetIconBitmapBits(item[DefragDatabase.BootOptimizerItemsTableColumn.ItemImageLocation.ToString()]),
                        Location = item[DefragDatabase.BootOptimizerItemsTableColumn.ItemImageLocation.ToString()],
                        IsNew = DefragDatabase.TableHelper.ToBool(item[DefragDatabase.BootOptimizerItemsTableColumn.New.ToString()]),
                        Item = item[DefragDatabase.BootOptimizerItemsTableColumn.RegPath.ToString()],
                        IsImportant = DefragDatabase.TableHelper.ToBool(item[DefragDatabase.BootOptimizerItemsTableColumn.IsImportant.ToString()]),
                    });

                if (DefragDatabase.TableHelper.ToBool(item[DefragDatabase.BootOptimizerItemsTableColumn.New.ToString()]))
                {
                    countNewItems++;
                }
            }

            // Don't want to update count in the case of startup
            if (countNewItems > 1)
            {
                TaskFactory.Start("ACP-BootOptimizerGetItems", () =>
                    {
                        AcpService.AddStatus("ok", StatusTexts.BootOptimizerListChangedPlural, true, countNewItems);
                    },
                null);
            }
            else
            {
                TaskFactory.Start("ACP-BootOptimizerGetItems", () =>
                    {
                        AcpService.AddStatus("ok", StatusTexts.BootOptimizerListChangedSingle, true, countNewItems);
                    },
null);
            }

            return new SpeedupInterface.BootOptimizerDisplayItemResponse {Response = EResponse.Ok, Items = newItemsArgs};
        }

        /// <summary>
        /// Wraps a database row in a BootOptimizeItem.
        /// </summary>
        protected SpeedupInterface.BootOptimizerItem CreateBootOptimzerItem(DatabaseBackendExecuteResultItem item)
        {
            var bootItem = new Utilities.BootOptimizeItem(item);
            return bootItem;
        }
        #endregion

        /// <summary>
        /// Waits for a short delay, then starts the backend's delayed items unless Dispose has
        /// cancelled the token. Failures are logged, and the field is cleared so a later
        /// StartServicesDelayed can start a new task.
        /// </summary>
        private void InitDelayedLoadThread()
        {
            Log.Info(LogModule.BootOptimizerService, "Starting delayed services");
            _delayLoadThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                TaskDelay.Wait(_delayLoadCancellationToken, TaskDelayItem.ShortDelay);
                try
                {
                    if (!_delayLoadCancellationToken.IsCancellationRequested)
                    {
                        // The arguments 0, 2 and true are passed to the backend unchanged.
                        GetBackend().StartDelayed(0, 2, true);
                    }
                }
                catch (System.Exception exc)
                {
                    Log.Error(LogModule.BootOptimizerService, "Delayed service starting failed: " + exc.Message);
                }

                _delayLoadThread = null;
            }, _delayLoadCancellationToken.Token);
        }

        /// <summary>
        /// Keeps optimized entries guarded only when the StartupGuard feature is enabled and the
        /// GuardOptimizedEntries setting reads exactly "1". Any other value, or a missing license,
        /// only writes a log line.
        /// </summary>
        public void GuardOptimizedEntries()
        {
            // Startup guard
            if (ServiceHelper.IsFeatureEnabled(SpeedupInterface.LicenseFeature.StartupGuard, Container))
            {
                // Check if guard settings is on
                var settingsService = Container.Resolve<SpeedupInterface.ISettingsService>();
                var guardSetting = settingsService.GetValue(new SpeedupInterface.SettingsGetArgs
                    {
                        Section = SpeedupInterface.SettingsSections.BootOptimizer,
                        Key = SpeedupInterface.BootOptimizerKeys.GuardOptimizedEntries,
                        Default = SpeedupInterface.Defaults.BootGuardOptimizedEntries
                    });

                if (guardSetting.Value == "1")
                {
                    Log.Info(LogModule.BootOptimizerGuard, "BootOptimizer keep optimized entries");
                    Dalrotia.SystemSpeedup.Core.Host.Services.Utilities.BootOptimizerGuard.GuardEntries();
                }
                else
                {
                    Log.Info(LogModule.BootOptimizerGuard, "BootOptimizer skip keeping optimized entries");
                }
            }
            else
            {
                Log.Info(LogModule.BootOptimizerGuard, "BootOptimizer skip keeping optimized entries");
            }
        }

        /// <summary>
        /// Deletes rows by Id only when no analysis or optimization is running, the id list is not
        /// empty and no optimization snapshot is held. In every other case InternalError is
        /// returned without deleting.
        /// </summary>
        public DefaultResponse DeleteItemsFromDb(SpeedupInterface.BootOptimizerDeleteArgs args)
        {
            Log.Info(LogModule.BootOptimizerService, String.Format("Delete {0} items from db", args.Ids.Count));

            var res = new DefaultResponse {Response = EResponse.InternalError};

            if (!_isBusy && args.Ids.Any() && _itemsToOptimize == null)
            {
                // Each id becomes its own filter dictionary, and BulkDelete receives the whole
                // list in one call.
                List<Dictionary<string, string>> collection = args.Ids.Select(id => new Dictionary<string, string>
                    {
                        {DefragDatabase.BootOptimizerItemsTableColumn.Id.ToString(), id.ToString()}
                    }).ToList();

                // Ok is returned only when BulkDelete reports true.
                if (DatabaseService.BulkDelete(ResultsTableName, collection))
                {
                    res.Response = EResponse.Ok;
                }
            }

            return res;
        }

        public override void Dispose()
        {
            // Cancel(false) runs every registered callback before any exceptions are rethrown. It
            // stops a delayed-load task that is still waiting before the base class disposes.
            _delayLoadCancellationToken.Cancel(false);


            base.Dispose();
        }
    }
}
