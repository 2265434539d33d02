// The host services Module registers and no Optimizer file holds, written from their contracts (031) and the
// host's own backends. Restarting Windows is a host part: the stand-in only logs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Common.Library.Defragmenter;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class UtilsService : HostBaseService, IUtilsServiceHost
    {
        /// <summary>
        /// Injected by Unity property injection. GetOptimizerHostVersion and IsConnectInstalled
        /// both dereference it, so the service has to be resolved through the container rather than
        /// built with new.
        /// </summary>
        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        /// <summary>
        /// Only writes a log line and answers Success, so a caller cannot tell from the response
        /// whether Windows is shutting down.
        /// </summary>
        public DefaultResponse CloseWindows()
        {
            Log.Info(LogModule.Host, "Shutdown of Windows requested (host part, not done here)");
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Behaves like CloseWindows: it logs the request and always answers Success.
        /// </summary>
        public DefaultResponse RestartWindows()
        {
            Log.Info(LogModule.Host, "Restart of Windows requested (host part, not done here)");
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// "---" is the default handed to the backend, so a missing Version value comes back as
        /// that text rather than null. The returned object is cast to string.
        /// </summary>
        public UtilsVersionResponse GetOptimizerHostVersion() => new UtilsVersionResponse
        {
            Response = EResponse.Success,
            Version = (string)RegistryBackend.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\OptimizerHost", "Version", "---"),
        };

        public UtilsGetDrivesResponse GetLocalDrives()
        {
            var drives = new List<UtilsGetDrivesResponseItem>();
            // Only drives whose IsReady is true are listed; VolumeLabel is read only for those.
            // DriveType is cast straight to UtilsGetDrivesType, so the two enums must share
            // numeric values. Flags is always None.
            foreach (var d in DriveInfo.GetDrives().Where(d => d.IsReady))
                drives.Add(new UtilsGetDrivesResponseItem { Type = (UtilsGetDrivesType)d.DriveType, Name = d.Name, Label = d.VolumeLabel, Flags = UtilsGetDrivesFlags.None });
            return new UtilsGetDrivesResponse { Response = EResponse.Success, Drives = drives };
        }

        /// <summary>Whether a drive is an SSD comes from the device's seek penalty (a Windows host query): reported as HDD.</summary>
        public UtilsGetSystemDriveTypeResponse GetSystemDriveType() => new UtilsGetSystemDriveTypeResponse { Response = EResponse.Success, Type = UtilsDriveType.Hdd };

        /// <summary>
        /// Process names carry no extension, so "C:\x\app.exe" or "app.exe" is reduced to "app"
        /// before the lookup. A name matching no running process gives false.
        /// </summary>
        public UtilsResultBoolResponse GetProcessRunning(UtilsGetProcessRunningArgs args) => new UtilsResultBoolResponse
        {
            Response = EResponse.Success,
            Value = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(args.Name)).Any(),
        };

        public DefaultResponse CloseProcess(UtilsGetProcessRunningArgs args)
        {
            // The closing runs on a background task and Success is returned before any process is
            // touched, so the response never reflects the outcome.
            TaskFactory.Start("CloseProcess", () =>
            {
                // For each matching process, the main window is asked to close first. If that
                // request cannot be sent, WaitForExit is skipped and Kill follows at once. If the
                // process is still alive after 5000 ms it is killed. An exception for one process
                // is logged and the loop moves on to the next.
                foreach (var p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(args.Name)))
                    try { if (!p.CloseMainWindow() || !p.WaitForExit(5000)) p.Kill(); }
                    catch (Exception ex) { Log.Warning(LogModule.Host, "CloseProcess: " + ex.Message); }
            });
            return new DefaultResponse { Response = EResponse.Success };
        }

        public UtilsGetFileIconResponse GetFileIcon(UtilsGetFileIconArgs args) =>
            new UtilsGetFileIconResponse { Response = EResponse.Success, BitmapData = ShellIcon.GetIconBitmapBits(args.FileName) };

        /// <summary>
        /// Connect counts as installed as soon as the key exists; no value under it is read.
        /// </summary>
        public UtilsResultBoolResponse IsConnectInstalled() => new UtilsResultBoolResponse
        {
            Response = EResponse.Success,
            Value = RegistryBackend.KeyExists("HKEY_LOCAL_MACHINE", @"SOFTWARE\Dalrotia\Connect"),
        };
    }

    /// <summary>The licence comes from the MyA store, refreshed from the ACP backend; features follow the product (1 free, 2 pro).</summary>
    public class LicenseService : HostBaseService, ILicenseServiceHost
    {
        /// <summary>
        /// Passed on to LicenseHelper and ServiceHelper, which take their own dependencies from it.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public ILicenseStoreBackend LicenseStoreBackend { get; set; }

        [Dependency]
        public ILicenseProviderBackend Provider { get; set; }

        [Dependency]
        public ILicenseFeatureStoreBackend LicenseFeatureStoreBackend { get; set; }

        /// <summary>
        /// Raised after every Refresh, whatever the backend answered, so listeners re-read the
        /// licence even after a failed request.
        /// </summary>
        public event LicenseValidatedEventHandler LicenseValidated;

        /// <summary>
        /// Each public call re-reads the store; the service caches nothing. If the store fails to
        /// load, Clear is called, so callers get an emptied record rather than half-filled data.
        /// </summary>
        private LicenseStoreBackendData Load()
        {
            var data = new LicenseStoreBackendData();
            if (!LicenseStoreBackend.Load(ref data)) data.Clear();
            return data;
        }

        /// <summary>
        /// Only the Optimizer product maps to Pro. Any other product, including a cleared record,
        /// counts as Free.
        /// </summary>
        private LicenseProduct Product(LicenseStoreBackendData data) =>
            data.Product() == LicenseStoreBackendProduct.Optimizer ? LicenseProduct.Pro : LicenseProduct.Free;

        public DefaultResponse Init()
        {
            // GetFeature looks entries up in the feature store that this call loads.
            LicenseFeatureStoreBackend.Load();
            return new DefaultResponse { Response = EResponse.Success };
        }

        public LicenseResponse GetLicense()
        {
            var data = Load();
            return new LicenseResponse
            {
                Response = EResponse.Success, Product = Product(data), Available = data.Available(), Serial = data.Serial,
                Subscription = data.Subscription, Expiration = data.ExpirationDate, IsBeta = data.IsBeta, Username = data.UserName,
            };
        }

        public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args)
        {
            // Entries are keyed by the product's integer value and the feature's enum member name,
            // as given by ToString.
            var entry = LicenseFeatureStoreBackend.GetEntry((int)Product(Load()), args.Feature.ToString());
            // Visible and Enabled both become Available, and Disabled becomes NoVisible. Any other
            // entry value becomes HoHidden.
            return new LicenseFeatureResponse
            {
                Response = EResponse.Success,
                Available = entry == LicenseFeatureStoreEntry.Visible || entry == LicenseFeatureStoreEntry.Enabled ? LicenseFeatureAvailable.Available
                    : entry == LicenseFeatureStoreEntry.Disabled ? LicenseFeatureAvailable.NoVisible : LicenseFeatureAvailable.HoHidden,
            };
        }

        /// <summary>
        /// The helper gets the freshly loaded licence data, and its bool result alone picks Success
        /// or Error.
        /// </summary>
        public DefaultResponse OpenConnect(ConnectSectionArgs args) =>
            new DefaultResponse { Response = new LicenseHelper(Container).OpenConnect(args.Section, Load()) ? EResponse.Success : EResponse.Error };

        /// <summary>Asks the backend for the licence (after the delay) and stores what it answers.</summary>
        public DefaultResponse ActivateLicense(LicenseActivateArgs args)
        {
            // Success is returned at once. The outcome shows up only through the store and the
            // LicenseValidated event. Math.Max clamps a negative delay, so -500 means no wait.
            TaskFactory.Start("ActivateLicense", () =>
            {
                Thread.Sleep(Math.Max(0, args.Delay));
                Refresh(false);
            });
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Unlike ActivateLicense, this runs Refresh on the caller's thread, so the response
        /// carries the backend's result.
        /// </summary>
        public DefaultResponse ValidateLicense(ValidateLicenseArgs args) =>
            new DefaultResponse { Response = Refresh(args.OnlyUserData) ? EResponse.Success : EResponse.Error };

        /// <summary>
        /// onlyUserData chooses GetUserData over GetLicenseData. Both fill the loaded record in
        /// place through ref.
        /// </summary>
        private bool Refresh(bool onlyUserData)
        {
            var data = Load();
            var rc = onlyUserData ? Provider.GetUserData(ref data) : Provider.GetLicenseData(ref data);
            Log.Info(LogModule.License, "Licence from backend: " + rc);
            // An empty answer is saved too, so it overwrites whatever licence was stored. Any
            // other code leaves the store untouched, yet only GetLicenseSuccess returns true.
            if (rc == LicenseProviderBackend.GetLicenseSuccess || rc == LicenseProviderBackend.GetLicenseEmpty)
                LicenseStoreBackend.Save(data);
            LicenseValidated?.Invoke(this);
            return rc == LicenseProviderBackend.GetLicenseSuccess;
        }

        public DefaultResponse UpdateAmeStatus()
        {
            ServiceHelper.UpdateAmeStatus(Container, false);
            return new DefaultResponse { Response = EResponse.Success };
        }
    }

    public class ExclusionListService : HostBaseService, IExclusionListServiceHost
    {
        [Dependency]
        public IExclusionListBackend Backend { get; set; }

        public ExclusionListResponse GetList(GetExclusionListRequest request)
        {
            // A null list from the backend becomes Result false with an empty list, while Response
            // stays Success. Backend.Processing is passed through so callers can see that loading
            // is still under way.
            var list = Backend.Get(request.ExclusionType, request.SessionId);
            return new ExclusionListResponse(Backend.Processing, list ?? new List<string>()) { Result = list != null, Response = EResponse.Success };
        }

        /// <summary>
        /// While the backend is processing, this answers Busy with an empty list and does not read;
        /// otherwise it behaves exactly like GetList.
        /// </summary>
        public ExclusionListResponse GetLoadedList(GetExclusionListRequest request) =>
            Backend.Processing ? new ExclusionListResponse(true, new List<string>()) { Response = EResponse.Busy } : GetList(request);

        /// <summary>
        /// The backend's bool goes into Result while Response is always Success, so callers must
        /// check Result. DeleteRange below follows the same rule.
        /// </summary>
        public ExclusionListResponse SetList(SetExclusionListRequest request) =>
            new ExclusionListResponse { Result = Backend.Save(request.ExclusionType, request.List), Response = EResponse.Success };

        public ExclusionListResponse DeleteRange(SetExclusionListRequest request) =>
            new ExclusionListResponse { Result = Backend.DeleteRange(request.ExclusionType, request.List), Response = EResponse.Success };
    }

    public class ErrorReportService : HostBaseService, IErrorReportServiceHost
    {
        public DefaultResponse CreateReport(ErrorReportCreateArgs args)
        {
            // A new ErrorReport is built on every call; no state is kept between calls.
            new ErrorReport().Save(args.Identifier, args.Details);
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// A false from SendAll is reported as NotNeeded, not as Error.
        /// </summary>
        public DefaultResponse SendReports() => new DefaultResponse { Response = new ErrorReport().SendAll() ? EResponse.Success : EResponse.NotNeeded };
    }

    /// <summary>Defragments the requested drives one after another on the native engine (DefragDll); the last run per drive goes to the database.</summary>
    public class DefragmenterService : HostBaseService, IDefragmenterServiceHost
    {
        /// <summary>
        /// Guards _dll, _requester and the replacement of _drives. A non-null _dll is the busy flag
        /// that both GetStatus and Start read.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Replaced on each Start and updated in place by the worker. GetStatus hands out clones,
        /// so callers never hold the live objects.
        /// </summary>
        private List<DefragmenterDriveStatus> _drives = new List<DefragmenterDriveStatus>();
        private DefragRequester _requester;
        private IDefragDll _dll;
        /// <summary>
        /// Set by Cancel and read by RunDrives only before each drive starts.
        /// </summary>
        private bool _cancel;

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        public event EventHandler<DefragmenterProgressEventArgs> OnProgress;

        /// <summary>Running while a run goes on, as the UI's poll and the boot apply read it.</summary>
        public DefragmenterGetStatusResponse GetStatus()
        {
            lock (_lock)
                return new DefragmenterGetStatusResponse
                {
                    Response = _dll != null ? EResponse.Running : EResponse.Idle, Requester = _requester,
                    Drives = _drives.Select(d => d.Clone()).ToList(),
                };
        }

        public DefaultResponse Start(StartDefragmenterArgs args)
        {
            lock (_lock)
            {
                // A Start during a run answers Busy and leaves that run untouched. The check and
                // the setting of _dll happen under one lock, so two concurrent Starts cannot both
                // get through.
                if (_dll != null) return new DefaultResponse { Response = EResponse.Busy };
                _requester = args.Requester;
                _cancel = false;
                _drives = args.Drives.Select(d => new DefragmenterDriveStatus { Drive = d.Drive, Mode = d.Mode }).ToList();
                _dll = Container.Resolve<IDefragDll>();
            }
            // The worker is started after the lock is released, so status queries are not blocked
            // while a run begins.
            TaskFactory.Start("Defragmenter", Run);
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>A mode the script or status map lacks ends the run; the busy flag is cleared whatever happens.</summary>
        private void Run()
        {
            try
            {
                RunDrives();
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Defragmenter, "Defragmenter run ended: " + ex.Message);
            }
            finally
            {
                // Clearing _dll under the lock makes GetStatus report Idle and lets Start accept a
                // new run. It sits in finally so this happens even when RunDrives throws.
                lock (_lock) _dll = null;
            }
        }

        private void RunDrives()
        {
            // Drives are handled one at a time in request order. A cancel is noticed only before
            // the next drive; the drive under way is ended by Cancel's call to Stop.
            foreach (var drive in _drives)
            {
                if (_cancel) break;
                // The engine's OnFinished callback sets this event, and WaitOne blocks the worker
                // until the engine finishes the drive.
                var finished = new ManualResetEvent(false);
                Action onFinished = () => finished.Set();
                OnProgressHandler onProgress = permille =>
                {
                    // The engine reports per mille, so dividing by 10 gives percent: 455 becomes
                    // 45.5.
                    drive.StageProgress = permille / 10f;
                    OnProgress?.Invoke(this, new DefragmenterProgressEventArgs { Progress = permille / 10f });
                };
                // Handlers are attached per drive and removed in finally, so callbacks from one
                // drive never update the next drive's status.
                _dll.OnFinished += onFinished;
                _dll.OnProgress += onProgress;
                try
                {
                    // The drive letter gets a colon appended, so C becomes "C:". If Start returns
                    // false the wait is skipped, and the statistics row below is still written.
                    if (_dll.Start(drive.Drive + ":", DefragScripts.FromDefragmenterMode(drive.Mode)))
                        finished.WaitOne();
                    // The same dictionary first selects the drive's old row for deletion and then,
                    // with the date added, becomes the new row. This code therefore keeps one row
                    // per drive.
                    var where = new Dictionary<string, string> { { DefragmenterStatisticsTableColumn.Drive.ToString(), drive.Drive.ToString() } };
                    DatabaseService.Delete(DefragmenterStatisticsTable.Name, where);
                    where[DefragmenterStatisticsTableColumn.LastDefragmentation.ToString()] = TableHelper.FromDateTime(DateTime.Now);
                    DatabaseService.Insert(DefragmenterStatisticsTable.Name, where);
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Defragmenter, "Defragmenting " + drive.Drive + " failed: " + ex.Message);
                }
                finally
                {
                    // Runs even when the engine or the database throws, so every drive ends marked
                    // finished and no handler stays attached.
                    _dll.OnFinished -= onFinished;
                    _dll.OnProgress -= onProgress;
                    drive.SetFinished();
                }
            }
        }

        public DefaultResponse Cancel(CancelDefragmenterArgs args)
        {
            // The flag is set first so RunDrives stops before the next drive. Stop ends the
            // current drive, and the null check makes a cancel while idle do nothing.
            _cancel = true;
            lock (_lock) _dll?.Stop();
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// An empty where-dictionary selects every row of the statistics table. Each row's text
        /// columns are converted back to long and DateTime.
        /// </summary>
        public DefragmenterGetStatisticsResponse GetStatistics() => new DefragmenterGetStatisticsResponse
        {
            Response = EResponse.Success,
            Drives = DatabaseService.Select(DefragmenterStatisticsTable.Name, new Dictionary<string, string>()).Select(r => new DefragmenterGetStatisticsResponseItem
            {
                Id = TableHelper.ToLong(r[DefragmenterStatisticsTableColumn.Id.ToString()]),
                Drive = r[DefragmenterStatisticsTableColumn.Drive.ToString()],
                LastDefragmentation = TableHelper.ToDateTime(r[DefragmenterStatisticsTableColumn.LastDefragmentation.ToString()]),
            }).ToList(),
        };

        /// <summary>TRIM runs through Windows' own defrag.exe ("/L" retrims a volume).</summary>
        public DefaultResponse RunWinDefragTrim(TrimDefragmenterArgs args) =>
            new DefaultResponse { Response = ProcessLauncher.StartAndWait("defrag.exe", args.Drive + ": /L") == 0 ? EResponse.Success : EResponse.Error };
    }

    /// <summary>The defrag analysis runs in the device optimization worker like the other scanners.</summary>
    public class DefragScannerService : ScannerService
    {
        /// <summary>
        /// The shared scanner logic runs under CleanerName.Defrag.
        /// </summary>
        public DefragScannerService() : base(CleanerName.Defrag) { }
    }

    public class DefragRepairService : RepairService
    {
    }

    public class DesktopCleanerService : HostBaseService, IDesktopCleanerServiceHost
    {
        [Dependency]
        public IDesktopCleanerBackend Backend { get; set; }

        /// <summary>
        /// ConsolidationType is shifted down by one before the cast, so value 1 maps to extension
        /// 0. SaveExtensions applies the same shift, so both calls address the same list.
        /// </summary>
        public DesktopCleanerLoadExtensionsResponse LoadExtensions(DesktopCleanerLoadExtensionsArgs args) =>
            new DesktopCleanerLoadExtensionsResponse { Response = EResponse.Success, Extensions = Backend.GetExtensions((DesktopCleanerExtension)((int)args.ConsolidationType - 1)) };

        public DefaultResponse SaveExtensions(DesktopCleanerSaveExtensionsArgs args)
        {
            Backend.SetExtensions((DesktopCleanerExtension)((int)args.ConsolidationType - 1), args.Extensions);
            return new DefaultResponse { Response = EResponse.Success };
        }
    }

    /// <summary>The top CPU users, collected in the background; GetStatusProcessList answers InProgress until the list is there.</summary>
    public class CpuUsageService : HostBaseService, ICpuUsageServiceHost
    {
        /// <summary>
        /// Null until a collection finishes, and reset to null on every start.
        /// </summary>
        private List<ProcessUsage> _list;
        private bool _running;

        [Dependency]
        public ICpuUsageBackend Backend { get; set; }

        public DefaultResponse StartGetProcessList()
        {
            // A second start while a collection runs answers Busy.
            if (_running) return new DefaultResponse { Response = EResponse.Busy };
            _running = true;
            _list = null;
            // The finally clears _running even if the backend throws. _list then stays null, and
            // the status call answers Error.
            TaskFactory.Start("CpuUsage", () => { try { _list = Backend.GetProcessList(); } finally { _running = false; } });
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// A null list while running answers InProgress. A null list when nothing runs answers
        /// Error, which covers a failed collection or none started. Otherwise the list is returned
        /// with Success.
        /// </summary>
        public ProcessListResponse GetStatusProcessList() => _list == null
            ? new ProcessListResponse { Response = _running ? EResponse.InProgress : EResponse.Error }
            : new ProcessListResponse { Response = EResponse.Success, ProcessList = _list };

        public DefaultResponse CloseProcess(CloseProcessArgs args)
        {
            try
            {
                // The using disposes the process handle after Kill. An unknown id or an exited
                // process throws, and this is logged and answered as Error.
                using (var p = Process.GetProcessById(args.ProcessId)) p.Kill();
                return new DefaultResponse { Response = EResponse.Success };
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Host, "CloseProcess " + args.ProcessId + ": " + ex.Message);
                return new DefaultResponse { Response = EResponse.Error };
            }
        }
    }

    /// <summary>Power schemes through the scheme backend; the service profile of a mode only with the PowerModes feature.</summary>
    public class PowerModeService : HostBaseService, IPowerModeServiceHost
    {
        /// <summary>
        /// Null while a scheme query is under way.
        /// </summary>
        private PowerSchemesListResponse _schemes;
        /// <summary>
        /// Starts as Finished at 100, so a poll before any switch sees a completed state.
        /// </summary>
        private SwitchServicesProgress _progress = new SwitchServicesProgress { Response = EResponse.Finished, Percentage = 100 };
        /// <summary>
        /// Non-null only after a profile switch has run the changer; while it is set,
        /// GetSwitchingProgress reads from it instead of _progress.
        /// </summary>
        private SwitchServicesLogger _logger;

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IPowerSchemeManagerBackend Backend { get; set; }

        [Dependency]
        public ISettingsServiceHost Settings { get; set; }

        public DefaultResponse Initialize() => new DefaultResponse { Response = EResponse.Success };

        public DefaultResponse QuerySchemes()
        {
            // Cleared before the task starts, so GetQuerySchemesStatus answers InProgress until
            // the new list is there instead of handing out the old one.
            _schemes = null;
            TaskFactory.Start("QuerySchemes", () => _schemes = new PowerSchemesListResponse(Backend.GetSchemeList()) { Response = EResponse.Success });
            return new DefaultResponse { Response = EResponse.Success };
        }

        public PowerSchemesListResponse GetQuerySchemesStatus() => _schemes ?? new PowerSchemesListResponse { Response = EResponse.InProgress };

        /// <summary>
        /// Does no work; the current mode is read when GetQueryCurrentModeStatus is called.
        /// </summary>
        public DefaultResponse QueryCurrentMode() => new DefaultResponse { Response = EResponse.Success };

        public CurrentModeResponse GetQueryCurrentModeStatus()
        {
            // The mode comes from the same settings key that a permanent switch writes, with
            // Windows as the default. The TryParse result is ignored, so unparsable text leaves
            // mode at 0 before the cast.
            int.TryParse(Settings.GetValue(new SettingsGetArgs { Section = "Power Profiles", Key = "PowerMode", Default = ((int)PowerMode.Windows).ToString() }).Value, out var mode);
            return new CurrentModeResponse { Response = EResponse.Finished, PowerMode = (PowerMode)mode, SchemeGuid = Backend.GetActiveScheme() };
        }

        /// <summary>
        /// A profile switch reports through the changer's logger (a fresh one per switch), whose progress reaches 100
        /// when the profile's services are done; a switch of the scheme alone is done when the scheme is set. A switch
        /// that throws ends as Failed, the answer the UI's poll stops on.
        /// </summary>
        public DefaultResponse SwitchCurrentMode(SwitchModeRequest request)
        {
            // _logger is cleared first, so polls see this InProgress 0 state until the task
            // finishes.
            _logger = null;
            _progress = new SwitchServicesProgress { Response = EResponse.InProgress, Percentage = 0, Log = new List<string>() };
            TaskFactory.Start("SwitchCurrentMode", () =>
            {
                // An empty SchemeGuid leaves the active scheme as it is.
                if (!string.IsNullOrEmpty(request.SchemeGuid)) Backend.SetActiveScheme(request.SchemeGuid);
                SwitchServicesLogger logger = null;
                // The service profile is applied only if the PowerModes feature is allowed and a
                // changer is registered. Otherwise only the scheme changes.
                if (ServiceHelper.IsOptimizationAllowed(LicenseFeature.PowerModes, Container) && Container.IsRegistered<IPowerModeServiceChanger>())
                {
                    logger = new SwitchServicesLogger();
                    // The ParameterOverride named "logger" hands the fresh logger to the changer's
                    // constructor parameter of that name.
                    Container.Resolve<IPowerModeServiceChanger>(new ParameterOverride("logger", logger)).ApplyProfile(request.PowerMode, request.Permanent, request.UILanguage);
                }
                if (request.Permanent)
                    Settings.SetValue(new SettingsSetArgs { Section = "Power Profiles", Key = "PowerMode", Value = ((int)request.PowerMode).ToString() });
                // The logger is published only after ApplyProfile returns. A scheme-only switch
                // instead ends as Finished at 100, keeping the log list made at the start.
                if (logger != null)
                    _logger = logger;
                else
                    _progress = new SwitchServicesProgress { Response = EResponse.Finished, Percentage = 100, Log = _progress.Log };
            }, ex =>
            {
                Log.Error(LogModule.Host, "SwitchCurrentMode failed: " + ex.Message);
                // _logger is still null on this path, so the poll returns this Failed state with
                // the exception message as its only log line.
                _progress = new SwitchServicesProgress { Response = EResponse.Failed, Log = new List<string> { ex.Message } };
            });
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// The logger's reading is preferred whenever a logger is set; if it is absent or Read
        /// returns null, _progress is answered.
        /// </summary>
        public SwitchServicesProgress GetSwitchingProgress() => _logger?.Read() ?? _progress;
    }
}
