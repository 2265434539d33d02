// Helpers, enums and P/Invoke declarations the host files call and no Optimizer file declares, written from
// their callers. Shell, service-manager, event-log and idle measurements are Windows host parts.
global using OptimizerHostClient = Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Services.Backends;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>Log categories of the cleaner backends, cast to LogModule.</summary>
    public enum MessageCategory : uint { VfsBackend = LogModule.Junk }

    /// <summary>msconfig's startup location kinds (MsconfigItemInfo.RegRootKey).</summary>
    public enum StartupType : uint { CommonRegistry, UserRegistry, CommonLink, UserLink, Services }

    /// <summary>Group ids of the boot optimizer exclusion list ("1;App;HKCU\\Run" is a run key entry).</summary>
    public enum BootOptimizerGroup { Generic = 0, RunKey = 1, StartupFolder = 2, Service = 3, MsConfigTask = 4, AutorunsTask = 5 }

    /// <summary>
    /// The names double as script file names: ExecuteStage looks for "&lt;stage&gt;.cmd", such as
    /// "RestartCount.cmd".
    /// </summary>
    public enum UltraBootOptimizationStage { StartupDefragmentationStart, StartupDefragmentationEnd, RestartCount }

    public enum ItemCleanFlags { CLEANFLAG_NONE = 0, CLEANFLAG_RUNAVAST = 1 }

    public enum RegistryAttributes { REGATTR_NONE = 0, REGATTR_NEVEREXPAND = 1 }

    public static class RootKeyNames
    {
        public const string General = "General", BootOptimizer = "BootOptimizer";
    }

    public static class RegValueNames
    {
        public const string RestartsLeft = "RestartsLeft", ServiceAutoStarted = "ServiceAutoStarted";
    }

    /// <summary>
    /// Extension forms of TableHelper's conversions, so a stored string can be read as
    /// value.ToLong() or value.ToBool().
    /// </summary>
    public static class ResultValueExtensions
    {
        public static long ToLong(this string value) => TableHelper.ToLong(value);
        public static bool ToBool(this string value) => TableHelper.ToBool(value);
        public static string FromBool(this bool value) => TableHelper.FromBool(value);
        public static DateTime ToDateTime(this string value) => TableHelper.ToDateTime(value);
    }

    public static class StartupItemExtensions
    {
        /// <summary>
        /// Forwards to the static StartupItemBase.ToBootStoreItem.
        /// </summary>
        public static BootStoreItem ToBootStoreItem(this IStartupItemBase item) => StartupItemBase.ToBootStoreItem(item);
    }

    /// <summary>The licence record's state: valid while not expired, checked within three months, with an id and a serial.</summary>
    public static class LicenseStoreBackendDataExtension
    {
        /// <summary>
        /// Expired when the expiry date has passed, and also when it lies 20 years or more ahead.
        /// </summary>
        private static bool IsExpired(LicenseStoreBackendData d) => DateTime.Now > d.ExpirationDate || d.ExpirationDate >= DateTime.Now.AddYears(20);

        /// <summary>
        /// Valid needs all of these: not expired, a last check within the past three months and not
        /// in the future, an Id containing '-', and a non-blank Serial. A record last checked four
        /// months ago reads as Free even if it expires next year.
        /// </summary>
        private static bool IsValid(LicenseStoreBackendData d) =>
            !IsExpired(d) && d.LastCheckDate <= DateTime.Now && d.LastCheckDate >= DateTime.Now.AddMonths(-3)
            && !string.IsNullOrWhiteSpace(d.Id) && d.Id.Contains("-") && !string.IsNullOrWhiteSpace(d.Serial);

        /// <summary>
        /// Afterwards Product gives Free, because MinValue counts as expired, and Available gives
        /// false, because Id is blank.
        /// </summary>
        public static void Clear(this LicenseStoreBackendData d)
        {
            d.Id = d.Subscription = d.Serial = d.UserName = d.Email = string.Empty;
            d.LastCheckDate = d.ExpirationDate = DateTime.MinValue;
            d.IsBeta = false;
        }

        /// <summary>
        /// Only a valid record counts as the paid product; anything else is Free.
        /// </summary>
        public static LicenseStoreBackendProduct Product(this LicenseStoreBackendData d) =>
            IsValid(d) ? LicenseStoreBackendProduct.Optimizer : LicenseStoreBackendProduct.Free;

        /// <summary>True for an expired paid licence too (it can be renewed).</summary>
        public static bool Available(this LicenseStoreBackendData d) => IsValid(d) || (IsExpired(d) && !string.IsNullOrWhiteSpace(d.Id));
    }

    /// <summary>Runs the stage scripts of the ultra boot optimization ("&lt;module dir&gt;\BootOptimizer\&lt;stage&gt;.cmd") one at a time.</summary>
    public static class BootOptimizerScripts
    {
        /// <summary>
        /// Holds the running cmd.exe so Cancel can kill it; null between stages.
        /// </summary>
        private static Process _process;
        /// <summary>
        /// The task from the latest Run; a second Run replaces it without waiting, so IsRunning
        /// reflects only the newest.
        /// </summary>
        private static System.Threading.Tasks.Task _task;

        public static bool IsRunning() => _task != null && !_task.IsCompleted;

        /// <summary>
        /// onFinished runs after the stage even when no script exists, but not when ExecuteStage
        /// throws.
        /// </summary>
        public static void Run(UltraBootOptimizationStage stage, Action onFinished = null) =>
            _task = TaskFactory.Start("BootOptimizerScripts." + stage, () => { ExecuteStage(stage); onFinished?.Invoke(); });

        public static void Cancel()
        {
            // Only the current cmd.exe is killed; its stage then returns and onFinished still
            // runs.
            try { if (_process != null && !_process.HasExited) _process.Kill(); }
            catch (Exception ex) { Log.Warning(LogModule.ServiceHost, "BootOptimizerScripts.Cancel: " + ex.Message); }
        }

        public static void ExecuteStage(UltraBootOptimizationStage stage)
        {
            // Example: RestartCount runs "<module dir>\BootOptimizer\RestartCount.cmd" through
            // "cmd /c" with no window.
            var script = Path.Combine(GlobalFunctions.GetModuleDir(), "BootOptimizer", stage + ".cmd");
            Log.Info(LogModule.ServiceHost, "BootOptimizerScripts stage " + stage + (File.Exists(script) ? ": " + script : ": no script"));
            if (!File.Exists(script)) return;
            // Quotes keep a path with spaces intact; the field is set before the wait so Cancel
            // can reach the process meanwhile.
            using (_process = Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + script + "\"") { UseShellExecute = false, CreateNoWindow = true }))
                _process?.WaitForExit();
            // Cleared after disposal so Cancel does not act on a disposed process.
            _process = null;
        }
    }

    public class BootEvents
    {
        public DateTime SystemStarted;
    }

    /// <summary>Boot durations from the Diagnostics-Performance event log (event 100, BootTime in ms), newest first.</summary>
    public static class BootTimeEventLogReader
    {
        /// <summary>
        /// System start is estimated as now minus the uptime; masking with int.MaxValue keeps the
        /// subtracted milliseconds non-negative.
        /// </summary>
        public static BootEvents ReadBootEvents() =>
            new BootEvents { SystemStarted = DateTime.Now.AddMilliseconds(-(Environment.TickCount & int.MaxValue)) };

        /// <summary>
        /// Reads newest first and stops after numOfLastItems events. Only the first event per
        /// timestamp is kept, and events with six or fewer properties are skipped. Property 5 is
        /// divided by 1000, so 45000 ms is stored as 45 seconds.
        /// </summary>
        public static Dictionary<DateTime, uint> Read(int numOfLastItems)
        {
            var result = new Dictionary<DateTime, uint>();
            try
            {
                var query = new System.Diagnostics.Eventing.Reader.EventLogQuery("Microsoft-Windows-Diagnostics-Performance/Operational",
                    System.Diagnostics.Eventing.Reader.PathType.LogName, "*[System[(EventID=100)]]") { ReverseDirection = true };
                using (var reader = new System.Diagnostics.Eventing.Reader.EventLogReader(query))
                    for (var e = reader.ReadEvent(); e != null && result.Count < numOfLastItems; e = reader.ReadEvent())
                        if (e.TimeCreated.HasValue && !result.ContainsKey(e.TimeCreated.Value) && e.Properties.Count > 5)
                            result.Add(e.TimeCreated.Value, (uint)(Convert.ToUInt64(e.Properties[5].Value) / 1000));
            }
            catch (Exception ex)
            {
                // An unreadable or missing log is logged at verbose level and gives whatever was
                // collected, possibly an empty dictionary.
                Log.Verbose(LogModule.CleanerModule, "Boot time event log not readable: " + ex.Message);
            }
            return result;
        }
    }

    /// <summary>Boot time: from system start until the machine first becomes idle after the service started.</summary>
    public static class BootTimeHelper
    {
        /// <summary>
        /// Default wait of five minutes before ExecuteOnIdle gives up.
        /// </summary>
        private const int IdleTimeoutSeconds = 300;

        /// <summary>
        /// Set when the service starts; CalcBootTime reads it, so it has to be set first.
        /// </summary>
        public static DateTime ServiceStartTime { get; set; }

        /// <summary>Calls back with the seconds waited until the CPU load stays below 10% for 5 s; 0 when that never happens in time.</summary>
        public static void ExecuteOnIdle(Action<uint> callback, int timeoutSeconds = IdleTimeoutSeconds) => TaskFactory.Start("BootTimeHelper.ExecuteOnIdle", () =>
        {
            var watch = Stopwatch.StartNew();
            int idle = 0;
            var last = TotalCpu();
            while (watch.Elapsed.TotalSeconds < timeoutSeconds)
            {
                Thread.Sleep(1000);
                var now = TotalCpu();
                // A second is idle when all processes together used under 100 ms of CPU per core,
                // below 10% load; on 8 cores that is under 800 ms. Any busier second resets the
                // count.
                idle = (now - last).TotalMilliseconds < 100 * Environment.ProcessorCount ? idle + 1 : 0;
                last = now;
                // After 5 idle seconds in a row, reports when the quiet stretch began, at least 1,
                // so 0 stays reserved for timeout. Example: idle confirmed at 23.4 s gives 18.4,
                // cast to 18.
                if (idle >= 5) { callback((uint)Math.Max(1, watch.Elapsed.TotalSeconds - idle)); return; }
            }
            // Timed out without five quiet seconds in a row.
            callback(0);
        });

        private static TimeSpan TotalCpu()
        {
            var total = TimeSpan.Zero;
            // Processes that cannot be read are left out of the sum; each Process object is
            // disposed.
            foreach (var p in Process.GetProcesses())
                try { total += p.TotalProcessorTime; } catch (Exception) { } finally { p.Dispose(); }
            return total;
        }

        /// <summary>
        /// 0 stays 0, the timeout case. Otherwise it is the seconds from system start to service
        /// start plus the idle wait: a service started 40 s after boot that saw idle 18 s later
        /// gives 58.
        /// </summary>
        public static uint CalcBootTime(uint elapsedSeconds) => elapsedSeconds == 0 ? 0 :
            (uint)Math.Max(0, (ServiceStartTime - BootTimeEventLogReader.ReadBootEvents().SystemStarted).TotalSeconds + elapsedSeconds);

        /// <summary>
        /// For even counts the upper middle element is returned: {10, 20, 30, 40} gives 30. With
        /// sort false, the array has to be in order already.
        /// </summary>
        public static uint Mediana(uint[] values, bool sort)
        {
            if (values == null || values.Length == 0) return 0;
            var v = sort ? values.OrderBy(x => x).ToArray() : values;
            return v[v.Length / 2];
        }

        /// <summary>The median of the earlier boots minus this boot, never below 0.</summary>
        public static uint CalcSavedTime(uint bootTime, uint[] history)
        {
            // Example: history {50, 60, 70} has median 60; a boot of 45 saves 15, and a boot of 65
            // saves 0 rather than wrapping around.
            var median = Mediana(history, true);
            return median > bootTime ? median - bootTime : 0;
        }
    }

    /// <summary>The service control manager's API (advapi32).</summary>
    public static class SCManager
    {
        /// <summary>
        /// Fields follow the Win32 QUERY_SERVICE_CONFIGW layout in order; the strings are pointers
        /// to UTF-16 text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class QUERY_SERVICE_CONFIG
        {
            public uint dwServiceType, dwStartType, dwErrorControl;
            [MarshalAs(UnmanagedType.LPWStr)] public string lpBinaryPathName, lpLoadOrderGroup;
            public uint dwTagId;
            [MarshalAs(UnmanagedType.LPWStr)] public string lpDependencies, lpServiceStartName, lpDisplayName;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint access);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint access);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>
        /// Unicode entry point through CharSet; tagId is a pointer so IntPtr.Zero can be passed to
        /// leave the tag unchanged.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ChangeServiceConfig(IntPtr service, uint serviceType, uint startType, uint errorControl, string binaryPathName,
            string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password, string displayName);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ChangeServiceConfig2(IntPtr service, uint infoLevel, IntPtr info);

        /// <summary>
        /// Bound to QueryServiceConfigW. The usual pattern is to call once to learn bytesNeeded,
        /// then again with a buffer of that size.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "QueryServiceConfigW")]
        public static extern bool QueryServiceConfig(IntPtr service, IntPtr config, int bufSize, out int bytesNeeded);
    }

    /// <summary>Folder names and icons come from the Windows shell; here the folder's own name, and no icon.</summary>
    public static class ShFolder
    {
        /// <summary>
        /// Gives the last path segment, so "C:\Users\Public" gives "Public"; null or empty comes
        /// back unchanged.
        /// </summary>
        public static string GetDisplayName(string path) =>
            string.IsNullOrEmpty(path) ? path : new DirectoryInfo(path).Name;
    }

    public static class ShellIcon
    {
        /// <summary>
        /// Always null, so callers get no icon bits.
        /// </summary>
        public static byte[] GetIconBitmapBits(string path) => null;
    }

    /// <summary>Lets a client on the host's pipes only if its executable carries Dalrotia's signature (same check on every pipe).</summary>
    public static class NamedPipeHelper
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeClientProcessId(IntPtr pipe, out uint clientProcessId);

        /// <summary>
        /// Gets the client's process id from the pipe handle and verifies that process's main
        /// executable file. Any failure, such as a client that has already exited or modules that
        /// cannot be read, is logged and refused with false.
        /// </summary>
        public static bool IsDalrotiaSignedClient(NamedPipeServerStream stream, bool mainPipe)
        {
            try
            {
                // The id comes from the live handle, so the check works only after a client has
                // connected.
                if (!GetNamedPipeClientProcessId(stream.SafePipeHandle.DangerousGetHandle(), out var pid))
                    return false;
                using (var process = Process.GetProcessById((int)pid))
                    return StartupAssemblyLoadVerifier.VerifyAssembly(process.MainModule.FileName);
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Communication, "Pipe client check failed: " + ex.Message);
                return false;
            }
        }
    }

    /// <summary>Telemetry (AME status) goes to the backend through ACP, a sign-in service: the stand-in only logs.</summary>
    public class AmeHelper
    {
        /// <summary>
        /// Only writes a verbose log line with the client's connection state.
        /// </summary>
        public void SendOptimizerStatus(Dalrotia.Optimizer.Core.Common.Library.Acp.IAcpClient acpClient, string serial) =>
            Log.Verbose(LogModule.Acp, "AME status not sent (stand-in), connected: " + (acpClient?.Connected() ?? false));
    }

    /// <summary>Error reports in %ProgramData%\Dalrotia\Optimizer\ErrorReports, sent by the error reporter (139).</summary>
    public class ErrorReport
    {
        /// <summary>
        /// Under the all-users application data folder, so every account writes to the same reports
        /// folder.
        /// </summary>
        public static string ReportsDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "Optimizer", "ErrorReports");

        /// <summary>"&lt;type&gt;: &lt;message&gt; at &lt;first stack line&gt;".</summary>
        public static string ExceptionToIdentifier(Exception exception) =>
            exception.GetType().FullName + ": " + exception.Message + " " + (exception.StackTrace ?? "").Split('\n')[0].Trim();

        /// <summary>details are Base64 of UTF-8 text (as ExceptionReportService sends them).</summary>
        public void Save(string identifier, string details)
        {
            try
            {
                Directory.CreateDirectory(ReportsDir);
                // Null details count as empty; details that are not valid Base64 throw, and the
                // report is only logged, not saved.
                var text = Encoding.UTF8.GetString(Convert.FromBase64String(details ?? ""));
                // The name suffix is the first 8 hex digits of the identifier's MD5, so reports of
                // the same exception share a suffix; two with the same identifier in the same
                // second map to the same file.
                var crc = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(identifier ?? ""))).Replace("-", "").Substring(0, 8);
                // The file name uses local time, while the header line records UTC.
                File.WriteAllText(Path.Combine(ReportsDir, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-") + crc + ".txt"),
                    "Date/time: " + DateTime.UtcNow.ToString("yyyy-MM-dd, HH:mm:ss") + "\r\nException message: " + identifier + "\r\n\r\n" + text);
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, "Failed to save error report: " + ex.Message);
            }
        }

        /// <summary>Starts the error reporter on the reports folder; the DSN is the "SentryDsn" value under the product key.</summary>
        public bool SendAll()
        {
            // Nothing starts when no DSN is set or the reporter is missing; true means only that
            // the reporter was started, not that reports were sent.
            var dsn = RegistryHelper.ReadString(GlobalDefinitions.OptimizerRegKey, "SentryDsn", "");
            var reporter = Path.Combine(GlobalFunctions.GetModuleDir(), "Dalrotia.Optimizer.Common.ErrorReporter.exe");
            if (string.IsNullOrEmpty(dsn) || !File.Exists(reporter)) return false;
            Process.Start(reporter, $"/name:Optimizer /reports:\"{ReportsDir}\" /sentrydsn:{dsn}");
            return true;
        }
    }
}

namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>
    /// Serialized under the contract name "windows-processes", with members named "file_path" and
    /// "arguments".
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name = "windows-processes")]
    public class WindowsProcesses
    {
        [System.Runtime.Serialization.DataMember(Name = "file_path")]
        public string FilePath { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "arguments")]
        public string Arguments { get; set; }
    }
}

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    /// <summary>Window messages the defrag message pump names in its log.</summary>
    public enum WindowsMessage
    {
        /// <summary>
        /// Values are the standard Win32 message ids, so a logged number maps back to its name by
        /// casting.
        /// </summary>
        WM_NULL = 0x0000, WM_CREATE = 0x0001, WM_DESTROY = 0x0002, WM_CLOSE = 0x0010, WM_QUIT = 0x0012, WM_TIMER = 0x0113, WM_USER = 0x0400,
    }
}

namespace Dalrotia.Optimizer.Core.Common.Library
{
    /// <summary>The licence store's values: UTF-8 text protected for this machine (DPAPI); empty data reads as "".</summary>
    public static class MyAHelper
    {
        /// <summary>
        /// Fixed extra entropy: data protected without this exact value cannot be unprotected here,
        /// and data protected here needs it too.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Dalrotia.Optimizer.MyA");

        /// <summary>
        /// LocalMachine scope: any account on this machine can decrypt, but another machine cannot.
        /// Null is protected as an empty string.
        /// </summary>
        public static byte[] Encrypt(string value) => ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? ""), Entropy, DataProtectionScope.LocalMachine);

        /// <summary>
        /// Null or empty data reads as an empty string; data from another machine or with other
        /// entropy throws to the caller.
        /// </summary>
        public static string Decrypt(byte[] data) =>
            data == null || data.Length == 0 ? string.Empty : Encoding.UTF8.GetString(ProtectedData.Unprotect(data, Entropy, DataProtectionScope.LocalMachine));
    }

    /// <summary>Starting a program in another user's session needs the WTS token API (a Windows host part); here it starts in this session.</summary>
    public static class Impersonate
    {
        public static int StartInSession(string file, string arguments, uint sessionId = 0, bool hidden = false)
        {
            // Returns the new process id, or 0 when Process.Start returns no process; the handle
            // is disposed but the program keeps running.
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, CreateNoWindow = hidden }))
                return process?.Id ?? 0;
        }

        /// <summary>The exit code of the program; -1 when it could not be started.</summary>
        public static int StartAndWaitInSession(string file, string arguments, uint sessionId = 0, bool hidden = false)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, CreateNoWindow = hidden }))
            {
                // Only a null process becomes -1; exceptions from Process.Start, such as a missing
                // file, reach the caller.
                if (process == null) return -1;
                // Blocks until the program exits, with no timeout.
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}

