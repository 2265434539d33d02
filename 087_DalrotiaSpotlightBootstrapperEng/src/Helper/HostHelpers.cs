// The engine calls these host services through interfaces the first commit declares
// but does not implement. Process-, thread- and clock-based, as the callers use them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    [ExportEx(typeof(IClock))]
    public class Clock : IClock
    {
        public DateTime UtcNow => DateTime.UtcNow;
        public DateTime Now => DateTime.Now;
        public DateTimeOffset OffsetUtcNow => DateTimeOffset.UtcNow;
    }

    [ExportEx(typeof(IThread))]
    public class ThreadWrapper : IThread
    {
        public void Sleep(TimeSpan timeout) => Thread.Sleep(timeout);

        /// <summary>
        /// The wait is measured against UTC now only when Kind is Utc, while Local and Unspecified
        /// times are measured against local now. A time already past gives a zero or negative wait
        /// and returns at once; for example, a target 10 seconds ago gives a wait of minus 10
        /// seconds, so there is no sleep.
        /// </summary>
        public void SleepUntil(DateTime time)
        {
            var wait = time.Kind == DateTimeKind.Utc ? time - DateTime.UtcNow : time - DateTime.Now;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
        }
    }

    [ExportEx(typeof(ITaskRunner))]
    public class TaskRunner : ITaskRunner
    {
        /// <summary>
        /// The returned Task is dropped, so the caller neither waits for the action nor sees an
        /// exception it throws.
        /// </summary>
        public void RunOnBackgroundThread(Action action) => Task.Run(action);
    }

    [ExportEx(typeof(IVersionHelper))]
    public class VersionHelper : IVersionHelper
    {
        /// <summary>
        /// A null version is mapped to an empty string, which fails to parse, so the result is
        /// false with a null Version.
        /// </summary>
        public bool TryParse(string strVersion, out Version result) => Version.TryParse(strVersion ?? string.Empty, out result);

        public Version GetOsVersion() => Environment.OSVersion.Version;
    }

    /// <summary>Processes as System.Diagnostics.Process; a created process starts when Start is called.</summary>
    [ExportEx(typeof(IProcessFactory))]
    public class ProcessFactory : IProcessFactory
    {
        /// <summary>
        /// The process is built but not started, and the wrapper is marked unstarted, so HasExited
        /// stays null until Start. EnableRaisingEvents is set so that Exited can fire, and null
        /// arguments become an empty string.
        /// </summary>
        public IProcess Create(string path, string arguments = null, bool useShellExecute = false) =>
            new ProcessWrapper(new Process { StartInfo = new ProcessStartInfo(path, arguments ?? string.Empty) { UseShellExecute = useShellExecute }, EnableRaisingEvents = true });

        /// <summary>
        /// The cast holds because the three-parameter Create always returns a ProcessWrapper. That
        /// overload leaves UseShellExecute false, which StartInfo.EnvironmentVariables needs in
        /// order to apply. A key already in the environment is overwritten, and a null dictionary
        /// adds nothing.
        /// </summary>
        public IProcess Create(string path, string arguments, Dictionary<string, string> environmentVariables)
        {
            var process = (ProcessWrapper)Create(path, arguments);
            foreach (var variable in environmentVariables ?? new Dictionary<string, string>())
                process.Process.StartInfo.EnvironmentVariables[variable.Key] = variable.Value;
            return process;
        }

        /// <summary>
        /// Any exception from Start, such as a missing executable, reaches the caller and no
        /// process is returned.
        /// </summary>
        public IProcess CreateStarted(string path, string arguments = null, bool useShellExecute = false)
        {
            var process = Create(path, arguments, useShellExecute);
            process.Start();
            return process;
        }

        // The bootstrapper runs elevated; without a shell token to borrow, the process starts as the current user.
        public IProcess CreateUnElevatedStarted(string path, string arguments = null) => CreateStarted(path, arguments, true);

        /// <summary>
        /// The process list is read when GetByName is called. Each enumeration of the result builds
        /// fresh wrappers that are marked started, so their HasExited queries the real process.
        /// </summary>
        public IEnumerable<IProcess> GetByName(string name) => Process.GetProcessesByName(name).Select(p => (IProcess)new ProcessWrapper(p, true));

        public IProcess GetCurrent() => new ProcessWrapper(Process.GetCurrentProcess(), true);

        /// <summary>
        /// Candidates are first narrowed by name, so "C:\Apps\tool.exe" looks for processes named
        /// "tool". They are then kept only when their FilePath equals the full path, compared
        /// without regard to case. A relative path is resolved against the current directory.
        /// </summary>
        public IEnumerable<IProcess> GetByExecutableFilePath(string path) =>
            GetByName(Path.GetFileNameWithoutExtension(path)).Where(p => string.Equals(p.FilePath, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// _started guards HasExited, because Process.HasExited throws for a Process that was never
    /// started.
    /// </summary>
    internal sealed class ProcessWrapper : IProcess
    {
        private bool _started;

        public ProcessWrapper(Process process, bool started = false)
        {
            Process = process;
            _started = started;
            // Exited is re-raised with the wrapper as sender. It fires only when the underlying
            // Process has EnableRaisingEvents set, as Create sets it.
            process.Exited += (sender, args) => Exited?.Invoke(this, args);
        }

        public Process Process { get; }
        public event EventHandler Exited;
        public int ExitCode => Process.ExitCode;
        /// <summary>
        /// MainModule can throw when the process has exited or access is denied. Try turns that
        /// into null, so the name the process was started with is used instead.
        /// </summary>
        public string FilePath => Try(() => Process.MainModule?.FileName) ?? Process.StartInfo.FileName;
        public int Id => Process.Id;
        public string Name => Process.ProcessName;
        public IntPtr MainWindowHandle => Process.MainWindowHandle;
        public IntPtr Handle => Process.Handle;
        /// <summary>The process that started this one, by the id Windows keeps for it (ParentProcessUtilities); null when it is gone.</summary>
        public IProcess Parent => ParentProcessUtilities.TryGetParentProcessId(Process, out var parentId) ? ById(parentId) : null;
        /// <summary>
        /// HasExited is null both for a process not yet started and when the query throws, so
        /// callers must treat null as unknown.
        /// </summary>
        public bool? HasExited => _started ? Try(() => (bool?)Process.HasExited) : null;

        public void Start()
        {
            Process.Start();
            _started = true;
        }

        /// <summary>
        /// The timeout is truncated to whole milliseconds. A process without a message loop makes
        /// WaitForInputIdle throw InvalidOperationException, which Try turns into false.
        /// </summary>
        public bool WaitForInputIdle(TimeSpan timeout) => Try(() => Process.WaitForInputIdle((int)timeout.TotalMilliseconds));
        public void WaitForExit() => Process.WaitForExit();
        public bool WaitForExit(TimeSpan timeout) => Process.WaitForExit((int)timeout.TotalMilliseconds);
        public void Kill() => Process.Kill();

        /// <summary>The running processes whose parent id is this process's.</summary>
        public IEnumerable<IProcess> GetChildProcesses() =>
            Process.GetProcesses().Where(p => ParentProcessUtilities.TryGetParentProcessId(p, out var parentId) && parentId == Id).Select(p => (IProcess)new ProcessWrapper(p, true)).ToList();

        /// <summary>
        /// Disposing releases the underlying Process handle, also for wrappers obtained through
        /// GetByName, GetCurrent or Parent.
        /// </summary>
        public void Dispose() => Process.Dispose();

        private static IProcess ById(int id)
        {
            // GetProcessById throws ArgumentException when no process has that id.
            try { return new ProcessWrapper(Process.GetProcessById(id), true); }
            catch (ArgumentException) { return null; } // exited meanwhile
        }

        /// <summary>
        /// Only these three exception types become default(T): false for bool, and null for bool?
        /// and string. Any other exception reaches the caller.
        /// </summary>
        private static T Try<T>(Func<T> read)
        {
            try { return read(); }
            catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception || e is NotSupportedException) { return default(T); }
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    /// <summary>Installers signed with Azure code signing verify on Windows 10 and later.</summary>
    [ExportEx(typeof(IAzureCodeSigning))]
    public class AzureCodeSigning : IAzureCodeSigning
    {
        /// <summary>
        /// Non-Windows platforms always return true. On Windows only major version 10 or above
        /// passes, so version 6.1 gives false.
        /// </summary>
        public bool IsSupported() => Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Major >= 10;
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    /// <summary>Free space of the system drive, the size of its recycle bin and of the temp folder's files.</summary>
    [ExportEx(typeof(IDiskUsageInfoProvider))]
    public class DiskUsageInfoProvider : IDiskUsageInfoProvider
    {
        /// <summary>
        /// SystemRoot is recomputed on each read. "C:\Windows\system32" gives "C:\", and when the
        /// system directory is empty, the root of the temp path is used instead.
        /// </summary>
        private static string SystemRoot => Path.GetPathRoot(Environment.SystemDirectory is var dir && dir.Length > 0 ? dir : Path.GetTempPath());

        public bool TryGetSystemDiskFreeSpace(out long freeSpaceBytes) =>
            TryGet(() => new DriveInfo(SystemRoot).AvailableFreeSpace, out freeSpaceBytes);

        /// <summary>
        /// One unreadable folder under $Recycle.Bin makes the whole call return false with a size
        /// of 0, rather than a partial sum.
        /// </summary>
        public bool TryGetRecycleBinSize(out long recycleBinSizeBytes) => TryGet(() => FolderSize(Path.Combine(SystemRoot, "$Recycle.Bin")), out recycleBinSizeBytes);

        public bool TryGetSystemDriveFreeableTempFolderSpace(out long systemDriveTempFolderSizeBytes) =>
            TryGet(() => Path.GetPathRoot(Path.GetTempPath()) == SystemRoot ? FolderSize(Path.GetTempPath()) : 0, out systemDriveTempFolderSizeBytes);

        /// <summary>
        /// A missing folder counts as 0. File enumeration is lazy, so access errors surface inside
        /// Sum, where TryGet catches them.
        /// </summary>
        private static long FolderSize(string path) =>
            Directory.Exists(path) ? new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0;

        /// <summary>
        /// IO, access and argument errors give false with value 0, and any other exception reaches
        /// the caller.
        /// </summary>
        private static bool TryGet(Func<long> read, out long value)
        {
            try { value = read(); return true; }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException) { value = 0; return false; }
        }
    }

    /// <summary>Windows Security Center stand-in (a Windows host part): it reports no registered antivirus products.</summary>
    [ExportEx(typeof(IWindowsSecurityCenter))]
    public class WindowsSecurityCenter : IWindowsSecurityCenter
    {
        /// <summary>
        /// A new empty array is returned on every call, so callers always see zero products.
        /// </summary>
        public SecurityProductInfo[] GetAvProducts() => new SecurityProductInfo[0];
    }

    [ExportEx(typeof(IConditionAwaiter))]
    public class ConditionAwaiter : IConditionAwaiter
    {
        /// <summary>
        /// The condition is always checked at least once, and a zero timeout means exactly one
        /// check. With a 5 second timeout and a 1 second interval, checks run about every second,
        /// and false comes from the first failed check at or after the deadline. The total time can
        /// therefore exceed the timeout by up to one interval plus the condition's own run time.
        /// </summary>
        public bool Await(Func<bool> condition, TimeSpan timeout, TimeSpan checkInterval)
        {
            var end = DateTime.UtcNow + timeout;
            while (!condition())
            {
                if (DateTime.UtcNow >= end)
                    return false;
                Thread.Sleep(checkInterval);
            }
            return true;
        }
    }
}
