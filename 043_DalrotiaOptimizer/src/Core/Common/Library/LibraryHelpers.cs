// Core.Common.Library helpers that the Optimizer code calls and no first-commit file declares, written from their calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Core.Common.Library
{
    /// <summary>Starts named background threads that run in the culture set by CultureCode.</summary>
    public static class TaskFactory
    {
        public static string CultureCode { get; set; }

        public static System.Threading.Tasks.Task Start(string name, Action action) => Start(name, action, CancellationToken.None);

        /// <summary>Runs the action as a long-running task; onError gets its exception (else it is logged).</summary>
        public static System.Threading.Tasks.Task Start(string name, Action action, Action<Exception> onError) =>
            Start(name, action, CancellationToken.None, onError);

        /// <summary>Runs the action as a long-running task that the token can cancel before it starts.</summary>
        public static System.Threading.Tasks.Task Start(string name, Action action, CancellationToken cancel, Action<Exception> onError = null) =>
            System.Threading.Tasks.Task.Factory.StartNew(() => Run(name, action, onError), cancel,
                System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);

        public static Thread Start(string name, ThreadPriority priority, Action action, Action<Exception> onError = null)
        {
            var thread = new Thread(() => Run(name, action, onError)) { Name = name, IsBackground = true, Priority = priority };
            thread.Start();
            return thread;
        }

        private static void Run(string name, Action action, Action<Exception> onError)
        {
            try
            {
                if (!string.IsNullOrEmpty(CultureCode))
                    Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(CultureCode);
                Log.LogThreadStart(name, name);
                action();
            }
            catch (Exception ex)
            {
                if (onError != null) onError(ex);
                else Log.Error(LogModule.Thread, "Task " + name + " failed: " + ex.Message);
            }
            finally
            {
                Log.LogThreadEnd(name, name);
            }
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

        public static void WriteBinary(string key, string name, byte[] value) => Registry.SetValue(key, name, value, RegistryValueKind.Binary);

        public static bool ValueExists(string key, string name) => Read(key, name, null) != null;

        public static void DeleteValue(string key, string name)
        {
            var i = key.IndexOf('\\');
            var hive = (i < 0 ? key : key.Substring(0, i)).ToUpperInvariant();
            var root = hive == "HKEY_CURRENT_USER" ? Registry.CurrentUser : hive == "HKEY_USERS" ? Registry.Users : Registry.LocalMachine;
            using (var k = root.OpenSubKey(i < 0 ? string.Empty : key.Substring(i + 1), true)) k?.DeleteValue(name, false);
        }
    }

    public static class TimestampHelper
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long DateTimeToUnixTimestamp(DateTime time) => (long)(time.ToUniversalTime() - Epoch).TotalSeconds;

        public static long DateTimeToUnixTimestampMs(DateTime time) => (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;

        public static DateTime UnixTimestampToDateTime(long timestamp) => Epoch.AddSeconds(timestamp).ToLocalTime();

        public static DateTime UnixTimestampMsToDateTime(long timestamp) => Epoch.AddMilliseconds(timestamp).ToLocalTime();
    }

    /// <summary>
    /// Session file "&lt;sessionId&gt;.usp" in FullSessionDir: one "name=value" line per environment
    /// variable of the user of that session, written from inside the session (starter -umh).
    /// </summary>
    public class UserModeHelper
    {
        public static string FullSessionDir =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", GlobalDefinitions.ProductName, "Session");

        private readonly int _sessionId;

        public UserModeHelper(int sessionId, Action<int> onSessionReady)
        {
            _sessionId = sessionId;
            // The callback runs on another thread: the host's UserModeHelperBackend holds its ready
            // event reset while this constructor runs and waits for it inside the callback.
            if (onSessionReady != null && File.Exists(GetUserVarsFileName(sessionId)))
                ThreadPool.QueueUserWorkItem(_ => onSessionReady(sessionId));
        }

        public static string GetUserVarsFileName(int sessionId) => Path.Combine(FullSessionDir, sessionId + ".usp");

        /// <summary>Writes the current user's environment and shell folders as the session file of this process's session.</summary>
        public static void WriteSessionFile()
        {
            Directory.CreateDirectory(FullSessionDir);
            var vars = Environment.GetEnvironmentVariables();
            var lines = vars.Keys.Cast<string>().Select(k => k + "=" + vars[k]).ToList();
            foreach (Environment.SpecialFolder folder in Enum.GetValues(typeof(Environment.SpecialFolder)))
                lines.Add("shl:" + folder + "=" + Environment.GetFolderPath(folder));
            File.WriteAllLines(GetUserVarsFileName(Process.GetCurrentProcess().SessionId), lines);
        }

        private Dictionary<string, string> ReadVars()
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var file = GetUserVarsFileName(_sessionId);
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file))
                {
                    var i = line.IndexOf('=');
                    if (i > 0) result[line.Substring(0, i)] = line.Substring(i + 1);
                }
            return result;
        }

        public string GetEnvironmentVar(string name) => ReadVars().TryGetValue(name, out var value) ? value : string.Empty;

        public string GetShlVar(Environment.SpecialFolder folder) => ReadVars().TryGetValue("shl:" + folder, out var value) ? value : string.Empty;

        public string GetUserName() => GetEnvironmentVar("username");

        /// <summary>Expands %name% with the session user's variables.</summary>
        public string ExpandEnvironmentVariables(string path)
        {
            foreach (var pair in ReadVars().Where(p => !p.Key.StartsWith("shl:")))
                path = path.Replace("%" + pair.Key + "%", pair.Value, StringComparison.OrdinalIgnoreCase);
            return path;
        }

        /// <summary>Moves a path under this process's user profile to the same place under the session user's profile.</summary>
        public string RedirectPathToUserProfile(string path)
        {
            var own = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var user = GetEnvironmentVar("userprofile");
            return !string.IsNullOrEmpty(user) && path.StartsWith(own, StringComparison.OrdinalIgnoreCase) ? user + path.Substring(own.Length) : path;
        }

        /// <summary>Session whose session file names this user; 0 when none does.</summary>
        public static int GetSessionIdByUsername(string userName) =>
            (Directory.Exists(FullSessionDir) ? Directory.GetFiles(FullSessionDir, "*.usp") : new string[0])
                .Select(Path.GetFileNameWithoutExtension).Where(n => int.TryParse(n, out _)).Select(int.Parse)
                .FirstOrDefault(id => string.Equals(new UserModeHelper(id, null).GetUserName(), userName, StringComparison.OrdinalIgnoreCase));
    }

    internal static class StringReplaceExtension
    {
        public static string Replace(this string s, string oldValue, string newValue, StringComparison comparison)
        {
            int i;
            while ((i = s.IndexOf(oldValue, comparison)) >= 0) s = s.Substring(0, i) + newValue + s.Substring(i + oldValue.Length);
            return s;
        }
    }

    public static partial class GlobalFunctions
    {
        public const uint HKEY_CLASSES_ROOT = 0x80000000, HKEY_CURRENT_USER = 0x80000001, HKEY_LOCAL_MACHINE = 0x80000002, HKEY_USERS = 0x80000003, HKEY_CURRENT_CONFIG = 0x80000005;

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "PostMessageW")]
        private static extern bool PostMessageNative(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>The handle of the top window with this class and title; 0 when there is none or the lookup fails.</summary>
        public static int FindWindowByClassAndTitleErrorHandled(string className, string title)
        {
            try { return FindWindow(className, title).ToInt32(); }
            catch (Exception ex) { Log.Warning(LogModule.FrameworkSharedUi, "FindWindow failed: " + ex.Message); return 0; }
        }

        public static bool PostMessage(int hWnd, uint msg, IntPtr wParam, IntPtr lParam) => PostMessageNative((IntPtr)hWnd, msg, wParam, lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessageW")]
        private static extern IntPtr SendMessageNative(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public static IntPtr SendMessage(int hWnd, uint msg, IntPtr wParam, IntPtr lParam) => SendMessageNative((IntPtr)hWnd, msg, wParam, lParam);

        /// <summary>The culture Windows is set to (not the UI language the app may have switched to).</summary>
        public static CultureInfo GetSystemCulture() => CultureInfo.InstalledUICulture;

        /// <summary>Writes each character above 127 as \uXXXX, for names passed to APIs that take ASCII only.</summary>
        public static string EncodeNonAsciiCharacters(string value)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var c in value ?? string.Empty)
                sb.Append(c > 127 ? "\\u" + ((int)c).ToString("x4") : c.ToString());
            return sb.ToString();
        }

        public static string DecodeEncodedNonAsciiCharacters(string value) =>
            System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, @"\\u(?<Value>[a-fA-F0-9]{4})",
                m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "MessageBoxW")]
        private static extern int MessageBoxNative(IntPtr hWnd, string text, string caption, uint type);

        /// <summary>The system message box, for use before any window exists; button and icon carry the Win32 MB_ flag values (as WPF's enums do).</summary>
        public static int MessageBox<TButton, TIcon>(string text, string caption, TButton button, TIcon icon) where TButton : struct where TIcon : struct =>
            MessageBoxNative(IntPtr.Zero, text, caption, Convert.ToUInt32(button) | Convert.ToUInt32(icon));

        public static void SetEnglishCulture() => SetCulture("en-US");

        public static void SetCulture(string culture)
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            TaskFactory.CultureCode = culture;
        }

        /// <summary>The -umh job: writes the session file of the user running this process.</summary>
        public static void WriteSessionFile(bool overwrite)
        {
            if (!overwrite && File.Exists(UserModeHelper.GetUserVarsFileName(Process.GetCurrentProcess().SessionId)))
                return;
            UserModeHelper.WriteSessionFile();
        }

        /// <summary>Saves the exception as "&lt;type&gt;_&lt;method&gt;.txt" under %ProgramData%\Dalrotia\Optimizer\ErrorReports (read by the error reporter).</summary>
        public static void CreateErrorReport(Exception ex)
        {
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", GlobalDefinitions.ProductName, "ErrorReports");
                Directory.CreateDirectory(folder);
                var id = ex.GetType().Name + "_" + (ex.TargetSite?.Name ?? "unknown");
                id = string.Concat(id.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
                File.WriteAllText(Path.Combine(folder, id + ".txt"), ex.ToString());
            }
            catch (Exception)
            {
                // an error report that can't be written is dropped
            }
        }

        public static string GetModuleDir() => Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? typeof(GlobalFunctions).Assembly.Location);

        public static char GetSystemDrive()
        {
            try { return (Path.GetPathRoot(Environment.SystemDirectory) + "C")[0]; }
            catch (Exception) { return 'C'; }
        }

        public static bool IsWin10OrHigher() => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 10;

        public static bool IsVistaOrHigher() => Environment.OSVersion.Version.Major >= 6;

        public static int DetectCurrentUserSessionId() => Process.GetCurrentProcess().SessionId;

        public static string KeyRootToString(uint hive)
        {
            switch (hive)
            {
                case HKEY_CLASSES_ROOT: return "HKEY_CLASSES_ROOT";
                case HKEY_CURRENT_USER: return "HKEY_CURRENT_USER";
                case HKEY_USERS: return "HKEY_USERS";
                case HKEY_CURRENT_CONFIG: return "HKEY_CURRENT_CONFIG";
                default: return "HKEY_LOCAL_MACHINE";
            }
        }
    }

    public static class ProcessLauncher
    {
        /// <summary>False when the process runs as the local system account, which the UI must not (it cannot take on a user here).</summary>
        public static bool ImpersonateSelfToCurrentUser() => !System.Security.Principal.WindowsIdentity.GetCurrent().IsSystem;

        public static Process Start(string fileName, string arguments) => Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });

        public static Process StartAs(string fileName, string arguments, string workingDir = null, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal) =>
            Process.Start(new ProcessStartInfo(fileName, arguments) { WorkingDirectory = workingDir ?? string.Empty, WindowStyle = windowStyle, UseShellExecute = false });

        public static int StartAndWait(string fileName, string arguments)
        {
            using (var p = Start(fileName, arguments))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        private static string FromAssemblyLocation(string fileName) => Path.Combine(GlobalFunctions.GetModuleDir(), fileName);

        public static Process StartFromAssemblyLocation(string fileName, string arguments) => Start(FromAssemblyLocation(fileName), arguments);

        public static Process StartAsFromAssemblyLocation(string fileName, string arguments) => StartAs(FromAssemblyLocation(fileName), arguments);

        public static int StartAndWaitFromAssemblyLocation(string fileName, string arguments) => StartAndWait(FromAssemblyLocation(fileName), arguments);

        public static Process ShowInBrowser(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

        /// <summary>The -launch job: runs a command line "exe args" (the exe may be quoted) through the shell.</summary>
        public static Process ShellExec(string cmd)
        {
            cmd = cmd.Trim();
            string file, args;
            if (cmd.StartsWith("\""))
            {
                var end = cmd.IndexOf('"', 1);
                file = end < 0 ? cmd.Trim('"') : cmd.Substring(1, end - 1);
                args = end < 0 ? string.Empty : cmd.Substring(end + 1).Trim();
            }
            else
            {
                var space = cmd.IndexOf(' ');
                file = space < 0 ? cmd : cmd.Substring(0, space);
                args = space < 0 ? string.Empty : cmd.Substring(space + 1).Trim();
            }
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = true });
        }
    }
}