namespace Dalrotia.Optimizer.Core.Common.Library.Acp
{
    public static class MeResource
    {
        /// <summary>The signed-in user from the backend's /v2/me (first element); empty fields when offline or after 30 s.</summary>
        public static MeResourceUserInfo GetLoggedInUserInfo(this IAcpClient acpClient)
        {
            // Starts with empty fields and is returned as is on any failure.
            var user = new MeResourceUserInfo();
            try
            {
                // Offline: returns at once, without a request.
                if (!acpClient.CheckConnection()) return user;
                var done = new ManualResetEvent(false);
                // The wait happens only if DispatchRequest accepted the request; the callback sets
                // the event even when the payload has no data.
                if (acpClient.ResourceHandler().DispatchRequest(Dalrotia.Acp.Messages.Request.Create("GET", "backend", "/v2/me"), response =>
                {
                    var resp = Dalrotia.Acp.Messages.JsonApi.CollectionResponse<ServiceStack.Text.JsonObject>.ConvertFrom(response);
                    if (resp.Payload != null && resp.Payload.Data.Count > 0)
                    {
                        var r = resp.Payload.Data[0].Attributes;
                        // The literal text "null" becomes empty, a missing key leaves null, and
                        // other values are trimmed.
                        string Get(string k) { r.TryGetValue(k, out var v); return v == "null" ? string.Empty : v?.Trim(); }
                        user.FirstName = Get("first_name"); user.LastName = Get("last_name"); user.Email = Get("email");
                        // Language is stored as read, without trimming or the "null" rule.
                        r.TryGetValue("language", out user.Language);
                    }
                    done.Set();
                }))
                    done.WaitOne(30 * 1000);
            }
            catch (Exception ex)
            {
                // Errors are logged and the partly filled user is returned; after a 30 s timeout
                // the callback can still fill the same object later.
                Log.Error(LogModule.Acp, "Unknown error getting authenticated user from backend: " + ex.Message);
            }
            return user;
        }
    }
}
