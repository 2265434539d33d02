// The host side of device optimization (scans and repairs run in the worker process
// Dalrotia.Optimizer.Core.DeviceOptimization.exe), the quick scans and the registry helpers the host
// registers or calls and no Optimizer file declares; written from their callers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Analyzer.Scanners;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>Tracks the worker thread of a scan or repair, cancels it, and clears cached results when a scanner setting changes.</summary>
    public abstract class DeviceOptimizerServiceBase : HostBaseService, IDisposable
    {
        /// <summary>
        /// _scanThread is the thread that waits for the worker; IsBusy reports on it through
        /// CleanerCommonUtils, and StartScan, cancel and the settings handler all consult IsBusy.
        /// </summary>
        protected Thread _scanThread;
        private IDeviceOptimizationBackend _backend;
        private IUnityContainer _container;
        private ISettingsServiceHost _settingsService;
        /// <summary>
        /// Name appears in log lines and task names, and ScannerService also uses it as the
        /// worker's command-line switch.
        /// </summary>
        public string Name = "";

        protected abstract void ProcessOnOutputDataReceived(object sender, DataReceivedEventArgs e);

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public IUnityContainer Container
        {
            get => _container;
            // Setting Container triggers OnContainerSet, so a derived class can resolve what it
            // needs as soon as the container is injected; ScannerService obtains its backend
            // there.
            set { _container = value; OnContainerSet(); }
        }

        protected virtual void OnContainerSet() { }

        [Dependency]
        public ISettingsServiceHost SettingsService
        {
            get => _settingsService;
            // The handler is subscribed whenever a non-null settings service is assigned, and
            // Dispose removes it.
            set { _settingsService = value; if (value != null) value.ValueChanged += SettingsServiceValueChanged; }
        }

        public IDeviceOptimizationBackend DeviceOptimizationBackend
        {
            get => _backend;
            set
            {
                _backend = value;
                // Every assignment adds these handlers to the new backend, and Dispose removes the
                // output handler from the current one.
                _backend.ProcessExited += (s, e) => Log.Info(LogModule.Host, Name + " finished");
                _backend.ProcessOnOutputDataReceived += ProcessOnOutputDataReceived;
            }
        }

        protected bool IsBusy() => CleanerCommonUtils.ThreadIsBusy(ref _scanThread);

        /// <summary>Asks the worker to stop ("cancel" on its standard input) and ends it if it still runs a second later.</summary>
        protected DefaultResponse CancelDeviceOptimizer()
        {
            // With nothing running the answer is Failed and nothing is written to the worker.
            if (!IsBusy())
            {
                Log.Warning(LogModule.Host, "Cancel <" + Name + "> not running");
                return new DefaultResponse { Response = EResponse.Failed };
            }
            // The worker gets a "cancel" line on its standard input; a second later the task kills
            // it if the scan thread is still busy, which happens only when the backend is the
            // concrete DeviceOptimizationBackend; the caller gets Cancelling at once.
            DeviceOptimizationBackend.WriteToStandardInput("cancel");
            TaskFactory.Start(Name + "CancelTask", () =>
            {
                Thread.Sleep(1000);
                if (IsBusy()) (DeviceOptimizationBackend as DeviceOptimizationBackend)?.TerminateProcess();
            });
            return new DefaultResponse { Response = EResponse.Cancelling };
        }

        private void SettingsServiceValueChanged(object sender, SettingsSetArgs e)
        {
            // Only keys of the Scanner section that contain "skipcreatedwithin" in any letter case
            // clear the cached result entries, and only while no scan or repair runs.
            if (e.Section == "Scanner" && e.Key.ToLower().Contains("skipcreatedwithin") && !IsBusy())
                ResultItemsCache.InvalidateAllEntries(DatabaseService);
        }

        public void Dispose()
        {
            if (_settingsService != null) _settingsService.ValueChanged -= SettingsServiceValueChanged;
            if (_backend != null) _backend.ProcessOnOutputDataReceived -= ProcessOnOutputDataReceived;
        }
    }

    /// <summary>One scanner per cleaner; its counts come from the worker's output lines "checkedCount,checkedSize[,allCount,allSize]".</summary>
    public class ScannerService : DeviceOptimizerServiceBase, IScannerServiceHost
    {
        private readonly CleanerName _cleanerName;
        private readonly LicenseFeature _analyseFeature;
        /// <summary>
        /// The four counts are reset by each StartScan and then overwritten by the worker's output
        /// lines.
        /// </summary>
        private long _checkedCount, _checkedSize, _allCount, _allSize;

        public ScannerService(CleanerName cleaner)
        {
            _cleanerName = cleaner;
            Name = cleaner + "Scanner";
            // For Registry the text parsed is "RegistryCleanerAnalyse"; when LicenseFeature has no
            // such member the parse fails and the field keeps its default value.
            Enum.TryParse(cleaner + "CleanerAnalyse", out _analyseFeature);
        }

        /// <summary>
        /// The backend is the one registered in the container under the cleaner's name.
        /// </summary>
        protected override void OnContainerSet() => DeviceOptimizationBackend = Container.Resolve<IDeviceOptimizationBackend>(_cleanerName.ToString());

        // Running while the worker scans, else Finished: the clients poll while Processing, the master scan counts Finished.
        public DefaultResponse GetStatus() => new DefaultResponse { Response = IsBusy() ? EResponse.Running : EResponse.Finished };

        public ScannerStatisticsResponse GetStatistics() => new ScannerStatisticsResponse
        {
            Response = IsBusy() ? EResponse.Running : EResponse.Finished,
            TotalFoundItems = _allCount, TotalFoundSize = _allSize, CheckedFoundItems = _checkedCount, CheckedFoundSize = _checkedSize,
        };

        public DefaultResponse StartScan(ScannerStartScanArgs args)
        {
            // Busy is checked before the licence, so a running scan answers Busy even when the
            // feature is disabled; a disabled feature answers NotAllowed.
            if (IsBusy()) return new DefaultResponse { Response = EResponse.Busy };
            if (!ServiceHelper.IsFeatureEnabled(_analyseFeature, Container)) return new DefaultResponse { Response = EResponse.NotAllowed };
            _checkedCount = _checkedSize = _allCount = _allSize = 0;
            // Example: Name "RegistryScanner", session 7, low priority and one-click-fix mode give
            // "/RegistryScanner 7 /lowPriority /oneclickfix"; normal priority adds no priority
            // switch.
            var param = "/" + Name + " " + args.SessionId + (args.Priority == ScannerStartPriority.Low ? " /lowPriority" : args.Priority == ScannerStartPriority.High ? " /highPriority" : "")
                        + (args.Mode == MasterScannerMode.OneClickFix ? " /oneclickfix" : "");
            // StartProcessAndWait blocks this thread until the worker exits, so IsBusy stays true
            // for the whole life of the worker process.
            _scanThread = TaskFactory.Start("ScanThread", ThreadPriority.Normal, () => DeviceOptimizationBackend.StartProcessAndWait(param));
            return new DefaultResponse { Response = EResponse.Success };
        }

        public DefaultResponse CancelScan() => CancelDeviceOptimizer();

        protected override void ProcessOnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Blank output lines are ignored, and the counts keep their last values.
            if (string.IsNullOrWhiteSpace(e.Data)) return;
            var parts = e.Data.Split(',');
            // "12,3400" updates only the checked count and size, while "12,3400,50,9000" updates
            // all four; a part that fails to parse sets its field to 0, as TryParse does.
            if (parts.Length >= 2) { long.TryParse(parts[0], out _checkedCount); long.TryParse(parts[1], out _checkedSize); }
            if (parts.Length >= 4) { long.TryParse(parts[2], out _allCount); long.TryParse(parts[3], out _allSize); }
        }
    }

    /// <summary>Runs the worker Dalrotia.Optimizer.Core.DeviceOptimization.exe beside the host and relays its output lines.</summary>
    public class DeviceOptimizationBackend : IDeviceOptimizationBackend
    {
        public const string WorkerExe = "Dalrotia.Optimizer.Core.DeviceOptimization.exe";
        private Process _process;

        public event EventHandler ProcessExited;
        public event DataReceivedEventHandler ProcessOnOutputDataReceived;

        public void StartProcessAndWait(string parameters)
        {
            // The worker runs from the host's module directory without a shell or window, with
            // standard input and output redirected so cancel can be written and counts read.
            var info = new ProcessStartInfo(Path.Combine(GlobalFunctions.GetModuleDir(), WorkerExe), parameters)
            {
                UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            // _process is set for the length of the run so WriteToStandardInput and
            // TerminateProcess can reach it; afterwards the using disposes it and the field
            // returns to null, when both calls do nothing.
            using (_process = new Process { StartInfo = info, EnableRaisingEvents = true })
            {
                _process.OutputDataReceived += (s, e) => ProcessOnOutputDataReceived?.Invoke(s, e);
                _process.Exited += (s, e) => ProcessExited?.Invoke(this, e);
                _process.Start();
                // Asynchronous reading starts only after Start, and each line reaches subscribers
                // on the reader's thread, not on the waiting thread.
                _process.BeginOutputReadLine();
                _process.WaitForExit();
            }
            _process = null;
        }

        public void WriteToStandardInput(string msg) => _process?.StandardInput.WriteLine(msg);

        public void WriteToConsoleOut(string msg) => Console.Out.WriteLine(msg);

        public void TerminateProcess()
        {
            // Kill throws InvalidOperationException when the process has already exited, and that
            // case is swallowed.
            try { _process?.Kill(); }
            catch (InvalidOperationException) { }
        }
    }
}

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities.QuickScan
{
    /// <summary>A quick estimate through the analyzer's scanners; Start records the statistics of the run.</summary>
    public abstract class QuickScan : IQuickScan
    {
        /// <summary>
        /// Name prefixes the statistic keys Start writes, so each cleaner keeps its own values.
        /// </summary>
        protected CleanerName Name;

        protected abstract void Run();

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary>
        /// Cancel does nothing; a started quick scan always runs to its end.
        /// </summary>
        public void Cancel() { }

        public void Start()
        {
            // Run executes synchronously, and the statistics are written only after it returns
            // without throwing, under keys made of the cleaner name followed by the key, such as
            // Junk followed by InitialScanTimestamp.
            Run();
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanCanceled, 1);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.InitialScanTimestamp, TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));
        }

        protected void WriteLog(string s, bool error)
        {
            // Errors go to Log.Error; everything else goes to Log.Info with its extra argument set
            // to false.
            if (error) Log.Error(LogModule.Host, s);
            else Log.Info(LogModule.Host, s, false);
        }
    }

    public class JunkQuickScan : QuickScan
    {
        public JunkQuickScan() { Name = CleanerName.Junk; }

        protected override void Run()
        {
            long count = 0, size = 0;
            // The scanner fills count and size through ref and logs through WriteLog, and the
            // totals are logged once it returns.
            new JunkScanner { Log = WriteLog }.CalculateJunk(ref count, ref size);
            WriteLog($"Quick junk scanner found {count} files with total size {size}", false);
        }
    }

    public class RegistryQuickScan : QuickScan
    {
        public RegistryQuickScan() { Name = CleanerName.Registry; }

        protected override void Run()
        {
            long issues = 0;
            new Dalrotia.Optimizer.Analyzer.Scanners.RegistryScanner { Log = WriteLog }.CalculateJunk(ref issues);
            WriteLog($"Quick registry scanner found {issues} issues", false);
        }
    }

    public class PrivacyQuickScan : QuickScan
    {
        public PrivacyQuickScan() { Name = CleanerName.Privacy; }

        protected override void Run()
        {
            long count = 0, size = 0;
            new PrivacyScanner { Log = WriteLog }.CalculateJunk(ref count, ref size);
            WriteLog($"Quick privacy scanner found {count} files with total size {size}", false);
        }
    }
}