namespace Dalrotia.Optimizer.Core.Common.Library
{
    /// <summary>A cleaner the host runs a scanner for, by its CleanerName.</summary>
    public class CleanerInfoItem
    {
        public string Name { get; set; }
    }

    public static partial class GlobalDefinitions
    {
        public const string OptimizerRegKey = @"HKEY_LOCAL_MACHINE\Software\Dalrotia\Optimizer";

        /// <summary>The cleaners with a scanner service and a quick scan (CleanerName names).</summary>
        public static readonly List<CleanerInfoItem> SupportedScanners = new List<CleanerInfoItem>
        {
            new CleanerInfoItem { Name = "Junk" }, new CleanerInfoItem { Name = "Registry" }, new CleanerInfoItem { Name = "Privacy" },
        };
    }

    public static partial class GlobalFunctions
    {
        public static bool IsWin8OrHigher() => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 2);
    }
}

namespace Dalrotia.Optimizer.Core.Common.Library
{
    /// <summary>
    /// A named mutex that tells whether this is the first instance of a program (the SystemSpeedup twin in 117);
    /// global names are seen from every session.
    /// </summary>
    public class SingleInstance : IDisposable
    {
        private readonly Mutex _mutex;

        public bool IsFirst;

        public SingleInstance(string name, bool global)
        {
            if (global)
            {
                var rule = new System.Security.AccessControl.MutexAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                    System.Security.AccessControl.MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
                var security = new System.Security.AccessControl.MutexSecurity();
                security.AddAccessRule(rule);
                _mutex = new Mutex(false, "Global\\" + name, out IsFirst, security);
            }
            else
            {
                _mutex = new Mutex(true, name, out IsFirst);
            }
        }

        public void Dispose() => _mutex?.Dispose();
    }
}
