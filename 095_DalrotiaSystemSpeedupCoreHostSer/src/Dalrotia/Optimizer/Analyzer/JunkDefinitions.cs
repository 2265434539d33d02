/*
 * Builds the list of folder-and-pattern rules that mark files as junk. SHGetFolder resolves shell
 * folders through shell32, and GetRules joins those paths and expanded environment variables with
 * wildcard patterns into JunkSearchRule objects. Each rule's constructor may copy a per-user path
 * out to every directory in the shared static UsersDirs list. That list must therefore be filled
 * before GetRules runs; rules created earlier keep the paths they got then.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Dalrotia.Optimizer.Analyzer
{
    /// <summary>
    /// A thin wrapper over the shell32 SHGetFolderPath export that GetRules uses to find shell
    /// folders by numeric identifier.
    /// </summary>
    internal static class SHGetFolder
    {
        /// <summary>
        /// Each value is passed unchanged to the native call as its folder identifier, so it must
        /// match the number shell32 expects. This is a different type from
        /// Environment.SpecialFolder, though GetRules uses both.
        /// </summary>
        public enum SpecialFolders
        {
            Desktop = 0,
            Programs = 2,
            Personal = 5,
            /// <summary>
            /// MyDocuments shares value 5 with Personal, so the two are interchangeable, and
            /// turning 5 back into a name may give either.
            /// </summary>
            MyDocuments = 5,
            Favorites = 6,
            Startup = 7,
            Recent = 8,
            SendTo = 9,
            StartMenu = 11,
            MyMusic = 13,
            DesktopDirectory = 16,
            MyComputer = 17,
            Templates = 21,
            ApplicationData = 26,
            LocalApplicationData = 28,
            InternetCache = 32,
            Cookies = 33,
            History = 34,
            CommonApplicationData = 35,
            System = 37,
            ProgramFiles = 38,
            MyPictures = 39,
            CommonProgramFiles = 43,
            Windows = 36,
            ProgramFilesX86 = 42
        }

        /// <summary>
        /// CharSet.Unicode binds the wide-character entry point and marshals the StringBuilder as a
        /// UTF-16 buffer for the native code to fill.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetFolderPath(
            IntPtr hwndOwner,
            int nFolder,
            IntPtr hToken,
            uint dwFlags,
            [Out] StringBuilder pszPath);

        /// <summary>
        /// Returns the buffer contents after the call; the native return code is not passed on, so
        /// callers see only the text.
        /// </summary>
        public static string GetFolderPath(SpecialFolders value)
        {
            // 260 characters is the Windows MAX_PATH size that SHGetFolderPath expects for its
            // output buffer.
            var builder = new StringBuilder(260);
            // A zero owner window, token and flags ask for the current user's folder at its
            // current location.
            SHGetFolderPath((IntPtr)0, (int)value, (IntPtr)0, 0, builder);
            return builder.ToString();
        }
    }

    /// <summary>
    /// Nothing is cached, so changes to environment variables or to UsersDirs between calls show up
    /// in the next result.
    /// </summary>
    public static class JunkDefinitions
    {
        /// <summary>
        /// Returns a newly built list, with new rule objects and path strings, on every call.
        /// </summary>
        public static List<JunkSearchRule> GetRules()
        {
            // Each base folder comes from SHGetFolder, from Environment.ExpandEnvironmentVariables
            // (where an undefined variable stays in the text as %name%) or, in the last rule, from
            // Environment.GetFolderPath. Suffixes are joined by plain concatenation, so each
            // suffix must carry its own separator. For example, %localappdata% plus "Low\Sun\..."
            // lands in the sibling LocalLow folder, and Windows plus "\..\AMD" names a folder
            // beside the Windows directory: C:\Windows\..\AMD resolves to C:\AMD.
            return new List<JunkSearchRule>
            {
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder
                            .SpecialFolders.CommonApplicationData) +
                    "\\AppData\\Local\\Microsoft\\Windows\\Explorer",
                    "*.*", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") + "\\Temp",
                    "*", true, safe: true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder
                            .SpecialFolders.CommonApplicationData) +
                    "\\AppData\\Local\\Temp", "*", true, safe: true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    "\\temp", "*", true, safe: true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder
                            .SpecialFolders.CommonApplicationData) +
                    "VMMLogs", "*.log", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    "\\Microsoft.NET\\Framework64\\v4.0.30319\\SetupCache",
                    "*", true),
                new JunkSearchRule(Environment.ExpandEnvironmentVariables("%localappdata%") + "\\Diagnostics",
                    "*", true),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows) + "\\Logs\\CBS",
                    "*", true),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows) +
                    "\\SysWOW64\\config\\systemprofile\\AppData\\Local\\CrashDumps",
                    "*.dmp", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") + "\\Microsoft\\Windows\\WebCache.old",
                    "*", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") +
                    "\\microsoft\\media player\\art cache\\localmls", "*", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") +
                    "\\microsoft\\media player\\transcoded files cache", "*", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") +
                    "\\microsoft\\windows\\explorer", "*.db", true),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows) +
                    "\\system32\\logfiles", "*", true),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows) +
                    "\\syswow64\\logfiles", "*", true),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows) +
                    "\\modemlogs", "*.txt", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%programfiles%") +
                    "\\Google\\Update\\Offline", "*", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%programfiles%") +
                    "\\Common Files\\Windows Live\\.cache", "*", true),
                // Windows Error Reports 
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") + "\\Microsoft\\Windows\\WER", "*", true),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.CommonApplicationData) +
                    "\\Microsoft\\Windows\\WER", "*", true),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.CommonApplicationData) +
                    "\\Dumps", "*", true),

                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.CommonApplicationData) +
                    "\\AppData\\SecondLife\\logs", "*", true),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.CommonApplicationData) +
                    "\\AppData\\SecondLife\\cache", "*", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") + "\\Microsoft\\Office\\OffDiag", "*",
                    true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%appdata%") + "\\.libreoffice\\3\\user\\uno_packages\\cache",
                    "thm*.tmp", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") +
                    "\\Microsoft\\Windows\\Explorer\\ThumbCacheToDelete", "thm*.tmp", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") +
                    "\\Microsoft\\Windows\\Explorer", "thumbcache_*.db", false),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%"),
                    "IconCache.db", false),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") +
                    "\\Microsoft\\Windows\\Explorer", "thumbcache_*.db", false),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") + "\\Microsoft\\Windows Mail", "*.jrs", false),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") + "\\Microsoft\\Windows Mail", "*.log", false),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") + "\\Microsoft\\Windows Mail\\Backup\\old",
                    "*", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") + "\\Google\\CrashReports", "*", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") + "\\CrashDumps", "*-dmp", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") + "Low\\Sun\\Java\\Deployment\\cache", "*",
                    true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%appdata%") + "\\Downloaded Installations", "*", true),
                new JunkSearchRule(Environment.ExpandEnvironmentVariables("%appdata%") + "\\Dropbox\\logs", "*.txt",
                    true),
                new JunkSearchRule(Environment.ExpandEnvironmentVariables("%appdata%") + "\\Notepad++\\backup", "*",
                    true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%appdata%") + "\\PGP Corporation\\PGP\\Cache", "*", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%appdata%") + "\\Skype\\My Skype Received Files", "*", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%appdata%") + "\\Dalrotia\\AntiVir Desktop\\LOGFILES", "*.log",
                    true),
                new JunkSearchRule(Environment.ExpandEnvironmentVariables("%appdata%") + "\\TeamViewer", "*.log", true),
                new JunkSearchRule(Environment.ExpandEnvironmentVariables("%appdata%") + "\\SkypePM", "*.ezlog", true),
                new JunkSearchRule(
                    Environment.ExpandEnvironmentVariables("%localappdata%") + "\\Adobe\\Updater6", "*.log", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders
                            .Windows) +
                    "\\SoftwareDistribution\\Download", "*", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders
                            .Windows) + "\\ie7Updates",
                    "*", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders
                            .Windows) + "\\ie8Updates",
                    "*", true),
                new JunkSearchRule(SHGetFolder
                    .GetFolderPath(SHGetFolder.SpecialFolders
                        .Windows) + "\\Prefetch",
                    "*.pf", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders
                            .Windows) +
                    "\\Minidump", "*.*", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders
                            .Windows),
                    "Memory*.DMP", false),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows) +
                    "\\SoftwareDistribution\\DataStore\\Logs", "*", true),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows), "*.log", false),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows), "*.bak", false),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows), "log.txt", false),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows), "scanndisk*.log", false),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows) +
                    "\\System32\\LogFiles", "*.*", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders
                            .Windows) + "\\Debug",
                    "*.log", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders
                            .Windows) + "\\Debug",
                    "*.lo_", true),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows) +
                    "\\system32\\WEBM\\Logs", "*.log", true),
                new JunkSearchRule(
                    SHGetFolder.GetFolderPath(
                        SHGetFolder.SpecialFolders.Windows) +
                    "\\system32\\WEBM\\Logs", "*.lo_", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders
                            .Windows) + "\\..\\AMD",
                    "*", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders
                            .Windows) +
                    "\\..\\AMD", "*", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders
                            .Windows) +
                    "\\..\\NVIDIA", "*", true),
                new JunkSearchRule(
                    SHGetFolder
                        .GetFolderPath(SHGetFolder.SpecialFolders
                            .Windows) + "\\..\\ATI",
                    "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonApplicationData) +
                    "\\NVIDIA Corporation\\Netservice\\", "*.exe", true)
            };
        }
    }

    /// <summary>
    /// One search rule: one or more base paths, a file-name pattern and flags. The paths are fixed
    /// when the rule is built, while GroupIndex and Safe can be changed later.
    /// </summary>
    public class JunkSearchRule
    {
        /// <summary>
        /// Shared by every rule and read only in the constructor; an empty list turns off the
        /// per-user copies. It is a mutable static list with no locking, so fill it before any
        /// rules are built.
        /// </summary>
        public static List<string> UsersDirs = new List<string>();

        /// <summary>
        /// Empty when the variable is unset; the constructor then keeps each rule's own path.
        /// </summary>
        private static string CurrentUser
        {
            // The catch turns any failure to read the variable, such as a security exception, into
            // an empty string.
            get
            {
                try
                {
                    var userProfile = Environment.GetEnvironmentVariable("userprofile");
                    return string.IsNullOrEmpty(userProfile) ? string.Empty : userProfile;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// AppDataDir reads the appdata environment variable, while LocalAppDataDir asks
        /// Environment.GetFolderPath. Both turn a missing value or an exception into an empty
        /// string.
        /// </summary>
        private static string AppDataDir
        {
            get
            {
                try
                {
                    var appdata = Environment.GetEnvironmentVariable("appdata");
                    return string.IsNullOrEmpty(appdata) ? string.Empty : appdata;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Every access repeats the lookup, so the constructor may query it several times for a
        /// single rule.
        /// </summary>
        private static string LocalAppDataDir
        {
            get
            {
                try
                {
                    var localAppdata =
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    return string.IsNullOrEmpty(localAppdata) ? string.Empty : localAppdata;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Holds one entry per UsersDirs item after the per-user copies, or otherwise the single
        /// given path. No entry is ever null, because a null path becomes an empty string.
        /// </summary>
        public List<string> Paths { get; private set; }

        /// <summary>
        /// A file-name wildcard such as "*.log" or "thumbcache_*.db", or an empty string when null
        /// was passed.
        /// </summary>
        public string Pattern { get; private set; }

        public bool Recursive { get; private set; }

        /// <summary>
        /// GetRules never passes a group index, so every rule it builds has 0 here until it is
        /// changed.
        /// </summary>
        public uint GroupIndex { get; set; }

        /// <summary>
        /// GetRules sets this to true only for the three temp-folder rules.
        /// </summary>
        public bool Safe { get; set; }

        /// <summary>
        /// Null or empty path and pattern are stored as empty strings, so the StartsWith and
        /// Replace calls below never see null.
        /// </summary>
        internal JunkSearchRule(string path, string pattern, bool recursive, uint groupIndex = 0, bool safe = false)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = string.Empty;
            }

            if (string.IsNullOrEmpty(pattern))
            {
                pattern = string.Empty;
            }

            GroupIndex = groupIndex;
            Safe = safe;

            Paths = new List<string>();

            // A path is copied per user when it starts, ignoring case, with the local or roaming
            // app data folder, UsersDirs is non-empty and the profile path is known. If either
            // folder property is empty, StartsWith on it matches every path, and the test then
            // rests on UsersDirs and CurrentUser alone.
            if ((path.StartsWith(LocalAppDataDir, StringComparison.InvariantCultureIgnoreCase) ||
                 path.StartsWith(AppDataDir, StringComparison.InvariantCultureIgnoreCase)) &&
                UsersDirs.Count > 0 && !string.IsNullOrEmpty(CurrentUser))
            {
                foreach (var userDir in UsersDirs)
                {
                    // Swaps the profile prefix for each listed user. With profile C:\Users\a and
                    // UsersDirs C:\Users\b and C:\Users\c, the path C:\Users\a\AppData\Local\Temp
                    // gives one path under b and one under c. The current user's own path is kept
                    // only if UsersDirs lists it. Replace is case-sensitive, so a prefix that
                    // differs only in case is left unchanged, and the same path is then added once
                    // per entry.
                    Paths.Add(path.Replace(CurrentUser, userDir));
                }
            }
            else
            {
                // Paths outside the per-user folders, or any path when the per-user copies are
                // off, are kept as a single entry.
                Paths.Add(path);
            }

            Pattern = pattern;
            Recursive = recursive;
        }
    }
}
