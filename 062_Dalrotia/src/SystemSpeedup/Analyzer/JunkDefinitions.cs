/*
 * Defines a fixed list of folder-and-pattern rules that name places where files are to be found,
 * built once when the class is first used. Each rule goes through SearchRule's constructor, which
 * relies on the static constructor having already gathered the profile folders that sit beside the
 * current user's. A rule whose folder lies under the current user's local or roaming app data is
 * expanded into one path per gathered profile, so one entry covers every visible account. Paths
 * whose base folder could not be resolved are turned into an empty string rather than dropped.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    public class JunkDefinitions
    {
        /// <summary>
        /// Holds one rule as one or more concrete folder paths plus a file pattern and a recursion
        /// flag. All three are set only by the internal constructor, so rules cannot change once
        /// the list is built.
        /// </summary>
        public class SearchRule
        {
            /// <summary>
            /// Full profile path of the running user, such as C:\Users\Alice. The constructor swaps
            /// this exact text for each other profile path.
            /// </summary>
            private static readonly string _currentUser;
            /// <summary>
            /// The roaming and local app data roots. A rule path that starts with either of them,
            /// ignoring case, is treated as per-user and expanded.
            /// </summary>
            private static readonly string _appDataDir;
            private static readonly string _localAppDataDir;
            /// <summary>
            /// Full paths of the non-hidden folders found beside the current profile. It stays
            /// empty when the profile variable is unset or the scan throws at once, and then every
            /// rule keeps its single path.
            /// </summary>
            private static readonly List<string> _usersDirs;
            /// <summary>
            /// One entry per concrete folder. It holds an empty string for a rule whose folder
            /// could not be resolved.
            /// </summary>
            public List<string> Paths { get; private set; }
            /// <summary>
            /// Pattern and Recursive are stored exactly as passed; nothing here checks them.
            /// </summary>
            public string Pattern { get; private set; }
            public bool Recursive { get; private set; }

            /// <summary>
            /// Runs once before the first SearchRule is built, so every rule in the list shares the
            /// same profile list.
            /// </summary>
            static SearchRule()
            {
                _currentUser = Environment.GetEnvironmentVariable("userprofile");
                _appDataDir = Environment.GetEnvironmentVariable("appdata");
                _localAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                _usersDirs = new List<string>();
                try
                {
                    // A missing variable returns with no profiles gathered, before any directory
                    // is read.
                    var usersPath = Environment.GetEnvironmentVariable("userprofile");
                    if (usersPath == null)
                    {
                        return;
                    }
                    // Cutting at the last backslash gives the folder that holds all profiles:
                    // C:\Users\Alice becomes C:\Users. With no backslash, LastIndexOf yields -1
                    // and Substring throws, which the catch below logs.
                    var lastIndex = usersPath.LastIndexOf("\\", StringComparison.InvariantCulture);
                    usersPath = usersPath.Substring(0, lastIndex);
                    // GetDirectories returns full paths, so each user below is already rooted,
                    // such as C:\Users\Bob.
                    var users = Directory.GetDirectories(usersPath);
                    foreach (var user in users)
                    {
                        // Because user is rooted, Path.Combine returns it unchanged, so userPath
                        // and user are the same string.
                        var userPath = Path.Combine(usersPath, user);
                        // -> Is the directory is not hidden? Hidden directories are the new windows 7 compatibility dirs
                        if (((File.GetAttributes(userPath) & FileAttributes.Hidden) > 0)==false)
                        {
                            // Kept as a full path, which the constructor uses directly as the
                            // replacement for _currentUser.
                            _usersDirs.Add(user);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as an unreadable attribute, ends the scan. Profiles
                    // already added stay in the list, and rules then expand over just those.
                    Log.Add("SearchRule initialization failed: "+ex.Message);
                }
            }

            /// <summary>
            /// Leaves Paths with at least one entry. App data paths get one entry per gathered
            /// profile; any other path, and any path when no profiles were gathered, gets just
            /// itself, which may be empty.
            /// </summary>
            internal SearchRule(string path, string pattern, bool recursive)
            {
                Paths = new List<string>();
                // A folder not found (ProgramFiles(x86) is unset on 32-bit Windows) leaves the
                // rule's own part alone, "\Google\Update\Offline": a folder under the drive root,
                // not the rule's. Such a rule keeps an empty path.
                if (!Path.IsPathRooted(path) || path.StartsWith(@"\") && !path.StartsWith(@"\\"))
                {
                    // A null windir passed with ?? "" arrives here as an empty string. It is not
                    // rooted and stays empty.
                    path = string.Empty;
                }
                // An emptied path matches neither root, so it falls through to the single-path
                // branch.
                if (path.StartsWith(_localAppDataDir, StringComparison.InvariantCultureIgnoreCase) || path.StartsWith(_appDataDir, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (_usersDirs.Count > 0)
                    {
                        foreach (var u in _usersDirs)
                        {
                            // Replace is ordinal and matches the whole profile text. With
                            // _currentUser C:\Users\Alice and u C:\Users\Bob,
                            // C:\Users\Alice\AppData\Local\Temp becomes
                            // C:\Users\Bob\AppData\Local\Temp. The current user's own folder is in
                            // the list too, so one path comes out unchanged.
                            Paths.Add(path.Replace(_currentUser, u));
                        }
                    }
                    else
                    {
                        // No profiles gathered, so only the current user's path is kept.
                        Paths.Add(path);
                    }
                }
                else
                {
                    Paths.Add(path);
                }
                Pattern = pattern;
                Recursive = recursive;
            }
        }

        /// <summary>
        /// In a 32-bit process on 64-bit Windows, ProgramFiles resolves to the x86 folder, such as
        /// C:\Program Files (x86). Removing " (x86)" yields C:\Program Files, so the NVIDIA rule
        /// points at that folder in either process. Other paths are returned untouched.
        /// </summary>
        private static string GetProgramFilesFolder()
        {
            var programFiles = Environment.GetFolderPath(
                Environment.SpecialFolder.ProgramFiles);

            if (programFiles.EndsWith("(x86)"))
            {
                programFiles = programFiles.Replace(" (x86)", "");
            }
            return programFiles;
        }

        /// <summary>
        /// Each entry's path is built by plain string concatenation when the class is first used,
        /// and entries keep the order written, repeats included. Some entries depend on that
        /// concatenation. Local app data C:\Users\Alice\AppData\Local plus Low\Sun\Java gives the
        /// sibling LocalLow folder. Windir C:\Windows plus \..\AMD names C:\AMD, with the .. left
        /// unresolved in the string. An unset windir or ProgramFiles(x86) joined to a
        /// leading-backslash suffix becomes an empty path in the constructor.
        /// </summary>
        public static List<SearchRule> Rules = new List<SearchRule>
        {
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\AppData\Local\Microsoft\Windows\Explorer", "*.*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\AppData\Local\Temp", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\temp", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"VMMLogs", "*.log", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\Microsoft.NET\Framework64\v4.0.30319\SetupCache", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Diagnostics", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\Logs\CBS", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\SysWOW64\config\systemprofile\AppData\Local\CrashDumps", "*.dmp", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\WebCache.old", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\microsoft\media player\art cache\localmls", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\microsoft\media player\transcoded files cache", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\microsoft\windows\explorer", "*.db", true),

            // Old not used logfiles
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\system32\logfiles", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\syswow64\logfiles", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\modemlogs", "*.txt", true),

            // Google Update Offline installations
            new SearchRule(Environment.GetEnvironmentVariable("ProgramFiles(x86)") + @"\Google\Update\Offline", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("ProgramFiles(x86)")  + @"\Common Files\Windows Live\.cache", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\WER", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Microsoft\Windows\WER", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dumps", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\AppData\SecondLife\logs", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\AppData\SecondLife\cache", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Office\OffDiag", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("appdata") + @"\.libreoffice\3\user\uno_packages\cache", "thm*.tmp", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\Explorer\ThumbCacheToDelete", "thm*.tmp", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\Explorer", "thumbcache_*.db", false),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) ?? "", "IconCache.db", false),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\Explorer", "thumbcache_*.db", false),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows Mail", "*.jrs", false),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows Mail", "*.log", false),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows Mail\Backup\old", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Google\CrashReports", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\CrashDumps", "*-dmp", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"Low\Sun\Java\Deployment\cache", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("appdata") + @"\Downloaded Installations", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("appdata") + @"\Dropbox\logs", "*.txt", true),
            new SearchRule(Environment.GetEnvironmentVariable("appdata") + @"\Notepad++\backup", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("appdata") + @"\PGP Corporation\PGP\Cache", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("appdata") + @"\Skype\My Skype Received Files", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("appdata") + @"\Dalrotia\AntiVir Desktop\LOGFILES", "*.log", true),
            new SearchRule(Environment.GetEnvironmentVariable("appdata") + @"\TeamViewer", "*.log", true),
            new SearchRule(Environment.GetEnvironmentVariable("appdata") + @"\SkypePM", "*.ezlog", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Adobe\Updater6", "*.log", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\SoftwareDistribution\Download", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\ie7Updates", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\ie8Updates", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\Prefetch", "*.pf", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\Minidump", "*.*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") ?? "", "Memory*.DMP", false),

            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\SoftwareDistribution\DataStore\Logs", "*", true),

            new SearchRule(Environment.GetEnvironmentVariable("windir") ?? "", "*.log", false),
            new SearchRule(Environment.GetEnvironmentVariable("windir") ?? "", "*.bak", false),

            new SearchRule(Environment.GetEnvironmentVariable("windir") ?? "", "log.txt", false),

            new SearchRule(Environment.GetEnvironmentVariable("windir") ?? "", "scanndisk*.log", false),

            // Take all
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\System32\LogFiles", "*.*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\Debug", "*.log", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\Debug", "*.lo_", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\system32\WEBM\Logs", "*.log", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\system32\WEBM\Logs", "*.lo_", true),

            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\..\AMD", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\..\AMD", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\..\NVIDIA", "*", true),
            new SearchRule(Environment.GetEnvironmentVariable("windir") + @"\..\ATI", "*", true),
            new SearchRule(GetProgramFilesFolder() + @"\NVIDIA Corporation\Installer2", "*", true),
            new SearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NVIDIA Corporation\Netservice\", "*.exe", true),
        };
    }
}
