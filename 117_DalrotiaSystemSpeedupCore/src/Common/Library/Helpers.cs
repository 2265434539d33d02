// Core.Common.Library helpers that the callers use and no first-commit file declares, written from their calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public static partial class GlobalFunctions
    {
        /// <summary>File name part of a path reported by a file watcher.</summary>
        public static string GetFileName(string path) => Path.GetFileName(path ?? string.Empty);
    }

    /// <summary>Starts named background threads that run in the culture set by CultureCode.</summary>
    public static class TaskFactory
    {
        public static string CultureCode { get; set; }

        /// <summary>Runs the action as a task (the callers keep it as a Task: Wait, IsCompleted); a failure is logged.</summary>
        public static System.Threading.Tasks.Task Start(string name, Action action) => Start(name, action, null);

        /// <summary>Runs the action as a long-running task that the token can cancel before it starts; a failure goes to onError.</summary>
        public static System.Threading.Tasks.Task Start(string name, Action action, CancellationToken? cancel, Action<Exception> onError = null) =>
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try { action(); }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Thread, $"Task {name} failed: {ex.Message}");
                    onError?.Invoke(ex);
                }
            }, cancel ?? CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);

        public static System.Threading.Tasks.Task Start(string name, Action action, Action<Exception> onError) => Start(name, action, null, onError);

        /// <summary>As Start(name, action) with the task's cancellation, options and scheduler given (the host's uptime counter).</summary>
        public static System.Threading.Tasks.Task Start(string name, Action action, CancellationToken cancel, System.Threading.Tasks.TaskCreationOptions options, System.Threading.Tasks.TaskScheduler scheduler) =>
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try { action(); }
                catch (Exception ex) { Log.Error(LogModule.Thread, $"Task {name} failed: {ex.Message}"); }
            }, cancel, options, scheduler);

        /// <summary>As Start(name, priority, action); a failure also goes to onError.</summary>
        public static Thread Start(string name, ThreadPriority priority, Action action, Action<Exception> onError) =>
            Start(name, priority, () => { try { action(); } catch (Exception ex) { onError?.Invoke(ex); throw; } });

        public static Thread StartLowPrio(string name, Action action) => Start(name, ThreadPriority.Lowest, action);

        /// <summary>A thread at the priority of the same name (e.g. a scanner's Lowest/Highest); other names run at Normal.</summary>
        public static Thread Start<TPriority>(string name, TPriority priority, Action action) where TPriority : struct, Enum =>
            Start(name, Enum.TryParse(priority.ToString(), out ThreadPriority p) ? p : ThreadPriority.Normal, action);

        public static Thread Start(string name, ThreadPriority priority, Action action)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(CultureCode))
                        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(CultureCode);
                    action();
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Thread, $"Task {name} failed: {ex.Message}");
                }
            }) { Name = name, IsBackground = true, Priority = priority };
            thread.Start();
            return thread;
        }
    }

    /// <summary>Reads and writes values under a full key path such as "HKEY_LOCAL_MACHINE\Software\...".</summary>
    public static class RegistryHelper
    {
        private static object Read(string key, string name, object defaultValue)
        {
            try { return Registry.GetValue(key, name, defaultValue) ?? defaultValue; }
            catch (Exception) { return defaultValue; }
        }

        public static int ReadInteger(string key, string name, object defaultValue) =>
            Convert.ToInt32(Read(key, name, defaultValue), CultureInfo.InvariantCulture);

        public static long ReadQWord(string key, string name, long defaultValue) =>
            Convert.ToInt64(Read(key, name, defaultValue), CultureInfo.InvariantCulture);

        public static string ReadString(string key, string name, string defaultValue) => Convert.ToString(Read(key, name, defaultValue));

        public static byte[] ReadBinary(string key, string name, byte[] defaultValue) => Read(key, name, defaultValue) as byte[] ?? defaultValue;

        public static void WriteInteger(string key, string name, int value) => Registry.SetValue(key, name, value, RegistryValueKind.DWord);

        public static void WriteString(string key, string name, string value) => Registry.SetValue(key, name, value, RegistryValueKind.String);

        public static void WriteBinary(string key, string name, byte[] value) => Registry.SetValue(key, name, value, RegistryValueKind.Binary);

        public static bool ValueExists(string key, string name) => Read(key, name, null) != null;

        public static void DeleteValue(string key, string name)
        {
            using (var k = OpenKey(key, true)) k?.DeleteValue(name, false);
        }

        private static RegistryKey OpenKey(string key, bool writable)
        {
            var i = key.IndexOf('\\');
            var hive = i < 0 ? key : key.Substring(0, i);
            var sub = i < 0 ? string.Empty : key.Substring(i + 1);
            var root = hive.ToUpperInvariant() == "HKEY_CURRENT_USER" || hive.ToUpperInvariant() == "HKCU" ? Registry.CurrentUser
                : hive.ToUpperInvariant() == "HKEY_USERS" ? Registry.Users : Registry.LocalMachine;
            return root.OpenSubKey(sub, writable);
        }

        /// <summary>Turns a value stored as text back into the object of its registry kind.</summary>
        public static object StringToRegObject(string text, RegistryValueKind kind)
        {
            switch (kind)
            {
                case RegistryValueKind.DWord: return int.Parse(text, CultureInfo.InvariantCulture);
                case RegistryValueKind.QWord: return long.Parse(text, CultureInfo.InvariantCulture);
                case RegistryValueKind.Binary: return Convert.FromBase64String(text);
                case RegistryValueKind.MultiString: return text.Split('\0');
                default: return text;
            }
        }

        public static string RegObjectToString(object value, RegistryValueKind kind)
        {
            switch (kind)
            {
                case RegistryValueKind.Binary: return Convert.ToBase64String((byte[])value);
                case RegistryValueKind.MultiString: return string.Join("\0", (string[])value);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }

    public static class TimestampHelper
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long DateTimeToUnixTimestamp(DateTime time) => (long)(time - Epoch).TotalSeconds;

        public static long DateTimeToUnixTimestampMs(DateTime time) => (long)(time - Epoch).TotalMilliseconds;

        public static DateTime UnixTimestampToDateTime(long timestamp) => Epoch.AddSeconds(timestamp);

        public static DateTime UnixTimestampMsToDateTime(long timestamp) => Epoch.AddMilliseconds(timestamp);
    }

    /// <summary>
    /// Session file "&lt;sessionId&gt;.usp" in FullSessionDir: one "name=value" line per environment
    /// variable of the user of that session, written from inside the session (starter -umh).
    /// </summary>
    public class UserModeHelper
    {
        public static string FullSessionDir =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "SystemSpeedup", "Session");

        /// <summary>False only on Windows before Vista (NT 6), whose sessions the launcher (100) treats the old way.</summary>
        public static bool IsWinVistaOrHigher() =>
            Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Major >= 6;

        private readonly int _sessionId;

        public UserModeHelper(Action<int> onSessionReady) : this(Process.GetCurrentProcess().SessionId, onSessionReady) { }

        public UserModeHelper(int sessionId, Action<int> onSessionReady = null)
        {
            _sessionId = sessionId;
            if (onSessionReady != null && File.Exists(GetUserVarsFileName()))
                TaskFactory.Start("OnSessionReady", () => onSessionReady(sessionId)); // off this thread: the caller may wait in it until this constructor has returned
        }

        public static string GetUserVarsFileName(int sessionId) => Path.Combine(FullSessionDir, sessionId + ".usp");

        public string GetUserVarsFileName() => GetUserVarsFileName(_sessionId);

        public void WriteEnvVarList()
        {
            Directory.CreateDirectory(FullSessionDir);
            var vars = Environment.GetEnvironmentVariables();
            File.WriteAllLines(GetUserVarsFileName(), vars.Keys.Cast<string>().Select(k => k + "=" + vars[k]));
        }

        private static Dictionary<string, string> ReadVars(string file)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file))
                {
                    var i = line.IndexOf('=');
                    if (i > 0) result[line.Substring(0, i)] = line.Substring(i + 1);
                }
            return result;
        }

        public string GetEnvironmentVar(string name) =>
            ReadVars(GetUserVarsFileName()).TryGetValue(name, out var value) ? value : string.Empty;

        public string GetUserName() => GetEnvironmentVar("username");

        /// <summary>%name% replaced by the session user's variable of that name (unknown names stay).</summary>
        public string ExpandEnvironmentVariables(string path)
        {
            var vars = ReadVars(GetUserVarsFileName());
            return System.Text.RegularExpressions.Regex.Replace(path ?? "", "%([^%]+)%", m => vars.TryGetValue(m.Groups[1].Value, out var v) ? v : m.Value);
        }

        /// <summary>The session user's shell folder.</summary>
        public string GetShlVar(Environment.SpecialFolder folder) => RedirectPathToUserProfile(Environment.GetFolderPath(folder));

        /// <summary>A path under this process's user profile moved to the same place under the session user's profile.</summary>
        public string RedirectPathToUserProfile(string path)
        {
            var own = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var user = GetEnvironmentVar("userprofile");
            return user != "" && own != "" && path.StartsWith(own, StringComparison.OrdinalIgnoreCase) ? user + path.Substring(own.Length) : path;
        }

        public static List<int> GetAvailableSessionIds() =>
            Directory.Exists(FullSessionDir)
                ? Directory.GetFiles(FullSessionDir, "*.usp").Select(Path.GetFileNameWithoutExtension)
                    .Where(n => int.TryParse(n, out _)).Select(int.Parse).ToList()
                : new List<int>();

        /// <summary>Session whose session file names this user; 0 when none does.</summary>
        public static int GetSessionIdByUsername(string userName) =>
            GetAvailableSessionIds().FirstOrDefault(id =>
                string.Equals(new UserModeHelper(id).GetUserName(), userName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Stand-in for starting processes in another user's Windows session (a Windows host part): here
    /// every session is this process's own, so processes start and actions run directly.
    /// </summary>
    /// <summary>WinINet INTERNET_PROXY_INFO, as InternetQueryOption(INTERNET_OPTION_PROXY) fills it.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct INTERNET_PROXY_INFO
    {
        public uint ProxyType;
        public string ProxyServer;
        public string proxyBypass;
    }

    public static class Impersonate
    {
        public static void RunImpersonated(uint sessionId, Action action) => action();

        /// <summary>Starting in a user's session takes that user's token (Windows host part): the LocalSystem account
        /// has none here (ERROR_NO_TOKEN), so only a user-context caller starts the process.</summary>
        public static int StartInSession(string file, string arguments, uint sessionId = 0, bool hidden = false) =>
            IsSystemContext() ? throw new System.ComponentModel.Win32Exception(1008)
                : Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }).Id;

        public static int StartAndWaitInSession(string file, string arguments, uint sessionId, bool hidden)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, CreateNoWindow = hidden }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public static string GetExplorerName() => "explorer.exe";

        /// <summary>Restarting this program in the active user's session is the Windows host's part: it succeeds
        /// only when nothing needs restarting (not the LocalSystem account).</summary>
        public static bool ImpersonateSelfToCurrentUser() => !IsSystemContext();

        /// <summary>Whether this process runs as the LocalSystem account.</summary>
        public static bool IsSystemContext()
        {
            try { using (var identity = WindowsIdentity.GetCurrent()) return identity.IsSystem; }
            catch (Exception) { return false; }
        }

        public static int GetProcessIdForSessionId(string processName, uint sessionId) =>
            Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName))
                .Where(p => p.SessionId == sessionId).Select(p => p.Id).FirstOrDefault();

        public static WindowsIdentity GetIdentityFromSession(int sessionId) => null;
    }
}