namespace Dalrotia.Optimizer.Core.Common.Library
{
    /// <summary>
    /// The members are bit flags, and NameAndLastSet combines Key and Value, giving 1 | 4 = 5.
    /// </summary>
    public enum RegChangeNotifyFilter { Key = 1, Attribute = 2, Value = 4, Security = 8, NameAndLastSet = Key | Value }

    /// <summary>Raises RegChanged when a value under the key changes (the key's values are compared once a second).</summary>
    public class RegistryKeyWatcher
    {
        private readonly string _key;
        private Timer _timer;
        private string _last;

        public event EventHandler RegChanged;

        public RegistryKeyWatcher(string key, RegChangeNotifyFilter filter) { _key = key; }

        private string Snapshot()
        {
            // Only a key starting with HKEY_CURRENT_USER opens under CurrentUser, and any other
            // prefix opens under LocalMachine; the subkey path is everything after the first
            // backslash, so "HKEY_CURRENT_USER\Software\A" opens "Software\A", and a key with no
            // backslash is used whole.
            var i = _key.IndexOf('\\');
            var root = _key.StartsWith("HKEY_CURRENT_USER") ? Registry.CurrentUser : Registry.LocalMachine;
            using (var k = root.OpenSubKey(_key.Substring(i + 1)))
                return k == null ? string.Empty : string.Join("\n", k.GetValueNames().Select(n => n + "=" + k.GetValue(n)));
        }

        public void Start()
        {
            // The baseline is taken before the timer starts, so only later changes raise
            // RegChanged.
            _last = Snapshot();
            // The first comparison runs after one second and then once a second on a thread-pool
            // thread, and RegChanged is raised on that thread.
            _timer = new Timer(_ =>
            {
                var now = Snapshot();
                if (now != _last) { _last = now; RegChanged?.Invoke(this, EventArgs.Empty); }
            }, null, 1000, 1000);
        }

        /// <summary>
        /// Stop disposes the timer; a later Start creates a new timer with a fresh baseline.
        /// </summary>
        public void Stop() => _timer?.Dispose();
    }
}
