using System;
using System.Runtime.InteropServices;
using System.Management;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using Dalrotia.GameBooster.Core.CommonUtils;
using System.IO;
using System.Reflection;
using System.Linq;
using Microsoft.Win32;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public static class GlobalFunctions
    {
        public const string SessionDir = "GameBooster Sessions";

        [DllImport("user32.dll", SetLastError = false)]
        public static extern int SendMessage(int hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetLongPathName(string shortPath, StringBuilder longPath, int longPathLength);

        /// <summary>
        /// Returns the low 32 bits of the allocated size and puts the high 32 bits in
        /// lpFileSizeHigh.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetCompressedFileSizeW([In, MarshalAs(UnmanagedType.LPWStr)] string lpFileName,
            [Out, MarshalAs(UnmanagedType.U4)] out uint lpFileSizeHigh);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        //returns 0 on failure, non-zero on success
        private static extern int GetDiskFreeSpaceW([In, MarshalAs(UnmanagedType.LPWStr)] string lpRootPathName,
            out uint lpSectorsPerCluster, out uint lpBytesPerSector, out uint lpNumberOfFreeClusters,
            out uint lpTotalNumberOfClusters);

        /// <summary>
        /// Finds the window by title.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <returns></returns>
        public static IntPtr FindWindowByTitleErrorHandled(string title)
        {
            // Case-sensitive substring match on main window titles. The last matching process in
            // the enumeration wins. Zero means none matched or the enumeration failed.
            try
            {
                IntPtr mainWindow = new IntPtr(0);

                foreach (Process process in Process.GetProcesses())
                {
                    if (process.MainWindowTitle.Contains(title))
                        mainWindow = process.MainWindowHandle;
                }

                return mainWindow;
            }
            catch (Exception)
            {
                return new IntPtr(0);
            }
        }

        /// <summary>
        /// Returns true if the OS is Win10 or higher
        /// </summary>
        public static bool IsWin10OrHigher()
        {
            return (Environment.OSVersion.Version.Major >= 10);
        }

        /// <summary>
        /// Returns true if the OS is Win Vista or higher
        /// </summary>
        public static bool IsVistaOrHigher()
        {
            return (Environment.OSVersion.Version.Major >= 6);
        }
        
        /// <summary>
        /// Checks if the OS is Win8 or higher
        /// </summary>
        /// <returns>Returns true if the OS is at least win8</returns>
        public static bool IsWin8OrHigher()
        {
            // True from version 6.2 upward. 6.1 is Windows 7 in GetWinVersion's mapping.
            return (Environment.OSVersion.Version.Major > 6 ||
                    (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1));
        }
        
        public static string EncodeNonAsciiCharacters(string value)
        {
            var sb = new StringBuilder();
            foreach (char c in value) {
                if (c > 127) {
                    string encodedValue = "\\u" + ((int) c).ToString("x4");
                    sb.Append(encodedValue);
                } else {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static string DecodeEncodedNonAsciiCharacters(string value) {
            // Decodes every such escape, including ones already present in the text before
            // encoding, so that text does not come back unchanged.
            return 
                System.Text.RegularExpressions.Regex.Replace(
                    value,
                    @"\\u(?<Value>[a-fA-F0-9]{4})",
                    m => ((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// Writes the environment var list if the session file doesn't exist yet.
        /// </summary>
        public static void WriteSessionFile()
        {
            // Writes only when the file is missing, so an existing variable list is kept.
            UserModeHelper usr = new UserModeHelper();
            if (!File.Exists(usr.GetUserVarsFileName()))
            {
                usr.WriteEnvVarList();
            }
        }

        public static string GetModuleDir()
        {
            string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            return exeDir;
        }
        
        /// <summary>
        /// returns the long path name of the specified file
        /// </summary>
        /// <param name="shortPath">full path to the file</param>
        /// <returns>long path to the file, shortPath on failure</returns>
        public static string GetLongPathName(string shortPath)
        {
            try
            {
                var capacity = 1024;
                var longPath = new StringBuilder(capacity);
                // On success the API returns the length without the terminator. When the buffer is
                // too small it returns the size needed including it, and it returns 0 on failure.
                // A 1500-character path returns 1501 first, then 1500 with a 1501 buffer.
                var result = GetLongPathName(shortPath, longPath, longPath.Capacity);
                if (result > longPath.Capacity)
                {
                    longPath = new StringBuilder(result);
                    result = GetLongPathName(shortPath, longPath, longPath.Capacity);
                    if (result != longPath.Capacity - 1)
                        return shortPath;
                }
                else if (result == 0)
                    return shortPath;
                return longPath.ToString();
            }
            catch
            {
                return shortPath;
            }
        }
        /// <summary>
        /// returns the file name of the specified source
        /// </summary>
        /// <param name="path">full path name</param>
        /// <returns>file name, path if failed</returns>
        public static string GetFileName(string path)
        {
            try
            {
                return Path.GetFileName(path);
            }
            catch (PathTooLongException)
            {
                // Splits at the last backslash. A path without one is returned whole.
                return path.Substring(path.LastIndexOf('\\') + 1);
            }
        }

        /// <summary>
        /// returns the directory name of the specified full path
        /// </summary>
        /// <param name="path">the full path</param>
        /// <returns>file name path, full path if failed</returns>
        public static string GetDirectoryName(string path)
        {
            try
            {
                return Path.GetDirectoryName(path);
            }
            catch (PathTooLongException)
            {
                // Drops the last backslash and everything after it.
                return path.Remove(path.LastIndexOf('\\'));
            }
        }

        /// <summary>
        /// returns the registry key handle of a given key
        /// </summary>
        /// <param name="s">registry key as string "HKEY_LOCAL_MACHINE"</param>
        /// <returns>corresponding uint handle, 0 if no root registry key found</returns>
        public static UInt32 StringToKeyRoot(string s)
        {
            // Only full root names match, in any case. An abbreviation such as "HKLM" gives 0, and
            // null throws.
            switch (s.ToUpper())
            {
                case "HKEY_CLASSES_ROOT":
                    return GlobalDefinitions.HKEY_CLASSES_ROOT;
                case "HKEY_CURRENT_USER":
                    return GlobalDefinitions.HKEY_CURRENT_USER;
                case "HKEY_LOCAL_MACHINE":
                    return GlobalDefinitions.HKEY_LOCAL_MACHINE;
                case "HKEY_USERS":
                    return GlobalDefinitions.HKEY_USERS;
                case "HKEY_PERFORMANCE_DATA":
                    return GlobalDefinitions.HKEY_PERFORMANCE_DATA;
                case "HKEY_CURRENT_CONFIG":
                    return GlobalDefinitions.HKEY_CURRENT_CONFIG;
                case "HKEY_DYN_DATA":
                    return GlobalDefinitions.HKEY_DYN_DATA;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// parses key and splits the key into root name and subkey name and returns hkey and subkey separately.
        /// </summary>
        /// <param name="registryKey">full registry key path</param>
        /// <param name="hKey">will be set on successful exit to the corresponding root key handle</param>
        /// <param name="subKey">set to the subkey name</param>
        public static void ParseRegistryKey(string registryKey, out uint hKey, out string subKey)
        {
            // An unknown root throws instead of returning handle 0.
            string root;
            ParseRegistryKey(registryKey, out root, out subKey);
            var handle = StringToKeyRoot(root);
            // check if there was no root found for a given root name then its invalid key.
            if(handle == 0)
                throw new Exception("unknown root key in key " + registryKey);
            hKey = handle;
        }

        /// <summary>
        /// /// parses key and splits the key into root name and subkey name 
        /// </summary>
        /// <param name="registryKey">full registry key path</param>
        /// <param name="rootKeyName">will be set on successful exit to the root key name</param>
        /// <param name="subKey">set to the subkey name</param>
        public static void ParseRegistryKey(string registryKey, out string rootKeyName, out string subKey)
        {
            if (string.IsNullOrEmpty(registryKey))
                throw new Exception("key is null or empty");
            // Splits at the first backslash. "HKEY_CURRENT_USER\Software\X" gives root
            // "HKEY_CURRENT_USER" and subkey "Software\X". A trailing lone backslash gives an
            // empty subkey.
            int pos = registryKey.IndexOf('\\');
            if (pos == -1)
                throw new Exception("no subkeys found on parsing key " + registryKey);

            rootKeyName = registryKey.Substring(0, pos);
            subKey = (registryKey.Length > pos + 1 ? registryKey.Substring(pos + 1) : "");
        }

        /// <summary>
        /// converts uint handle to RegistryKey of corresponding Handle
        /// </summary>
        /// <param name="hKey">handle of a valid key</param>
        /// <returns>corresponding RegistryKey</returns>
        public static RegistryKey UintToRegistryKey(uint hKey)
        {
            // HKEY_DYN_DATA, though accepted by StringToKeyRoot, maps to null here like any
            // unknown value.
            switch (hKey)
            {
                case GlobalDefinitions.HKEY_CLASSES_ROOT:
                    return Microsoft.Win32.Registry.ClassesRoot;
                case GlobalDefinitions.HKEY_CURRENT_USER:
                    return Microsoft.Win32.Registry.CurrentUser;
                case GlobalDefinitions.HKEY_LOCAL_MACHINE:
                    return Microsoft.Win32.Registry.LocalMachine;
                case GlobalDefinitions.HKEY_CURRENT_CONFIG:
                    return Microsoft.Win32.Registry.CurrentConfig;
                case GlobalDefinitions.HKEY_USERS:
                    return Microsoft.Win32.Registry.Users;
                case GlobalDefinitions.HKEY_PERFORMANCE_DATA:
                    return Microsoft.Win32.Registry.PerformanceData;
                default:
                    return null;
            }
        }

        /// <summary>
        /// gets the full session dir
        /// </summary>
        public static string FullSessionDir
        {
            get
            {
                // Vista and later use %PUBLIC%\GameBooster Sessions. Older systems use
                // %SystemRoot%\Temp\GameBooster Sessions.
                return IsVistaOrHigher() 
                    ? Path.Combine(GetEnvVar("public"), GlobalFunctions.SessionDir) 
                    : Path.Combine(GetEnvVar("SystemRoot"), "Temp", SessionDir);
            }
        }

        private static string GetEnvVar(string variable)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            // An unset or empty variable returns its own name, making the path relative, e.g.
            // "public\GameBooster Sessions".
            return string.IsNullOrEmpty(value) ? variable : value;
        }

        /// <summary>
        /// Checks if the specified session file is active
        /// </summary>
        /// <param name="sessionFile">The session file name</param>
        /// <returns>true if the given session file is found in the full session dir</returns>
        public static bool IsSessionActive(string sessionFile)
        {
            // Deleting first clears a file left by an ended session and reports false. The file
            // survives only when deletion fails, for example while another process holds it open.
            // Each call removes stale files as a side effect.
            string log = Path.Combine(FullSessionDir, sessionFile);
            if (File.Exists(log))
            {
                try
                {
                    File.Delete(log);
                }
                catch (Exception)
                {
                    // ignore errors on deletion
                }
            }
            return File.Exists(log);
        }

        /// <summary>
        /// sets the system culture to english culture
        /// </summary>
        public static void SetEnglishCulture()
        {
            // Affects only the calling thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }

        public static DateTime RoundToSeconds(this DateTime dateTime)
        {
            // Truncates rather than rounds: 12:00:00.9 becomes 12:00:00. AddTicks keeps the Kind.
            return dateTime.AddTicks(-(dateTime.Ticks % (TimeSpan.TicksPerSecond)));
        }

        public static char GetSystemDrive()
        {
            try
            {
                // Takes the first character of %SystemDrive% in upper case, and 'C' when it is
                // unset, empty or unreadable.
                var systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                if (systemDrive != null)
                {
                    if (systemDrive.Length > 0)
                        return char.ToUpperInvariant(systemDrive[0]);
                }
                // We will take C: as default
            }
            catch (Exception)
            {
               // no Log
            }


            return 'C';
        }

        /// <summary>
        /// converts app start page param to enum value
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static AppStartPage ParamToAppStartPage(string param)
        {
            AppStartPage page = AppStartPage.None;
            try
            {
                // Drops the first character, expected to be the '-' written by
                // AppStartPageToParam. Enum.Parse is case-sensitive and also accepts numeric
                // strings. Null, empty or unknown names give None.
                page = (AppStartPage) Enum.Parse(typeof (AppStartPage), param.Substring(1));
            }
            catch (Exception)
            {
                // ignore invalid parameter value                
            }
            return page;
        }

        /// <summary>
        /// converts app start page enum value to param
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public static string AppStartPageToParam(AppStartPage page)
        {
            return '-' + page.ToString();
        }

        /// <summary>
        /// gets the windows version
        /// </summary>
        /// <returns></returns>
        public static WinVersion GetWinVersion()
        {
            // Major 5 covers every 5.x. Without manifest entries for newer systems,
            // Environment.OSVersion reports 6.2 on Windows 8.1 and 10, which also affects
            // IsWin10OrHigher.
            switch (Environment.OSVersion.Version.Major)
            {
                case 5:
                    return WinVersion.XP;
                case 6:
                    switch (Environment.OSVersion.Version.Minor)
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
                var errorReport = new ErrorReport();
                // Base64-encoded because Save expects details in that form. Failures are logged,
                // not rethrown.
                string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(ErrorReport.ExceptionToDetails(ex)));
                errorReport.Save(ErrorReport.ExceptionToIdentifier(ex), encoded);
            }
            catch (Exception except)
            {
                Log.Error(LogModule.General, "Unable to create error report: " + except.Message);
            }
        }

        private static long GetDirectorySize(DirectoryInfo dir, long clusterSize)
        {
            // Recursive. One inaccessible file or folder anywhere aborts the whole sum, and the
            // public overload then returns 0.
            return dir.GetFiles().Sum(fi => GetFileSizeOnDisk(fi, clusterSize))
                + dir.GetDirectories().Sum(di => GetDirectorySize(di, clusterSize));
        }

        public static long GetDirectorySize(string sourceLocation, long clusterSize = 0)
        {
            try
            {
                if (Directory.Exists(sourceLocation))
                {
                    DirectoryInfo dir = new DirectoryInfo(sourceLocation);
                    // A cluster size of 0 means the size of this directory's volume is queried.
                    // Every file is then rounded to that size.
                    clusterSize = clusterSize == 0 ? GetClusterSize(dir.Root.FullName) : clusterSize;
                    return GetDirectorySize(dir, clusterSize);
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.General, "Unable to get directory size: " + ex.Message);
            }
            // A missing directory or any error gives 0.
            return 0;
        }

        public static long GetClusterSize(string root)
        {
            // tmp receives both the free and the total cluster counts, which are not needed. root
            // must be a volume root such as "C:\". Win32Exception picks up the last error, which
            // SetLastError = true preserves. For example, 8 sectors × 512 bytes = 4096.
            uint sectorsPerCluster, bytesPerSector, tmp;

            //obtain the size of free clusters for the drive.
            int result = GetDiskFreeSpaceW(root, out sectorsPerCluster, out bytesPerSector, out tmp, out tmp);
            //returns 0 on failure, non-zero on success
            if (result == 0)
            {
                //throw the exception returned by Win32
                throw new System.ComponentModel.Win32Exception();
            }
            //cluster size = number of sectors per cluster with bytes per sector
            return (sectorsPerCluster*bytesPerSector);
        }

        public static long GetRamDiskClusterSize()
        {
            return 512;
        }

        /// <summary>
        /// Compressed or sparse files count by allocated size, not logical length. Rounding up:
        /// 5000 bytes with 4096-byte clusters gives 2 clusters, which is 8192. An empty file gives
        /// 0, and a cluster size of 0 divides by zero.
        /// </summary>
        public static long GetFileSizeOnDisk(FileInfo info, long clusterSize)
        {
            uint x;
            uint y = GetCompressedFileSizeW(info.FullName, out x);
            // A high part of 1 and a low part of 16 give 4,294,967,312.
            long lo = y + ((long)x << 32);

            //round up to cluster size
            return (long)((lo + clusterSize - 1) / clusterSize) * clusterSize;
        }
    }
}
