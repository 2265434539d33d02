/*
 * Builds the fixed set of folder-and-pattern rules that name files to be counted as removable, and
 * the rule type that holds a set of folders, a file pattern and a recursion flag. Rules is filled
 * once, when JunkDefinitions is first used. Each entry calls Environment.GetFolderPath for a known
 * folder and appends a relative path, so the paths reflect the machine and account at that moment.
 * Each JunkSearchRule constructor reads the shared UsersDirs list and can turn a path under the
 * current user's application data folders into one path per listed user folder. UsersDirs must
 * therefore be filled before the rules are first built; later changes don't reach rules already
 * made.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Analyzer
{
    /// <summary>
    /// Has only static members. JunkScanner's constructor stores a reference to Rules itself, so
    /// edits to this list or its entries reach existing scanners. Assigning a new list to Rules
    /// reaches only scanners built afterwards.
    /// </summary>
    public class JunkDefinitions
    {
        /// <summary>
        /// Returns the native Program Files folder even when the process runs as 32-bit on 64-bit
        /// Windows, where SpecialFolder.ProgramFiles points to the x86 folder.
        /// </summary>
        private static string GetProgramFilesFolder()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Example: "C:\Program Files (x86)" ends with "(x86)", and removing " (x86)" with its
            // leading space gives "C:\Program Files". A folder without the suffix, or an empty
            // result from GetFolderPath, passes through unchanged.
            if (path.EndsWith("(x86)"))
                path = path.Replace(" (x86)", "");
            // An empty return leaves the one rule that uses this helper starting with a lone
            // backslash, which the JunkSearchRule constructor turns into an empty path.
            return path;
        }

        /// <summary>
        /// Each entry is a folder, a file pattern for DirectoryInfo.GetFiles and whether subfolders
        /// are searched; the scanner visits them in list order. Non-recursive rules aimed at the
        /// Windows folder itself, such as "*.log", match files directly in that folder without
        /// walking its whole tree. A "\\..\\" segment after the Windows folder, as in
        /// "C:\Windows\..\Name", resolves to "C:\Name" under the drive root. Appending "Low\\..."
        /// to "C:\Users\x\AppData\Local" yields "C:\Users\x\AppData\LocalLow\...". Parts are
        /// concatenated as written, so a relative part needs its own leading backslash unless it
        /// extends the last folder name.
        /// </summary>
        public static List<JunkSearchRule> Rules = new List<JunkSearchRule>
            {
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                                   + "\\AppData\\Local\\Microsoft\\Windows\\Explorer", "*.*", true),

                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Temp", "*",
                                   true, safe: true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\AppData\\Local\\Temp", "*",
                    true, safe: true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\temp", "*", true,
                                   safe: true),

                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "VMMLogs",
                                   "*.log", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.Windows) +
                    "\\Microsoft.NET\\Framework64\\v4.0.30319\\SetupCache", "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Diagnostics", "*", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Logs\\CBS", "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\SysWOW64\\config\\systemprofile\\AppData\\Local\\CrashDumps",
                    "*.dmp", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                   "\\Microsoft\\Windows\\WebCache.old", "*", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                   "\\microsoft\\media player\\art cache\\localmls", "*", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                   "\\microsoft\\media player\\transcoded files cache", "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\microsoft\\windows\\explorer",
                    "*.db", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\system32\\logfiles", "*",
                                   true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\syswow64\\logfiles", "*",
                                   true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\modemlogs", "*.txt", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Google\\Update\\Offline", "*",
                    true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) +
                    "\\Common Files\\Windows Live\\.cache", "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows\\WER", "*",
                    true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Microsoft\\Windows\\WER", "*",
                    true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dumps", "*",
                                   true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    "\\AppData\\SecondLife\\logs", "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    "\\AppData\\SecondLife\\cache", "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                    "\\Microsoft\\Office\\OffDiag", "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    "\\.libreoffice\\3\\user\\uno_packages\\cache", "thm*.tmp", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                    "\\Microsoft\\Windows\\Explorer\\ThumbCacheToDelete", "thm*.tmp", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                    "\\Microsoft\\Windows\\Explorer", "thumbcache_*.db", false),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) ?? "",
                                   "IconCache.db", false),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                    "\\Microsoft\\Windows\\Explorer", "thumbcache_*.db", false),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows Mail",
                    "*.jrs", false),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows Mail",
                    "*.log", false),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                    "\\Microsoft\\Windows Mail\\Backup\\old", "*", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                   "\\Google\\CrashReports", "*", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\CrashDumps",
                                   "*-dmp", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                    "Low\\Sun\\Java\\Deployment\\cache", "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Downloaded Installations", "*",
                    true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Dropbox\\logs", "*.txt", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Notepad++\\backup", "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PGP Corporation\\PGP\\Cache",
                    "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    "\\Skype\\My Skype Received Files", "*", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Dalrotia\\AntiVir Desktop\\LOGFILES",
                    "*.log", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeamViewer", "*.log", true),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SkypePM", "*.ezlog", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                   "\\Adobe\\Updater6", "*.log", true),

                // updates
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) +
                                   "\\SoftwareDistribution\\Download", "*", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\ie7Updates", "*", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\ie8Updates", "*", true),

                // prefetch
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Prefetch", "*.pf", true),

                // dumps
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Minidump", "*.*", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Memory*.DMP", false),

                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) +
                                   "\\SoftwareDistribution\\DataStore\\Logs", "*", true),

                // logs
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "*.log", false),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "*.bak", false),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "log.txt", false),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "scanndisk*.log", false),
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\System32\\LogFiles", "*.*", true),

                // legacy windows
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Debug", "*.log", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Debug", "*.lo_", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\system32\\WEBM\\Logs",
                                   "*.log", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\system32\\WEBM\\Logs",
                                   "*.lo_", true),

                // drivers
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\..\\AMD", "*", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\..\\AMD", "*", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\..\\NVIDIA", "*", true),
                new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\..\\ATI", "*", true),

                // installers cache
                new JunkSearchRule(GetProgramFilesFolder() + "\\NVIDIA Corporation\\Installer2", "*", true),

                // nvidia installers
                new JunkSearchRule(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    "\\NVIDIA Corporation\\Netservice\\", "*.exe", true),

            };
    }

    /// <summary>
    /// One search target: a set of folders, built once in the constructor, plus the pattern and
    /// recursion flag applied to each. Paths, Pattern and Recursive are fixed after construction;
    /// GroupIndex and Safe stay settable.
    /// </summary>
    public class JunkSearchRule
    {
        /// <summary>
        /// Holds one entry per folder to scan, and always at least one entry: a rejected path still
        /// adds an empty string, which the scanner logs and skips. Entries may contain "*" segments
        /// that the scanner expands later.
        /// </summary>
        public List<string> Paths { get; private set; }
        /// <summary>
        /// File name pattern with the usual * and ? wildcards. It is applied inside each folder
        /// separately and is not used to filter folder names when descending.
        /// </summary>
        public string Pattern { get; private set; }

        /// <summary>
        /// When true, every subfolder below each path is searched with the same pattern.
        /// </summary>
        public bool Recursive { get; private set; }

        /// <summary>
        /// Grouping number. The junk rules leave it at 0, while the privacy rules give it values
        /// from 1 to 8.
        /// </summary>
        public uint GroupIndex { get; set; }

        /// <summary>
        /// Set true only by the three temp-folder rules in JunkDefinitions; every other rule keeps
        /// the false default.
        /// </summary>
        public bool Safe { get; set; }

        /// <summary>
        /// Profile folders that replace the current user's profile in per-user paths. The list is
        /// static, shared by every rule and read only inside the constructor, so it has to be
        /// filled before JunkDefinitions or PrivacyDefinitions is first touched. While it is empty,
        /// each rule keeps its single path.
        /// </summary>
        public static List<string> UsersDirs = new List<string>();

        /// <summary>
        /// The current profile folder from the userprofile environment variable, or string.Empty
        /// when it is unset or unreadable. This is the text replaced by each UsersDirs entry.
        /// </summary>
        private static string CurrentUser
        {
            get
            {
                try
                {
                    var strUserProfile = Environment.GetEnvironmentVariable("userprofile");
                    return string.IsNullOrEmpty(strUserProfile) ? string.Empty : strUserProfile;
                }
                catch (Exception e)
                {
                    // A failed read, such as a SecurityException from GetEnvironmentVariable,
                    // yields empty. That turns off the per-user substitution instead of letting
                    // the exception escape the static initialization of the rule lists.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Roaming application data folder, taken from the appdata environment variable rather than
        /// GetFolderPath; empty when unset or unreadable.
        /// </summary>
        private static string AppDataDir
        {
            get
            {
                try
                {
                    var strAppData = Environment.GetEnvironmentVariable("appdata");
                    // When this is empty, every path passes the StartsWith(AppDataDir) test in the
                    // constructor, because any string starts with the empty string.
                    return string.IsNullOrEmpty(strAppData) ? string.Empty : strAppData;
                }
                catch (Exception e)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Local application data folder through GetFolderPath, which gives an empty string when
        /// the folder does not exist. In that case the same empty-prefix behaviour as AppDataDir
        /// applies.
        /// </summary>
        private static string LocalAppDataDir
        {
            get
            {
                try
                {
                    var strLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    return string.IsNullOrEmpty(strLocalAppData) ? string.Empty : strLocalAppData;
                }
                catch (Exception e)
                {
                    return string.Empty;
                }
            }
        }


        /// <summary>
        /// Empty or null path and pattern become string.Empty, so the StartsWith and Replace calls
        /// below never see null. So does a path that is not a full one: a folder lookup that failed
        /// (ProgramFilesX86 on 32-bit Windows) leaves the rule's own part alone
        /// ("\Google\Update\Offline"), a folder under the drive root.
        /// </summary>
        internal JunkSearchRule(string path, string pattern, bool recursive, uint groupIndex = 0, bool safe = false)
        {
            // && binds tighter than ||, so a rooted path is cleared only when it starts with
            // exactly one backslash. Drive paths such as "C:\..." and UNC paths starting with "\\"
            // are kept.
            if (!System.IO.Path.IsPathRooted(path) || path.StartsWith(@"\") && !path.StartsWith(@"\\"))
                path = string.Empty;

            if (string.IsNullOrEmpty(pattern))
                pattern = string.Empty;

            GroupIndex = groupIndex;
            Safe = safe;

            Paths = new List<string>();
            // Example: LocalAppDataDir is "C:\Users\alpha\AppData\Local", CurrentUser is
            // "C:\Users\alpha" and UsersDirs holds "C:\Users\alpha" and "C:\Users\beta". The path
            // "C:\Users\alpha\AppData\Local\Temp" then yields two entries, one under alpha and one
            // under beta.
            if (path.StartsWith(LocalAppDataDir, StringComparison.InvariantCultureIgnoreCase) ||
                path.StartsWith(AppDataDir, StringComparison.InvariantCultureIgnoreCase))
            {
                // Without user folders or a known current profile, the path is kept once. Replace
                // swaps every occurrence of the profile text in the path, not only the leading
                // one.
                if (UsersDirs.Count > 0 && !string.IsNullOrEmpty(CurrentUser))
                    UsersDirs.ForEach(userDir => Paths.Add(path.Replace(CurrentUser, userDir)));
                else
                    Paths.Add(path);
            }
            else
                Paths.Add(path);

            Pattern = pattern;
            Recursive = recursive;
        }
    }
}
