// The first commit's engine uses these types but does not declare them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry
{
    /// <summary>
    /// Registry64 and Registry32 have the values of the Win32 flags KEY_WOW64_64KEY and
    /// KEY_WOW64_32KEY; Default is 0 and sets neither.
    /// </summary>
    public enum RegistryView { Default = 0, Registry64 = 0x100, Registry32 = 0x200 }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    /// <summary>Data of one pre-install check; a verifier that supports it runs the check.</summary>
    public interface IVerificationInfo { }

    /// <summary>
    /// This and the uninstall comparer add nothing to IComparer, but as distinct types one
    /// container can hold a separate comparer for each.
    /// </summary>
    public interface IInstallPackageInfoComparer : IComparer<PackageInfo> { }

    public interface IUninstallPackageInfoComparer : IComparer<PackageInfo> { }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Verification
{
    /// <summary>
    /// Aliases share the value of the member they equal, so ToString or logging of such a value may
    /// print any of its names, not reliably the first.
    /// </summary>
    public enum VerificationResult
    {
        // The code names each result under the names of several generations (the tracking maps InvalidSignature to
        // "SignatureVerificationFailed" and WebRequestFailed to "NoInternetConnection"): one value per result.
        Success = 0, Verified = Success, Unknown, GeneralVerificationError, OtherError, InvalidSignature, SignatureVerificationFailed = InvalidSignature,
        NotSupportedOs, OsNotSupported = NotSupportedOs, UnsupportedOs = NotSupportedOs, NotSupportedOperatingSystemVersion = NotSupportedOs,
        /// <summary>
        /// An implicit value counts on from the member just before it, alias or not:
        /// NotEnoughFreeSpace follows an alias of 5 and is 6, and NoProduct ends at 12. Adding a
        /// new name without "=" in the middle shifts every later number.
        /// </summary>
        NotEnoughFreeSpace, UnsufficientDiskSpace = NotEnoughFreeSpace,
        NotSupportedCountry, CountryNotSupported = NotSupportedCountry, Embargo = NotSupportedCountry, RefusedByBackend = NotSupportedCountry,
        AnotherSecurityAppInstalled, AnotherSecurityAppExists = AnotherSecurityAppInstalled, IncompatibleSecurityAppFound = AnotherSecurityAppInstalled,
        OtherIncompatibleSecurityAppDetected = AnotherSecurityAppInstalled, SecurityProtocolNotInstalled, SecurityProtocolTlS12NotInstalled = SecurityProtocolNotInstalled,
        NoInternetConnection, NetworkError = NoInternetConnection, WebRequestFailed = NoInternetConnection, DotNetUpdatesRequired, NoProduct
    }

    public interface IVerificationInfoFactory
    {
        List<IVerificationInfo> Create();
    }

    public interface IVerifier
    {
        bool Supports(IVerificationInfo value);
        VerificationResult Verify(IVerificationInfo value, IEnumerable<PackageInfo> packageInfos);
    }

    public interface IVerifierFactory
    {
        IVerifier GetVerifier(IVerificationInfo verificationInfo);
    }

    public interface IVerification
    {
        VerificationResult Run(IEnumerable<PackageInfo> packageInfos);
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download
{
    public interface IDownloadStatusFeed : Reactive.IObservable<DownloadStatus> { }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring
{
    /// <summary>The tasks whose progress makes up the overall progress; Collect takes a snapshot safe to read.</summary>
    internal sealed class TasksCollection : IEnumerable<TaskBase>
    {
        /// <summary>
        /// Every member locks on this list.
        /// </summary>
        private readonly List<TaskBase> _tasks = new List<TaskBase>();

        public void AddRange(IEnumerable<TaskBase> tasks) { lock (_tasks) _tasks.AddRange(tasks); }

        public void Clear() { lock (_tasks) _tasks.Clear(); }

        /// <summary>
        /// Copies under the lock; callers then read the copy without the lock, and later AddRange
        /// or Clear don't change it.
        /// </summary>
        public ICollection<TaskBase> Collect() { lock (_tasks) return _tasks.ToList(); }

        /// <summary>
        /// Each enumeration takes a new snapshot, so a concurrent change never breaks a foreach,
        /// and two enumerations may see different contents.
        /// </summary>
        public IEnumerator<TaskBase> GetEnumerator() => Collect().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [DryIocAttributes.ExportEx(typeof(IUpdateLoopFactory))]
    internal sealed class UpdateLoopFactory : IUpdateLoopFactory
    {
        /// <summary>
        /// Each call makes a new loop that doesn't run until EnsureRunning is called.
        /// </summary>
        public IUpdateLoop Create(Func<bool> predicate, LoopAction action, TimeSpan interval) => new UpdateLoop(predicate, action, interval);
    }

    /// <summary>Runs the action every interval on a background thread while the predicate holds; EnsureRunning starts it again.</summary>
    internal sealed class UpdateLoop : IUpdateLoop
    {
        private readonly Func<bool> _predicate;
        private readonly LoopAction _action;
        private readonly TimeSpan _interval;
        /// <summary>
        /// 1 while this loop's thread is alive and 0 otherwise; changed only through Interlocked.
        /// </summary>
        private int _running;

        public UpdateLoop(Func<bool> predicate, LoopAction action, TimeSpan interval) { _predicate = predicate; _action = action; _interval = interval; }

        public void EnsureRunning()
        {
            // Only the caller that flips 0 to 1 starts a thread; repeated or concurrent calls
            // while it runs return at once.
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
                return;
            new Thread(() =>
            {
                var watch = Stopwatch.StartNew();
                while (true)
                {
                    // Sleeps first, so the action never runs before one interval has passed; the
                    // predicate is checked after each sleep, and once it is false the thread ends
                    // without another action.
                    Thread.Sleep(_interval);
                    if (!_predicate()) break;
                    // The action gets the time since its previous start, including the sleep and
                    // that run's own duration, e.g. a 100 ms interval and a 30 ms action give
                    // about 130 ms.
                    var elapsed = watch.Elapsed;
                    watch.Restart();
                    _action(elapsed);
                }
                // Clears the flag so that a later EnsureRunning can start a new thread.
                Interlocked.Exchange(ref _running, 0);
            }) { IsBackground = true }.Start();
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    /// <summary>Lets one operation run at a time: Set waits until the previous holder has released.</summary>
    public sealed class SemaphoreGuard
    {
        /// <summary>
        /// Initial and maximum count are both 1, so at most one holder.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Blocks with no timeout until the count is free.
        /// </summary>
        public void Set() => _semaphore.Wait();

        public void Release()
        {
            // Releases only at count 0, so a second Release, or a Release without Set, doesn't
            // exceed the maximum of 1, which SemaphoreSlim would refuse with
            // SemaphoreFullException.
            if (_semaphore.CurrentCount == 0)
                _semaphore.Release();
        }
    }

    public class SecurityProductState
    {
        public WscSecurityProductState ProductState { get; set; }
        public WscSecuritySignaturesState SignaturesState { get; set; }
    }

    public class SecurityProductInfo
    {
        public string DisplayName { get; set; }
        public string ProductExe { get; set; }
        public SecurityProductState ProductState { get; set; }
    }

    /// <summary>Hides the signed-in user's name in texts sent off the machine (e.g. paths of installer logs).</summary>
    public sealed class ContentPrivacyProtector
    {
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly IEnvironment _environment;

        public ContentPrivacyProtector(IFileSystemUtils fileSystemUtils, IEnvironment environment)
        {
            _fileSystemUtils = fileSystemUtils;
            _environment = environment;
        }

        public string MaskUserName(string content)
        {
            // Takes the name from USERNAME through IEnvironment; empty content or an unset name
            // leaves the content unchanged.
            var userName = _environment.GetEnvironmentVariable("USERNAME");
            if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(userName))
                return content;
            return System.Text.RegularExpressions.Regex.Replace(content,
                @"(?<=[\\/])" + System.Text.RegularExpressions.Regex.Escape(userName) + @"(?=[\\/]|$)", "<user>",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    public interface IFileLockHandle : IDisposable { }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
    /// <summary>Keeps a file open for reading with no write or delete sharing, so it can't change after it was checked.</summary>
    public sealed class FileLockHandle : IDisposable
    {
        private FileStream _stream;

        private FileLockHandle(FileStream stream) { _stream = stream; }

        /// <summary>
        /// FileShare.Read lets others read but makes opening for writing or deleting fail while the
        /// handle is held; FileMode.Open throws if the file is missing.
        /// </summary>
        public static FileLockHandle SetReadAccess(string fileName) =>
            new FileLockHandle(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read));

        public void Release() => Dispose();

        /// <summary>
        /// Exchange hands the stream to the first caller only, so Dispose and Release can be called
        /// any number of times.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _stream, null)?.Dispose();
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    /// <summary>Runs an installer or uninstaller process and reports its exit code once.</summary>
    public class ExecutableProcess : IExecutableProcess
    {
        private readonly IProcessFactory _processFactory;
        private Action<int> _onExited;
        private int _exitReported;

        public ExecutableProcess(IProcessFactory processFactory) { _processFactory = processFactory; }

        protected IProcess Process { get; private set; }

        public void Start(string path, string arguments, Dictionary<string, string> environmentVariables, Action<int> onExitedCallback)
        {
            // Stored before the process starts, so an early exit still finds the callback.
            _onExited = onExitedCallback;
            // A null environment becomes an empty dictionary. When BuildPath returns the path
            // unchanged, arguments pass through; otherwise path setup.msi with arguments /qn
            // becomes /I "setup.msi" /qn, and empty arguments leave no trailing space.
            Process = _processFactory.Create(BuildPath(path), BuildArguments(path, arguments), environmentVariables ?? new Dictionary<string, string>());
            // Subscribed before Start, so an immediate exit is not missed.
            Process.Exited += OnProcessExited;
            Process.Start();
            OnProcessCreated();
        }

        /// <summary>
        /// Does nothing before Start.
        /// </summary>
        public void Kill() => Process?.Kill();

        /// <summary>The executable to start; a subclass gives the program that opens the package (e.g. msiexec).</summary>
        protected virtual string BuildPath(string path) => path;

        /// <summary>The arguments; when another program opens the package, the package comes first after /I.</summary>
        protected virtual string BuildArguments(string path, string arguments) =>
            BuildPath(path) == path ? arguments : $"/I \"{path}\" {arguments}".TrimEnd();

        protected virtual void OnProcessCreated() { }

        /// <summary>
        /// Reads ExitCode from Process when Exited arrives.
        /// </summary>
        protected virtual void OnProcessExited(object sender, EventArgs args) => TriggerExited(Process.ExitCode);

        protected void TriggerExited(int exitCode)
        {
            // Only the first call gets through, so the callback runs at most once even if Exited
            // fires again or a subclass also calls TriggerExited.
            if (Interlocked.Exchange(ref _exitReported, 1) == 0)
                _onExited?.Invoke(exitCode);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && Process != null)
            {
                // Unsubscribes before disposing, so a late Exited no longer reaches this object.
                Process.Exited -= OnProcessExited;
                Process.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    /// <summary>The key-bound registries of the Dalrotia keys (their interfaces name the keys).</summary>
    public class RegistryFactory
    {
        private readonly WindowsRegistry.IRegistry _registry;

        public RegistryFactory(WindowsRegistry.IRegistry registry) { _registry = registry; }

        [DryIocAttributes.ExportEx(typeof(IDalrotiaSecurityRegistry))]
        public IDalrotiaSecurityRegistry CreateDalrotiaSecurityRegistry() => new KeyBoundRegistry(_registry, @"HKEY_LOCAL_MACHINE\Software\Dalrotia\AntiVir Security");

        [DryIocAttributes.ExportEx(typeof(IBootstrapperRegistry))]
        public IBootstrapperRegistry CreateBootstrapperRegistry() => new KeyBoundRegistry(_registry, @"HKEY_LOCAL_MACHINE\Software\Dalrotia\Spotlight\Bootstrapper");

        /// <summary>
        /// Unlike the two above, this one carries no export attribute; RestartStateHelper takes an
        /// ICommonDalrotiaRegistry for its flag.
        /// </summary>
        public ICommonDalrotiaRegistry CreateCommonDalrotiaRegistry() => new KeyBoundRegistry(_registry, @"HKEY_LOCAL_MACHINE\Software\Dalrotia\Common");
    }

    /// <summary>
    /// Remembers that a run asked for a restart: a registry flag plus a marker file that Windows deletes
    /// at the next boot, so a missing marker means the restart has happened.
    /// </summary>
    [DryIocAttributes.ExportEx(typeof(IRestartStateHelper))]
    public class RestartStateHelper : IRestartStateHelper
    {
        private const string RestartRequiredValueName = "RestartRequired";
        private readonly ICommonDalrotiaRegistry _registry;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly Logging.ILogger _logger;

        public RestartStateHelper(ICommonDalrotiaRegistry registry, IFileSystemUtils fileSystemUtils, Logging.ILogger<RestartStateHelper> logger)
        {
            _registry = registry;
            _fileSystemUtils = fileSystemUtils;
            _logger = logger;
        }

        /// <summary>
        /// Lives in the current user's temp folder and is recomputed on each access.
        /// </summary>
        private static string MarkerFile => Path.Combine(Path.GetTempPath(), "dalrotia_spotlight_restart_pending.marker");

        /// <summary>
        /// Reads with a default of 0, so a missing value means no restart is pending; only the
        /// value 1 counts.
        /// </summary>
        public bool IsRebootRequiredByLastStart => _registry.Read(RestartRequiredValueName, 0) == 1;

        /// <summary>
        /// True only if the flag is set and the marker is gone; SetRestartRequiredState schedules
        /// the marker's deletion at reboot, so its absence means the restart took place.
        /// </summary>
        public bool IsRebootPerformedSinceLastStart => IsRebootRequiredByLastStart && !_fileSystemUtils.FileExists(MarkerFile);

        public void SetRestartRequiredState()
        {
            // The marker is created and scheduled before the flag is written, so once the flag
            // exists the marker is already in place; the reverse order could briefly look like a
            // completed restart.
            _fileSystemUtils.CreateFile(MarkerFile);
            _fileSystemUtils.ScheduleDeleteAfterReboot(MarkerFile);
            _registry.Write(RestartRequiredValueName, "1");
            _logger.Info("Restart required state set");
        }

        public void ResetRestartRequiredState()
        {
            // Clears both the flag and the marker, so RunMode answers Default on the next run.
            _registry.Delete(RestartRequiredValueName);
            _fileSystemUtils.TryDeleteFile(MarkerFile);
        }
    }

    /// <summary>Resume after the restart a previous run asked for; RequireRestart while it is still pending.</summary>
    [DryIocAttributes.ExportEx(typeof(IRunModeProvider))]
    public class RunModeProvider : IRunModeProvider
    {
        private readonly IRestartStateHelper _restartStateHelper;

        public RunModeProvider(IRestartStateHelper restartStateHelper) { _restartStateHelper = restartStateHelper; }

        /// <summary>
        /// No flag gives Default; the flag with the marker gone gives Resume; the flag with the
        /// marker still present gives RequireRestart, because the restart has not happened yet.
        /// </summary>
        public RunMode RunMode =>
            !_restartStateHelper.IsRebootRequiredByLastStart ? RunMode.Default
            : _restartStateHelper.IsRebootPerformedSinceLastStart ? RunMode.Resume : RunMode.RequireRestart;
    }
}
