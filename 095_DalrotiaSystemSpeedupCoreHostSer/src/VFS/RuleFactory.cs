/*
 * Builds IRule objects from semicolon-separated rule lines that have at least 25 columns. Create
 * drops disabled lines and hands "Extension" rules to a callback instead of returning them. For
 * other rules it expands the location cells through the user-mode helper (environment variables,
 * per-drive and per-user placeholders, shell folder tokens) and resolves wildcard path segments
 * against the file system. It keeps only locations that exist. InitSession must run first, because
 * ExpandRuleLocation blocks until the helper's session-ready event has fired.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Microsoft.Practices.Unity;
using ServiceStack.Text;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.VFS
{
    public class RuleFactory : IRuleFactory
    {
        /// <summary>
        /// Shared counter. Interlocked.Increment from -1 makes the first rule id 0.
        /// </summary>
        protected int Id = -1;
        /// <summary>
        /// Per the examples in ExpandRuleLocation, Special1 recognises tokens like
        /// &lt;1|\Recent\*.lnk&gt; and Special2 tokens like &lt;26{\*}*&gt;. The match decides
        /// whether '|' or '{' ends the numeric folder id.
        /// </summary>
        protected static Regex Special1 = RegexHelper.WildcardToRegex("<*|*>*");
        protected static Regex Special2 = RegexHelper.WildcardToRegex("<*{*}>*");

        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        [Dependency]
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }

        private int _sessionId;
        /// <summary>
        /// Only ever Set, never reset. After the first ready signal, every later expansion passes
        /// without waiting.
        /// </summary>
        private readonly ManualResetEvent _umhReady = new ManualResetEvent(false);

        /// <summary>
        /// The ready handler is attached before SessionId is assigned, so the event is already
        /// hooked if the assignment raises it.
        /// </summary>
        public void InitSession(int sessionId)
        {
            UserModeHelperBackend.OnSessionReady += delegate(int id)
            {
                _umhReady.Set();
            };
            UserModeHelperBackend.SessionId = sessionId;
            _sessionId = sessionId;
        }

        public IRule Create(string line, Action<string, IRule> onGlobalExtensionRule)
        {
            try
            {
                // The id is used up even when the line is later rejected, so ids can have gaps.
                var id = Interlocked.Increment(ref Id);

                // Columns used: 1 category, 2 subcategory, 8 app title, 9 disabled, 10 checked, 13
                // warning, 14 rule type, 15 locations, 16 recursive, 17 include names, 18 options,
                // 19 excluded locations, 20 excluded names, 21 attributes, 22 to 24 accessed,
                // modified and created age in minutes.
                var values = line.Split(';');

                // not enough columns
                // 25 instead of 15 now
                if (values.Length < 25)
                    return null;

                //disabled rules
                if (string.Equals(values[9], "Y", StringComparison.OrdinalIgnoreCase))
                    return null;

                // Include and exclude cells become lists of lowercase wildcards, which are then
                // compiled to regexes.
                var include = SplitRuleCell(values[17].ToLower());
                var exclude = SplitRuleCell(values[20].ToLower());

                //global extension rule
                if (string.Compare(values[14], "Extension", true, CultureInfo.InvariantCulture) == 0)
                {
                    // The callback gets the raw include cell as its key. After this branch,
                    // execution falls through to the final return, so Create returns null for
                    // extension rules.
                    onGlobalExtensionRule(values[17],  
                        new Rule
                        {
                            Line = line,
                            Id = id,
                            NamePatterns = include.Select(RegexHelper.WildcardToRegex).ToList(),
                            NameExclusionPatterns = exclude.Select(RegexHelper.WildcardToRegex).ToList(),
                            Attributes = ParseAttribute(SplitRuleCell(values[21].ToLower())),
                            AccessedDate = ParseTime(values[22].ToLower()),
                            ModifiedDate = ParseTime(values[23].ToLower()),
                            CreationDate = ParseTime(values[24].ToLower()),
                            Checked = string.Equals(values[10], "Y", StringComparison.OrdinalIgnoreCase),
                            Category = values[1],
                            SubCategory = values[2],
                            Warning = values[13],
                            SessionId = _sessionId
                        });
                }
                else
                {
                    // One location entry can expand into several paths. Each path is split into
                    // segments at backslashes, with quotes stripped and blank segments dropped.
                    var locations = SplitRuleCell(values[15].ToLower()).SelectMany(ExpandRuleLocation).ToList();
                    var ruleRawLocation = locations.Select(l => l.Split('\\').Select(s => s.Replace("\"", "")).Where(s => !string.IsNullOrWhiteSpace(s)));
                    var exclusionlocations = SplitRuleCell(values[19].ToLower()).SelectMany(ExpandRuleLocation).ToList();
                    var ruleRawExcludeLocation = exclusionlocations.Select(l => l.Split('\\').Select(s => s.Replace("\"", "")).Where(s => !string.IsNullOrWhiteSpace(s)));
                    // GetExistingLocations is a lazy iterator. It is enumerated for Locations and
                    // again for LocationPatterns, and each pass repeats the wildcard listing and
                    // existence checks.
                    ruleRawLocation = GetExistingLocations(ruleRawLocation);
                    locations = ruleRawLocation.Select(p => p.Join("\\")).ToList();
                    // A rule none of whose locations exist is dropped.
                    if (!locations.Any()) 
                        return null;

                    // Option flags: "isfolder" and "isempty" each set their own filter; an
                    // invalid-shortcut filter needs both "shortcut" and "targetmissing".
                    var options = SplitRuleCell(values[18].ToLower());
                    var rule = new Rule
                    {
                        Line = line,
                        Id = id,
                        Recursive = string.Equals(values[16], "Y", StringComparison.OrdinalIgnoreCase),
                        Locations = locations,
                        LocationPatterns = ruleRawLocation.Select(s => s.Select(RegexHelper.WildcardToRegex).ToArray()).ToList(),
                        LocationExclusionPatterns = ruleRawExcludeLocation.Select(s => s.Select(RegexHelper.WildcardToRegex).ToArray()).ToList(),
                        NamePatterns = include.Select(RegexHelper.WildcardToRegex).ToList(),
                        NameExclusionPatterns = exclude.Select(RegexHelper.WildcardToRegex).ToList(),
                        OnlyFolder = options.Contains("isfolder"),
                        OnlyEmpty = options.Contains("isempty"),
                        OnlyInvalidShortcut = (options.Contains("shortcut") && options.Contains("targetmissing")),
                        Attributes = ParseAttribute(SplitRuleCell(values[21].ToLower())),
                        AccessedDate = ParseTime(values[22].ToLower()),
                        ModifiedDate = ParseTime(values[23].ToLower()),
                        CreationDate = ParseTime(values[24].ToLower()),
                        Category = values[1],
                        SubCategory = values[2],
                        AppTitle = values[8],
                        Warning = values[13],
                        Checked = string.Equals(values[10], "Y", StringComparison.OrdinalIgnoreCase),
                        SessionId = _sessionId,
                    };
                    return rule;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a failing cast or expansion, is logged with the full
                // line, and the rule is skipped with null.
                Dalrotia.Optimizer.Common.Tools.Log.Error(Log.Module(Log.LogModules.FileSystem), string.Format("loading rule failed: {0}, {1}", line, e));
            }
            return null;
        }

        /// <summary>
        /// Yields each wildcard-resolved location that exists as a directory or file. If resolving
        /// throws, the unresolved location is checked as it stands.
        /// </summary>
        private IEnumerable<IEnumerable<string>> GetExistingLocations(IEnumerable<IEnumerable<string>> locations)
        {
            foreach (var location in locations)
            {
                IEnumerable<IEnumerable<string>> replacedLocations;
                try
                {
                    replacedLocations = ReplaceWildcardsInLocation(location);
                }
                catch (Exception e)
                {
                    replacedLocations = new List<IEnumerable<string>>
                    {
                        location
                    };
                    Dalrotia.Optimizer.Common.Tools.Log.Error(Log.Module(Log.LogModules.FileSystem), "Could not check rule location: " + e.Message);
                }
                foreach (var replacedLocation in replacedLocations)
                {
                    var locationString = replacedLocation.Join("\\");
                    if (FileSystemBackend.DirectoryExists(locationString) || FileSystemBackend.FileExistsEnv(locationString, false))
                        yield return replacedLocation;   
                }
            }
        }

        /// <summary>
        /// Copies literal segments until the first segment containing '*'. It lists the matching
        /// subdirectories under the prefix so far and recurses once per match with that segment
        /// replaced, so later wildcards are resolved too. Example: [c:, data, *, logs] with
        /// subfolders a and b gives [c:, data, a, logs] and [c:, data, b, logs]. A missing prefix
        /// gives no results, and a listing error returns the parts unresolved.
        /// </summary>
        private IEnumerable<IEnumerable<string>> ReplaceWildcardsInLocation(IEnumerable<string> locationParts)
        {
            var actualLocationParts = new List<string>();
            var locationIndex = 0;
            foreach (var _locationPart in locationParts)
            {
                //wildcard
                if (_locationPart.Contains("*"))
                {
                    if (!FileSystemBackend.DirectoryExists(actualLocationParts.Join("\\")))
                        return new List<IEnumerable<string>>();

                    int directoryDepth = 1;
                    var locationPart = _locationPart;
                    // user profile hack (for reinstall error cleaning rule)
                    if (locationPart.StartsWith("<*:") && locationPart.EndsWith(">"))
                    {
                        var pb = locationPart.Substring(3, locationPart.Length - 4);
                        // A non-numeric N leaves directoryDepth at 0, so the token then matches 0
                        // or 1 level.
                        int.TryParse(pb, out directoryDepth);
                        locationPart = "*";
                    }


                    IEnumerable<string> directories;
                    try
                    {
                        directories = FileSystemBackend.GetDirectories(actualLocationParts.Join("\\"), locationPart);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Log.Verbose(Log.Module(Log.LogModules.FileSystem), "Cannot check if rule location with matching name exists: " + e.Message);
                        return new List<IEnumerable<string>> { locationParts };
                    }
                    catch (Exception e)
                    {
                        Log.Error(Log.Module(Log.LogModules.FileSystem), "Cannot check if rule location with matching name exists: " + e.Message);
                        return new List<IEnumerable<string>> { locationParts };
                    }
                    var ret = new List<IEnumerable<string>>();
                    foreach (var foundDirectory in directories)
                    {
                        // Keeps only the last path component, whether the backend returns names or
                        // full paths.
                        var subDirectory = foundDirectory.Contains('\\') ? foundDirectory.Substring(foundDirectory.LastIndexOf('\\') + 1, foundDirectory.Length - (foundDirectory.LastIndexOf('\\') + 1)) : foundDirectory;
                        var newLocationParts = new List<string>();
                        newLocationParts.AddRange(actualLocationParts);
                        newLocationParts.Add(subDirectory);
                        if (directoryDepth > 1)
                        {
                            newLocationParts.Add(string.Format("<*:{0}>", directoryDepth - 1));
                        }
                        newLocationParts.AddRange(locationParts.Skip(locationIndex + 1));
                        ret.AddRange(ReplaceWildcardsInLocation(newLocationParts));
                    }
                    // user profile hack (for reinstall error cleaning rule)
                    if (_locationPart.StartsWith("<*:") && _locationPart.EndsWith(">"))
                    {
                        actualLocationParts.AddRange(locationParts.Skip(locationIndex + 1));
                        ret.AddRange(ReplaceWildcardsInLocation(actualLocationParts));
                    }
                    return ret;
                }

                actualLocationParts.Add(_locationPart);
                locationIndex++;
            }

            return new List<IEnumerable<string>> { actualLocationParts };
        }
        /// <summary>
        /// Parses a cell number, which describes a time difference from the current DateTime in minutes.
        /// </summary>
        /// <param name="cell">The cell value</param>
        /// <returns>Returns the point in time in ticks that lies the given number of minutes before now. The value is 0 when the cell is empty or not a number.</returns>
        private static long ParseTime(string cell)
        {
            long value = 0;
            // Ticks are 100 ns, so one minute is 60 * 1000 * 10000 = 600,000,000 ticks, and a cell
            // of 60 moves the time back 36,000,000,000 ticks.
            if (string.IsNullOrWhiteSpace(cell) || !long.TryParse(cell, out value))
                return 0;
            else
                return DateTime.Now.Ticks - (value * 60 * 1000 * 10000);
        }
        /// <summary>
        /// Parses a list of attribute strings into a single FileAttributes value.
        /// </summary>
        /// <param name="cellContent">A list of attribute strings as they are written in the rule file: readonly, system, hidden</param>
        /// <returns>
        /// A FileAttributes value representing the requested file attributes, or 0 if none of them is specified.
        /// </returns>
        private static System.IO.FileAttributes ParseAttribute(List<string> cellContent)
        {
            FileAttributes attrib = (FileAttributes)0;
            if (cellContent.Contains("hidden"))
                attrib |= System.IO.FileAttributes.Hidden;
            if (cellContent.Contains("system"))
                attrib |= System.IO.FileAttributes.System;
            if (cellContent.Contains("readonly"))
                attrib |= System.IO.FileAttributes.ReadOnly;

            return attrib;
        }

        /// <summary>
        /// Splits at commas, strips quotes, lowercases and drops blank entries; an empty cell gives
        /// an empty list. Entries are not trimmed, so a space after a comma stays in the entry.
        /// </summary>
        private static List<string> SplitRuleCell(string ruleCell)
        {
            return ruleCell.Split(',').Select(s => s.Replace("\"", "").ToLower()).Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
        }

        /// <summary>
        /// Blocks until the helper session is ready. The placeholders are tested in a fixed order,
        /// and the first one found decides the whole expansion.
        /// </summary>
        private List<string> ExpandRuleLocation(string path)
        {
            _umhReady.WaitOne();
            var expandedLocation = new List<string>();
            // replace variables such as "%appdata%"
            path = UserModeHelperBackend.ExpandEnvironmentVariables(path.Trim(' ')); // expand sessionled environment variables

            if (path.Contains("%recyclebin_all_drives%"))
            {
                // Gives three recycle-bin folder names on each ready fixed or removable drive, for
                // example six paths for two drives.
                expandedLocation.AddRange((from d in DriveInfo.GetDrives() where (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable) && d.IsReady from r in new[] { "$recycle.bin", "recycled", "recycler" } select path.Replace("%recyclebin_all_drives%", Path.Combine(d.RootDirectory.Name + r))));
                return expandedLocation;
            }
            if (path.Contains("%on_all_drives%"))
            {
                expandedLocation.AddRange((from d in DriveInfo.GetDrives() where (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable) && d.IsReady select path.Replace("%on_all_drives%", d.RootDirectory.Name)));
                return expandedLocation;
            }
            if (path.Contains("%all_programfiles%"))
            {
                expandedLocation.Add(UserModeHelperBackend.ExpandEnvironmentVariables(path.Replace("%all_programfiles%", "%ProgramFiles%")));
                if (Environment.Is64BitOperatingSystem)
                    expandedLocation.Add(UserModeHelperBackend.ExpandEnvironmentVariables(path.Replace("%all_programfiles%", "%ProgramW6432%")));
                return expandedLocation;
            }
            if (path.Contains("%all_commonprogramfiles%"))
            {
                expandedLocation.Add(UserModeHelperBackend.ExpandEnvironmentVariables(path.Replace("%all_commonprogramfiles%", "%CommonProgramFiles%")));
                if (Environment.Is64BitOperatingSystem)
                    expandedLocation.Add(UserModeHelperBackend.ExpandEnvironmentVariables(path.Replace("%all_commonprogramfiles%", "%CommonProgramW6432%")));
                return expandedLocation;
            }
            if (path.Contains("%for_all_users%"))
            {
                // Expands to every directory beside the session user's profile folder, one path
                // per directory in the profile's parent.
                expandedLocation.AddRange((from d in new DirectoryInfo(UserModeHelperBackend.ExpandEnvironmentVariables("%USERPROFILE%")).Parent.EnumerateDirectories() select path.Replace("%for_all_users%", d.FullName)));
                return expandedLocation;
            }
            if (path.Contains("$userprofile"))
            {
                expandedLocation.AddRange((from d in new DirectoryInfo(UserModeHelperBackend.ExpandEnvironmentVariables("%USERPROFILE%")).Parent.EnumerateDirectories() select path.Replace("$userprofile", d.FullName)));
                return expandedLocation;
            }
            if (path.Contains("$localappdata"))
            {
                // Uses every directory in the parent of the session's local application data
                // folder.
                expandedLocation.AddRange((from d in new DirectoryInfo(UserModeHelperBackend.ExpandEnvironmentVariables("%localappdata%")).Parent.EnumerateDirectories() select path.Replace("$localappdata", d.FullName)));
                return expandedLocation;
            }
            if (path.Contains("%commonappdata%"))
            {
                // Uses every directory in the parent of the session's roaming application data
                // folder, not a machine-wide folder.
                expandedLocation.AddRange((from d in new DirectoryInfo(UserModeHelperBackend.ExpandEnvironmentVariables("%appdata%")).Parent.EnumerateDirectories() select path.Replace("%commonappdata%", d.FullName)));
                return expandedLocation;
            }
            if (path.Contains("%user%"))
            {
                expandedLocation.Add(path.Replace("%user%", UserModeHelperBackend.GetUserName()));
                return expandedLocation;
            }
            if (path.Contains("%rootdir%"))
            {
                expandedLocation.Add(path.Replace("%rootdir%", UserModeHelperBackend.ExpandEnvironmentVariables("%SystemRoot%")));
                return expandedLocation;
            }
            // A leading token up to the first '>' is replaced by the special-folder path for its
            // number. If the token matches neither pattern, nothing is added and the location
            // yields no paths.
            if (path.StartsWith("<"))
            {
                var value = path.Substring(0, path.IndexOf('>') + 1);

                var shVar = -1;

                if (Special1.IsMatch(path)) //<1|\Recent\*.lnk> 
                    shVar = Convert.ToInt32(value.Substring(1, value.IndexOf('|') - 1));
                else if (Special2.IsMatch(path)) //<26{\*}*>
                    shVar = Convert.ToInt32(value.Substring(1, value.IndexOf('{') - 1));

                if (shVar >= 0)
                {
                    var shVarValue = UserModeHelperBackend.GetShlVar((Environment.SpecialFolder)shVar);
                    path = path.Replace(value, shVarValue);
                    expandedLocation.Add(path);
                }
            }
            else
            {
                // Other paths are expanded with this process's environment. A path that still
                // holds '%' is logged and dropped.
                path = Environment.ExpandEnvironmentVariables(path);
                if (path.Contains('%'))
                    Log.Error(Log.Module(Log.LogModules.Generic), "Cannot expand rule location for " + path);
                else     
                    expandedLocation.Add(path);
            }
            return expandedLocation;
        }
    }
}
