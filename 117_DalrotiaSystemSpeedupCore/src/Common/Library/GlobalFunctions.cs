/*
 * Collects static helpers shared across the program: Win32 and native-library imports for finding
 * windows, messaging, restore points and account lookups; Windows version checks; registry
 * root-key parsing; user SID and name lookups; culture, message-box and session-file helpers; and
 * detection of the active user session and a setup mutex. Most helpers catch their own exceptions,
 * log them through Log, and return a neutral value (0, empty string, false or a default) rather
 * than throwing. The SID lookup runs a chain: the advapi32 two-call lookup, then NTAccount
 * translation, then a scan of the registry profile list. The registry helpers work as a pair,
 * turning a full "ROOT\sub\key" string into a root handle value and a subkey.
 */
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using System.Runtime.CompilerServices;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public static partial class GlobalFunctions
    {
        #region P/Invoke Signatures

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int SendMessage(int hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImportAttribute("user32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        public static extern int PostMessage(int hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// These imports come from the product's own native library, and window handles are passed
        /// around as int rather than IntPtr.
        /// </summary>
        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll")]
        public static extern int FindWindowByClassAndTitle([MarshalAs(UnmanagedType.LPWStr)] String className, [MarshalAs(UnmanagedType.LPWStr)] String title);
        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll")]
        public static extern int FindWindowByClass([MarshalAs(UnmanagedType.LPWStr)] String className);

        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll")]
        public static extern int CreateRestorePoint([MarshalAs(UnmanagedType.LPWStr)] string restorePointName);

        /// <summary>
        /// Called twice by GetUserSid: first with zero sizes to learn the needed SID and domain
        /// buffer sizes, then with buffers of those sizes.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LookupAccountName([In, MarshalAs(UnmanagedType.LPTStr)] string systemName,
            [In, MarshalAs(UnmanagedType.LPTStr)] string accountName,
            IntPtr sid,
            ref int cbSid,
            StringBuilder referencedDomainName,
            ref int cbReferencedDomainName,
            out int use);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool ConvertSidToStringSid(
            IntPtr sid,
            [In, Out, MarshalAs(UnmanagedType.LPTStr)] ref string pStringSid);

        [DllImport("User32.dll")]
        public static extern int SetForegroundWindow(int hWnd);

        #endregion P/Invoke Signatures

        /// <summary>
        /// Wraps the native call so that any exception from it, such as a DLL load failure, is
        /// logged and turned into 0, the same value used for "no window".
        /// </summary>
        public static int FindWindowByClassAndTitleErrorHandled(string className, string title)
        {
            try
            {
                return FindWindowByClassAndTitle(className, title);
            }
            catch (Exception ex)
            {
                Dalrotia.Optimizer.Common.Tools.Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.Unknown, string.Format("Can't find window class name = \"{0}\", title = \"{1}\", error: {2}", className, title, ex.Message));
                return 0;
            }
        }

        public static int FindWindowByClassErrorHandled(string className)
        {
            try
            {
                return FindWindowByClass(className);
            }
            catch (Exception ex)
            {
                Dalrotia.Optimizer.Common.Tools.Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.Unknown, string.Format("Can't find window class name = \"{0}\", error: {1}", className, ex.Message));
                return 0;
            }
        }

        /// <summary>
        /// Checks the ReleaseId string under CurrentVersion, so 1809 with specificVersion 1803
        /// gives true. A missing or non-numeric value makes int.Parse throw, and that gives false.
        /// </summary>
        public static bool IsSpecificWin10OrHigher(int specificVersion)
        {
            if (Environment.OSVersion.Version.Major < 10)
            {
                return false;
            }
            try
            {
                var releaseId = int.Parse(RegistryHelper.ReadString(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", string.Empty));
                return releaseId >= specificVersion;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsWin10OrHigher()
        {
            return Environment.OSVersion.Version.Major >= 10;
        }

        public static bool IsVistaOrHigher()
        {
            return Environment.OSVersion.Version.Major >= 6;
        }

        public static bool IsWin8OrHigher()
        {
            // Version 6.2 (Windows 8) and up pass, while 6.1 (Windows 7) and 6.0 do not.
            return Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1);
        }

        public static string EncodeNonAsciiCharacters(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                if (c > 127)
                {
                    // This character is too big for ASCII

                    string encodedValue = "\\u" + ((int)c).ToString("x4");

                    sb.Append(encodedValue);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static string DecodeEncodedNonAsciiCharacters(string value)
        {
            return Regex.Replace(value, @"\\u(?<Value>[a-fA-F0-9]{4})", m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// Rewrites the user-vars session file when forced, when it is missing, or when the user
        /// name stored in it differs from the current Windows user name. In all other cases the
        /// file is left as is. Failures are only logged.
        /// </summary>
        public static void WriteSessionFile(bool forceUpdate = false)
        {
            try
            {
                UserModeHelper umh = new UserModeHelper(null);
                if (forceUpdate || !File.Exists(umh.GetUserVarsFileName())) // first time, write session file
                {
                    umh.WriteEnvVarList();
                    return;
                }
                // make sure the existing session file was created by the current user

                // get the user name from session file
                string userNameFromSessionFile = umh.GetEnvironmentVar("username");

                // get the current user name
                string userNameFromWindows = Environment.GetEnvironmentVariable("username");
                if (userNameFromSessionFile != userNameFromWindows)
                {
                    // session file is invalid
                    Log.Warning(LogModule.Session, "Wrong user name in session file: " + userNameFromSessionFile + ", expected: " + userNameFromWindows);
                    umh.WriteEnvVarList();
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot write session file: " + ex.Message);
            }
        }

        public static string GetModuleDir()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        public static uint StringToKeyRoot(string s)
        {
            // The match ignores case through ToUpper. Only full root names match, so an
            // abbreviation like "HKCU" falls to the default 0, which ParseRegistryKey treats as
            // unknown.
            switch (s.ToUpper())
            {
                case "HKEY_CLASSES_ROOT":
                    // The returned values are the Win32 predefined HKEY handle constants.
                    return 0x80000000;

                case "HKEY_CURRENT_USER":
                    return 0x80000001;

                case "HKEY_LOCAL_MACHINE":
                    return 0x80000002;

                case "HKEY_USERS":
                    return 0x80000003;

                case "HKEY_PERFORMANCE_DATA":
                    return 0x80000004;

                case "HKEY_CURRENT_CONFIG":
                    return 0x80000005;

                case "HKEY_DYN_DATA":
                    return 0x80000006;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Inverse of StringToKeyRoot. An unrecognised value gives an empty string instead of
        /// throwing.
        /// </summary>
        public static string KeyRootToString(uint r)
        {
            switch (r)
            {
                case 0x80000000:
                    return "HKEY_CLASSES_ROOT";

                case 0x80000001:
                    return "HKEY_CURRENT_USER";

                case 0x80000002:
                    return "HKEY_LOCAL_MACHINE";

                case 0x80000003:
                    return "HKEY_USERS";

                case 0x80000004:
                    return "HKEY_PERFORMANCE_DATA";

                case 0x80000005:
                    return "HKEY_CURRENT_CONFIG";

                case 0x80000006:
                    return "HKEY_DYN_DATA";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds on the string overload and then maps the root name to its handle value, throwing
        /// when the root is not one of the seven known names.
        /// </summary>
        public static void ParseRegistryKey(string registryKey, out uint hKey, out string subKey)
        {
            string rootKey;
            ParseRegistryKey(registryKey, out rootKey, out subKey);

            uint dwKeyRoot = StringToKeyRoot(rootKey);
            if (dwKeyRoot == 0)
            {
                throw new System.Exception("unknown root key in key " + registryKey);
            }
            hKey = dwKeyRoot;
        }

        public static void ParseRegistryKey(string registryKey, out string rootKeyName, out string subKey)
        {
            if (string.IsNullOrEmpty(registryKey))
            {
                throw new System.Exception("key is null or empty");
            }

            // Splits at the first backslash only: "HKEY_CURRENT_USER\Software\X" gives root
            // "HKEY_CURRENT_USER" and subkey "Software\X". "HKEY_USERS\" gives an empty subkey,
            // and a string with no backslash throws.
            int slashPos = registryKey.IndexOf('\\');
            if (slashPos == -1)
            {
                throw new System.Exception("no subkeys found on parsing key " + registryKey);
            }

            rootKeyName = registryKey.Substring(0, slashPos);
            subKey = registryKey.Length > slashPos + 1 ? registryKey.Substring(slashPos + 1) : "";
        }

        /// <summary>
        /// Second stage of the SID chain: it uses .NET account translation, and on a null or empty
        /// result or any exception it moves on to the registry profile scan.
        /// </summary>
        private static string GetUserSidFailback(string userName)
        {
            try
            {
                SecurityIdentifier sid = new NTAccount(userName).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;

                if (sid == null || string.IsNullOrEmpty(sid.ToString()))
                {
                    Log.Warning(LogModule.Core, "Unable to get user security identifier");
                    return FallBackToRegistryLookup(userName);
                }

                Log.Verbose(LogModule.Core, "GetUserSidFailback: " + userName + " => " + sid);
                return sid.ToString();
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Error getting user SID with failback: " + ex);
                return FallBackToRegistryLookup(userName);
            }
        }

        /// <summary>
        /// Last stage: walks the subkeys of ProfileList, which are named by SID, skips those whose
        /// FullProfile is not 1, and returns the first whose ProfileImagePath ends with userName,
        /// ignoring case. It returns an empty string when nothing matches or on any error,
        /// including a missing key or a value of an unexpected type.
        /// </summary>
        private static string FallBackToRegistryLookup(string userName)
        {
            Log.Warning(LogModule.Core, "Sid not found for user, doing fallback registry lookup");
            try
            {
                using (var rk = Registry.LocalMachine.OpenSubKey(
                       @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList",
                       false))
                {
                    foreach (var subKeyName in rk.GetSubKeyNames())
                    {
                        using (var usr = rk.OpenSubKey(subKeyName))
                        {
                            if ((int)usr.GetValue("FullProfile", 0) != 1)
                            {
                                continue;
                            }

                            if (((string)usr.GetValue("ProfileImagePath", ""))?.EndsWith(userName, StringComparison.InvariantCultureIgnoreCase) ==
                                true)
                            {
                                Log.Verbose(LogModule.Core, "GetUserSidFailback: " + userName + " => " + subKeyName);
                                return subKeyName;
                            }
                        }
                    }
                }

                Log.Warning(LogModule.Core, "Sid not found in registry");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, $"Error looking up sid in registry {ex}");
            }

            return string.Empty;
        }

        public static string GetUserSid(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                Log.Error(LogModule.Core, "Can't get sid: userName is null or empty");
                return string.Empty;
            }

            try
            {
                IntPtr pSid = IntPtr.Zero;
                int cbSid = 0;
                int cbReferencedDomainName = 0;
                int peUse;
                StringBuilder referencedDomainName = new StringBuilder();
                int err = 0;
                string sidAsString = "";

                // First pass with zero sizes. It is expected to fail, and it fills cbSid and
                // cbReferencedDomainName with the sizes needed.
                LookupAccountName(null, userName, pSid,
                                  ref cbSid, referencedDomainName, ref cbReferencedDomainName, out peUse);

                err = Marshal.GetLastWin32Error();
                // Any other error code, including success, means the sizes cannot be trusted, so
                // the lookup moves to the fallback.
                if (err != 122) //  You expect this call to fail the first time around with ERROR_INSUFFICIENT_BUFFER, hence error code 122.
                {
                    Log.Warning(LogModule.Core, "Unable to lookup account name (1): " + err);
                    return GetUserSidFailback(userName);
                }

                // Both buffers are sized from the first call before the second call, which fills
                // in the binary SID.
                referencedDomainName = new StringBuilder(cbReferencedDomainName);
                pSid = Marshal.AllocHGlobal(cbSid);

                if (!LookupAccountName(null, userName, pSid,
                                       ref cbSid, referencedDomainName, ref cbReferencedDomainName, out peUse))
                {
                    err = Marshal.GetLastWin32Error();
                    Marshal.FreeHGlobal(pSid);

                    Log.Warning(LogModule.Core, "Unable to lookup account name (2): " + err);
                    return GetUserSidFailback(userName);
                }

                // Converts the binary SID to its "S-1-..." text form. Each failure path frees the
                // unmanaged buffer before falling back.
                if (!ConvertSidToStringSid(pSid, ref sidAsString))
                {
                    err = Marshal.GetLastWin32Error();
                    Marshal.FreeHGlobal(pSid);
                    Log.Error(LogModule.Core, "Unable to convert binary SID to string: " + err);
                    return GetUserSidFailback(userName);
                }

                Marshal.FreeHGlobal(pSid);

                Log.Verbose(LogModule.Core, "GetUserSid: " + userName + " => " + sidAsString);

                return sidAsString;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Error getting user SID: " + ex.Message);
                return GetUserSidFailback(userName);
            }
        }

        public static string GetUserNameBySid(string userSid)
        {
            string name = new SecurityIdentifier(userSid).Translate(typeof(NTAccount)).ToString();
            int i = name.LastIndexOf('\\');
            if (i < 0)
            {
                return name;
            }
            return name.Substring(i + 1, name.Length - i - 1);
        }

        /// <summary>
        /// Maps the same handle values to the .NET root keys. 0x80000006 and unknown values give
        /// null, so callers must check for it.
        /// </summary>
        public static RegistryKey UintToRegistryKey(uint hKey)
        {
            switch (hKey)
            {
                case 0x80000000:
                    return Registry.ClassesRoot;

                case 0x80000001:
                    return Registry.CurrentUser;

                case 0x80000002:
                    return Registry.LocalMachine;

                case 0x80000005:
                    return Registry.CurrentConfig;

                case 0x80000003:
                    return Registry.Users;

                case 0x80000004:
                    return Registry.PerformanceData;
            }
            return null;
        }

        public static void SetEnglishCulture()
        {
            SetCulture("en-US");
        }

        /// <summary>
        /// Changes only the calling thread's formatting and UI cultures. Other threads keep their
        /// own.
        /// </summary>
        public static void SetCulture(string cultureCode)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureCode);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureCode);
        }

        public static DateTime RoundToSeconds(this DateTime dateTime)
        {
            // Subtracts the sub-second ticks, so 12:00:00.9 becomes 12:00:00. AddTicks keeps the
            // Kind.
            return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
        }

        public static char GetSystemDrive()
        {
            const char defaultDrive = 'C';
            try
            {
                // Takes the root of the system directory, for example "C:\", and returns its first
                // letter in upper case. A blank root or an exception falls back to 'C'.
                var systemDirectory = Path.GetPathRoot(Environment.SystemDirectory);
                if (string.IsNullOrWhiteSpace(systemDirectory))
                {
                    return defaultDrive;
                }
                if (systemDirectory.Length > 0)
                {
                    return systemDirectory.ToUpperInvariant()[0];
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Unable to get system drive: " + ex.Message);
            }
            return defaultDrive;
        }

        /// <summary>
        /// Drops the first character, the switch sign, and parses the rest case-sensitively as an
        /// enum name, so "/Name" parses "Name". A null, empty or unknown value throws inside the
        /// try and leaves None.
        /// </summary>
        public static AppStartPage ParamToAppStartPage(string param)
        {
            var startPage = AppStartPage.None;
            try
            {
                // skip the leading switch character of the parameter
                startPage = (AppStartPage)Enum.Parse(typeof(AppStartPage), param.Substring(1));
            }
            catch (Exception)
            {
                // invalid parameter - keep AppStartPage.None
            }

            return startPage;
        }

        public static WinVersion GetWinVersion()
        {
            var windowsMajorVersion = Environment.OSVersion.Version.Major;

            // Maps major version 5 to XP, 6.0 through 6.3 to Vista through 8.1, and 10 to Win10.
            // Any other version is Unknown.
            switch (windowsMajorVersion)
            {
                case 5:
                    return WinVersion.XP;

                case 6:
                    var windowsMinorVersion = Environment.OSVersion.Version.Minor;
                    switch (windowsMinorVersion)
                    {
                        case 0:
                            return WinVersion.Vista;

                        case 1:
                            return WinVersion.Win7;

                        case 2:
                            return WinVersion.Win8;

                        case 3:
                            return WinVersion.Win81;

                        default:
                            return WinVersion.Unknown;
                    }

                case 10:
                    return WinVersion.Win10;

                default:
                    return WinVersion.Unknown;
            }
        }

        public static void CreateErrorReport(Exception ex)
        {
            try
            {
                Dalrotia.Optimizer.Common.Tools.ErrorReport errorReport = new Dalrotia.Optimizer.Common.Tools.ErrorReport("SystemSpeedup");

                // The report details are the exception text, UTF-8 encoded and then Base64
                // encoded. The identifier is derived from the exception itself.
                string details = Convert.ToBase64String(Encoding.UTF8.GetBytes(errorReport.ExceptionToDetails(ex)));
                errorReport.Save(Dalrotia.Optimizer.Common.Tools.ErrorReport.ExceptionToIdentifier(ex), details);
            }
            catch (Exception exception)
            {
                Log.Error(LogModule.Core, "Unable to create error report: " + exception.Message);
            }
        }

        public static MessageBoxResult MessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            var cts = new CancellationTokenSource();

            // the following workaround is required because
            // the msgbox opens a second time behind the main window
            TaskFactory.Start("MessageBoxForegrounderTask", () =>
            {
                while (cts.IsCancellationRequested == false)
                {
                    var windowHandle = Process.GetCurrentProcess().MainWindowHandle;
                    if (windowHandle != IntPtr.Zero)
                    {
                        SetForegroundWindow(windowHandle.ToInt32());
                        break;
                    }
                    cts.Token.WaitHandle.WaitOne(100);
                }
            }, cts.Token);

            // The WPF button and icon values line up with the Win32 MB_ flags and the return codes
            // with IDOK and the other codes, so they are OR'ed and cast directly. Owner 0 means
            // the box has no owner window.
            var result = (MessageBoxResult)MessageBoxW(0, messageBoxText, caption, ((uint)button) | ((uint)icon));
            // Stops the polling task once the box has closed, in case it never found a main
            // window.
            cts.Cancel(false);
            return result;
        }

        [DllImport("user32.dll")]
        private static extern int MessageBoxW(int hWnd, [MarshalAs(UnmanagedType.LPWStr)] string text, [MarshalAs(UnmanagedType.LPWStr)] string caption, uint type);

        /// <summary>
        /// The new thread is never started. Only its CurrentCulture is read, which comes from the
        /// process default rather than from any culture SetCulture put on the calling thread.
        /// </summary>
        public static CultureInfo GetSystemCulture()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                //Do nothing here - this is just a thread that finds out
                //what the system culture is.
            }));
            return thread.CurrentCulture;
        }

        /// <summary>
        /// Session files are named by session id, for example "3.usp". Session 0 is skipped, and a
        /// file counts only if an explorer process runs in its session. With 0.usp, 1.usp and 3.usp
        /// and explorer only in session 3, the result is 3. No candidates, or any error such as a
        /// non-numeric file name, gives 0.
        /// </summary>
        public static int DetectCurrentUserSessionId()
        {
            try
            {
                string[] files = Directory.GetFiles(UserModeHelper.FullSessionDir, "*.usp");
                if (!files.Any())
                {
                    return 0;
                }

                // collect candidates which are running
                var candidates = new List<FileInfo>();
                var explorerName = Impersonate.GetExplorerName();
                foreach (string file in files)
                {
                    if (file.EndsWith(@"\0.usp", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    uint sessionId = Convert.ToUInt32(Path.GetFileNameWithoutExtension(file));
                    int explorerPid = Impersonate.GetProcessIdForSessionId(explorerName, sessionId);
                    if (explorerPid > 0)
                    {
                        candidates.Add(new FileInfo(file));
                    }
                }

                // if we've found any, use the one with the oldest creation time
                if (!candidates.Any())
                {
                    return 0;
                }
                // Sorting by creation time, oldest first, picks the longest-standing session when
                // several are live.
                candidates.Sort((x, y) => x.CreationTime.Ticks.CompareTo(y.CreationTime.Ticks));
                return Convert.ToInt32(Path.GetFileNameWithoutExtension(candidates.First().FullName));
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, "Can't detect user session id, error = " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Compares against min first, so 15.Clamp(0, 10) gives 10 and -2.Clamp(0, 10) gives 0. If
        /// min is greater than max, a value below min still returns min.
        /// </summary>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        public static bool SetupMutexExists()
        {
            try
            {
                // Opens the named mutex with Synchronize rights only to test that it exists, then
                // releases the handle at once. Any failure, whether not found or access denied,
                // counts as absent.
                System.Threading.Mutex.OpenExisting("SPEEDUP-39FBE3AF-0F09-4D8A-A450-F6ABE0577BB4", System.Security.AccessControl.MutexRights.Synchronize).Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Polls in one-second sleeps while the mutex exists. With timeoutMs 2500 the budget goes
        /// 1500, then 500, then -500, so it waits about three seconds before the final check
        /// decides the result. A budget of zero or less still sleeps once if the mutex exists.
        /// </summary>
        public static bool SetupMutexExists(int timeoutMs)
        {
            while (SetupMutexExists())
            {
                timeoutMs -= 1000;
                System.Threading.Thread.Sleep(1000);
                if (timeoutMs <= 0)
                {
                    break;
                }
            }
            return SetupMutexExists();
        }
    }
}
