/*
 * Scans registry locations listed in RegistryDefinitions.Rules and counts the entries that meet
 * each rule's criterion, such as empty keys, empty string values, or values that point at missing
 * files, folders, type libraries or AppIDs. CalculateJunk walks the rules in order. For each rule,
 * Scan stores the rule's root key in the shared _rootKey field, then either checks the path
 * directly or expands every '*' into each existing subkey name, recursing until no wildcard is
 * left. CheckRule tests the chosen value names and adds each match to both the scanner's running
 * total and the rule's own counters. Because _rootKey and the total live on the instance, one
 * instance runs one scan at a time, and _busy enforces this.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    public class RegistryScanner : ScannerBase
	{
	    /// <summary>
	    /// Running total for the current CalculateJunk call. It is zeroed at the start of each call
	    /// and handed to the caller only when every rule succeeds.
	    /// </summary>
	    private long _numberOfIssues;
	    /// <summary>
	    /// Set while the rules are being scanned. A call that arrives meanwhile returns false at
	    /// once and leaves the caller's count untouched.
	    /// </summary>
	    private bool _busy;

        /// <summary>
        /// Returns true and writes the total into numberOfIssues only after every rule scanned
        /// without an exception. On any false return, numberOfIssues keeps whatever value the
        /// caller passed in. Example: two rules matching 3 and 5 entries give numberOfIssues = 8.
        /// </summary>
        public bool CalculateJunk(ref long numberOfIssues)
        {
            if (_busy)
            {
                return false;
            }
            _numberOfIssues = 0;
            if (RegistryDefinitions.Rules == null)
            {
                return false;
            }
            // On an exception the flag is cleared before returning, so later calls can scan again.
            _busy = true;
            foreach (var rule in RegistryDefinitions.Rules)
            {
                try
                {
                    Scan(rule);
                    WriteLog(string.Format("Registry rule {0} check-match count: {1} - {2}", rule.Index, rule.CheckCount, rule.MatchCount), false);
                }
                catch (Exception e)
                {
                    // The first failing rule stops the loop, so later rules are never scanned and
                    // the partial total is discarded.
                    WriteLog("Calculate Registry issues error: " + e.Message, true);
                    _busy = false;
                    return false;
                }
            }
            _busy = false;
            numberOfIssues = _numberOfIssues;
            return true;
        }

        /// <summary>
        /// Maps a hive to its static root key. Any hive outside these five throws, and
        /// CalculateJunk catches that and turns it into a false result.
        /// </summary>
        private RegistryKey RegistryHiveToRootKey(RegistryHive hKey)
        {
            switch (hKey)
            {
                case RegistryHive.ClassesRoot:
                    return Registry.ClassesRoot;
                case RegistryHive.CurrentConfig:
                    return Registry.CurrentConfig;
                case RegistryHive.CurrentUser:
                    return Registry.CurrentUser;
                case RegistryHive.LocalMachine:
                    return Registry.LocalMachine;
                case RegistryHive.Users:
                    return Registry.Users;
                default:
                    throw new Exception("Not supported root key");
            }
        }

        /// <summary>
        /// Root key of the rule being scanned. Scan(rule) sets it, and the wildcard expansion and
        /// CheckRule read it, so those helpers depend on that assignment having happened first.
        /// </summary>
        private RegistryKey _rootKey;

        /// <summary>
        /// Resets the rule's counters so they reflect only this scan. A path without '*' is checked
        /// as it stands; otherwise expansion starts at the first wildcard.
        /// </summary>
        private void Scan(RegistrySearchRule rule)
        {
            rule.CheckCount = 0;
            rule.MatchCount = 0;
            _rootKey = RegistryHiveToRootKey(rule.HKey);
            var pos = rule.Path.IndexOf('*');
            if (pos < 0)
            {
                CheckRule(rule.Path, rule);
            }
            else
            {
                Scan(rule.Path, pos, rule);
            }
        }

        /// <summary>
        /// Expands the first '*' by listing the subkeys of the key just above it and substituting
        /// each name in turn. Example: Software\*\Run has '*' at index 9, so key Software is
        /// opened, and a subkey Foo yields Software\Foo\Run, which goes to CheckRule. A path with
        /// more wildcards recurses once per remaining '*'.
        /// </summary>
        private void Scan(string path, int asterixPos, RegistrySearchRule rule)
        {
            string[] subKeys;
            if (asterixPos > 0)
            {
                // The character before the wildcard is dropped along with it, so p is the parent
                // path without its trailing separator.
                var p = path.Substring(0, asterixPos - 1);
                using (var key = _rootKey.OpenSubKey(p))
                {
                    if (key == null)
                    {
                        return;
                    }
                    subKeys = key.GetSubKeyNames();
                }
            }
            else
            {
                // A wildcard at position 0 stands for every subkey directly under the root key.
                subKeys = _rootKey.GetSubKeyNames();
            }
            foreach (var subKeyName in subKeys)
            {
                // The escaped pattern matches a literal asterisk. The count of 1 passed to Replace
                // substitutes only the first one, leaving later wildcards for the recursive call.
                var regex = new Regex(Regex.Escape("*"));
                var subKeyPath = regex.Replace(path, subKeyName, 1);
                var subPos = subKeyPath.IndexOf('*');
                if (subPos < 0)
                {
                    CheckRule(subKeyPath, rule);
                }
                else
                {
                    Scan(subKeyPath, subPos, rule);
                }
            }
        }

        /// <summary>
        /// Applies the rule's criterion to one concrete key path. A path that doesn't open adds
        /// nothing, not even to CheckCount.
        /// </summary>
        private void CheckRule(string path, RegistrySearchRule rule)
        {
            using (var key = _rootKey.OpenSubKey(path))
            {
                if (key == null)
                {
                    return;
                }
                List<string> listOfValueNames;
                // A value name of '*' tests every value under the key, which is none if the key
                // holds no values; otherwise only the named value is tested.
                if (rule.ValueName == "*")
                {
                    listOfValueNames = key.GetValueNames().ToList();
                }
                else
                {
                    listOfValueNames = new List<string>
                    {
                        rule.ValueName
                    };
                }
                foreach (var valueName in listOfValueNames)
                {
                    // CheckCount grows once for each value name tried, including names whose value
                    // is skipped further down.
                    rule.CheckCount++;
                    var value = "";
                    switch (rule.Criterion)
                    {
                        case RegistryCheckCriterion.EmptyKey:
                            // This test ignores the value name, so with '*' it is evaluated, and
                            // can match, once per value under the key.
                            if (key.SubKeyCount == 0)
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }
                            break;
                        case RegistryCheckCriterion.EmptyValue:
                            // A value that is missing or not a string is skipped; the remaining
                            // value names are still tested.
                            if (!RegistryGetStringValue(key, valueName, ref value))
                            {
                                continue;
                            }
                            if (value.Length == 0)
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }
                            break;
                        case RegistryCheckCriterion.NotCheckValueLocalFileExists:
                            if (!RegistryGetStringValue(key, valueName, ref value))
                            {
                                continue;
                            }
                            if (!File.Exists(value) && !Directory.Exists(value))
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }
                            break;
                        case RegistryCheckCriterion.NotCheckNameLocalFileExists:
                            // Here the value's name, not its data, is treated as the path, and the
                            // data is never read.
                            if (!File.Exists(valueName) && !Directory.Exists(valueName))
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }
                            break;
                        case RegistryCheckCriterion.NotCheckSourceFolder:
                            // Unlike the cases above, a missing or non-string value ends CheckRule
                            // for this key, so later value names aren't tested.
                            if (!RegistryGetStringValue(key, valueName, ref value))
                            {
                                return;
                            }
                            // Example: data a;b;C:\Src splits into three parts and matches only if
                            // folder C:\Src doesn't exist. Data with fewer than three parts always
                            // matches.
                            var sourceData = value.Split(';');
                            if (sourceData.Length < 3 || !Directory.Exists(sourceData[2]))
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }
                            break;
                        case RegistryCheckCriterion.NotCheckTypeIdValid:
                            if (!RegistryGetStringValue(key, valueName, ref value))
                            {
                                return;
                            }
                            // Path.Combine joins with a backslash on Windows, giving
                            // TypeLib\<value> under the classes root. A key that is missing or has
                            // no subkeys counts as a match.
                            using (var typeKey = Registry.ClassesRoot.OpenSubKey(Path.Combine("TypeLib", value)))
                            {
                                if (typeKey == null || typeKey.SubKeyCount == 0)
                                {
                                    _numberOfIssues++;
                                    rule.MatchCount++;
                                }
                            }
                            break;
                        case RegistryCheckCriterion.NotCheckAppIdExists:
                            if (!RegistryGetStringValue(key, valueName, ref value))
                            {
                                return;
                            }
                            // Candidate AppID locations are the classes root, the machine's
                            // classes key, and the same relative path under every hive loaded in
                            // HKEY_USERS.
                            var rootPathList = new List<Tuple<RegistryHive, string>>
                            {
                                new Tuple<RegistryHive, string>(RegistryHive.ClassesRoot, Path.Combine("AppID", value)),
                                new Tuple<RegistryHive, string>(RegistryHive.LocalMachine, Path.Combine(@"SOFTWARE\Classes\AppID", value)),
                                new Tuple<RegistryHive, string>(RegistryHive.Users, Path.Combine(@"SOFTWARE\Classes\AppID", value))
                            };
                            // An empty value matches immediately, and the short-circuit skips the
                            // registry lookups. Otherwise the entry matches only when none of the
                            // candidate locations exists.
                            if (value.Length == 0
                                || !rootPathList.Any(item => CheckRegPathValid(item.Item1, item.Item2)))
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }
                            break;
                        default:
                            // An unknown criterion throws, which aborts the whole CalculateJunk
                            // run.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        /// <summary>
        /// For the users hive the path is tried under each direct subkey, and a single hit is
        /// enough. Other hives go through RegistryHiveToRootKey and a single lookup.
        /// </summary>
        private bool CheckRegPathValid(RegistryHive hKey, string path)
        {
            if (hKey == RegistryHive.Users)
            {
                return Registry.Users.GetSubKeyNames().Any(subKey =>
                    RegistryKeyExists(Registry.Users, Path.Combine(subKey, path)));
            }
            RegistryKey rootKey = RegistryHiveToRootKey(hKey);
            return RegistryKeyExists(rootKey, path);
        }

        private bool RegistryKeyExists(RegistryKey rootKey, string path)
        {
            using (var key = rootKey.OpenSubKey(path))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Succeeds only for data that GetValue returns as a string. A missing value comes back
        /// null and other types fail the cast; in both cases value is left unchanged.
        /// </summary>
        private bool RegistryGetStringValue(RegistryKey key, string valueName, ref string value)
        {
            var obj = key.GetValue(valueName);
            var s = obj as string;
            if (s == null)
            {
                return false;
            }
            value = s;
            return true;
        }
	}
}