namespace Dalrotia.Optimizer.Common.Tools
{
    /// <summary>Error report of a product: saved as "&lt;identifier&gt;.txt" under %ProgramData%\Dalrotia\&lt;product&gt;\ErrorReports.</summary>
    public class ErrorReport
    {
        private readonly string _folder;

        public ErrorReport(string product)
        {
            _folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", product, "ErrorReports");
        }

        public string ExceptionToDetails(Exception exception) => exception.ToString();

        /// <summary>Exception type and the method it was thrown in, fit for a file name.</summary>
        public static string ExceptionToIdentifier(Exception exception)
        {
            var id = exception.GetType().Name + "_" + (exception.TargetSite?.Name ?? "unknown");
            return string.Concat(id.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }

        public void Save(string identifier, string details)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, identifier + ".txt"), details);
        }

        /// <summary>Starts the product's error reporter next to this program on the saved reports; false without a DSN or reporter.</summary>
        public bool SendAll(string dsn)
        {
            var reporter = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Common.ErrorReporter.exe");
            if (string.IsNullOrEmpty(dsn) || !File.Exists(reporter))
                return false;
            Process.Start(reporter, "/name:SystemSpeedup /reports:\"" + _folder + "\" /sentrydsn:" + dsn);
            return true;
        }
    }

    public static class CommonFunctions
    {
        public static void CreateErrorReport(Exception ex, string product, bool withDetails)
        {
            try
            {
                var report = new ErrorReport(product);
                report.Save(ErrorReport.ExceptionToIdentifier(ex), withDetails ? report.ExceptionToDetails(ex) : ex.Message);
            }
            catch (Exception)
            {
                // an error report that can't be written is dropped
            }
        }

        public static void SetEnglishCulture()
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
        }
    }
}

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication
{
    /// <summary>The Authenticode check the verifiers call: wintrust.dll WinVerifyTrust (a Windows host API).</summary>
    internal static class WinVerifyTrustNativeMethods
    {
        private static readonly Guid ActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData, pSIPClientData;
            public uint dwUIChoice, fdwRevocationChecks, dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData, pwszURLReference;
            public uint dwProvFlags, dwUIContext;
        }

        [DllImport("wintrust.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid action, ref WinTrustData data);

        /// <summary>0 when the file's signature is valid; lastError gets the last Win32 error.</summary>
        public static uint WinVerifyTrust(string file, ref int lastError)
        {
            var fileInfo = new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = file };
            var pFile = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                // WTD_UI_NONE, WTD_REVOKE_NONE, WTD_CHOICE_FILE
                var data = new WinTrustData { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile };
                var result = WinVerifyTrust(IntPtr.Zero, ActionGenericVerifyV2, ref data);
                lastError = Marshal.GetLastWin32Error();
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
