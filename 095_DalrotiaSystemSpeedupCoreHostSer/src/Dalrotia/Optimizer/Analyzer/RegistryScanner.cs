/*
 * Counts registry problems by running each rule from RegistryDefinitions.Rules against one hive.
 * For each rule, Scan sets the shared _rootKey, expands every '*' segment in the rule's key path
 * into each existing subkey name, and hands each resulting path to CheckRule. CheckRule tests the
 * rule's named value, or every value for "*", against the rule's criterion. Each hit raises both
 * the scanner-wide issue count and the rule's MatchCount, while CheckRule counts every value it
 * visits in CheckCount. CalculateJunk drives the rules one after another and returns the total
 * through its ref parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Analyzer
{
    /// <summary>
    /// Selects the test that CheckRule applies to each value of a matched key.
    /// </summary>
    public enum RegistryCheckCriterion
    {
        /// <summary>
        /// Matches when the key has no subkeys; it is tested once per value name visited.
        /// </summary>
        EmptyKey,
        EmptyValue,
        /// <summary>
        /// Matches when the value's string data is neither an existing file nor an existing
        /// directory.
        /// </summary>
        NotCheckValueLocalFileExists,
        /// <summary>
        /// Matches when the value's name, taken as a path, is neither an existing file nor an
        /// existing directory.
        /// </summary>
        NotCheckNameLocalFileExists,
        /// <summary>
        /// Matches when the third ';'-separated field of the string data is not an existing
        /// directory.
        /// </summary>
        NotCheckSourceFolder,
        /// <summary>
        /// Matches when the string data does not name a TypeLib key under HKEY_CLASSES_ROOT that
        /// has subkeys.
        /// </summary>
        NotCheckTypeIdValid,
        /// <summary>
        /// Matches when the string data is empty or is found as an AppID key in none of five
        /// locations.
        /// </summary>
        NotCheckAppIdExists
    }
}

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    public class RegistryScanner : ScannerBase, IRegistryScanner
    {
        #region Private members

        /// <summary>
        /// Running total for the current CalculateJunk call, incremented by CheckRule on each
        /// match.
        /// </summary>
        private long _numberOfIssues;
        /// <summary>
        /// Re-entry guard: while set, CalculateJunk refuses to start.
        /// </summary>
        private bool _busy;

        /// <summary>
        /// Root of the rule being scanned, set by Scan(rule) and read by the recursive Scan and by
        /// CheckRule, so rules must be processed one at a time.
        /// </summary>
        private RegistryKey _rootKey;
        #endregion
        #region Public methods

        /// <summary>
        /// Returns false and leaves numberOfIssues untouched if a run is already in progress, if no
        /// rules are defined, or if any rule throws. An exception in one rule ends the whole run,
        /// so later rules are not scanned. On success the ref parameter receives the sum of matches
        /// over all rules.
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

            // Set only after the null check, and cleared again on both exit paths below, so a
            // failed run does not leave the scanner refusing later calls.
            _busy = true;

            foreach (var item in RegistryDefinitions.Rules)
            {
                try
                {
                    Scan(item);
                    WriteLog($"Registry rule {item.Index} check-match count: {item.CheckCount} - {item.MatchCount}", false);
                }
                catch (Exception ex)
                {
                    WriteLog($"Calculate Registry issues error: {ex.Message}", true);
                    _busy = false;
                    return false;
                }
            }

            _busy = false;

            numberOfIssues = _numberOfIssues;
            return true;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Maps a rule's hive to the matching static Registry root. Any other hive, such as
        /// PerformanceData, throws; CalculateJunk catches that and turns it into a failed run.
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
        /// Resets the rule's counters and selects its root key. A path without '*' is checked
        /// directly; otherwise the wildcard walk starts. Example: in "Software\Classes\*\shell" the
        /// '*' is at index 17.
        /// </summary>
        private void Scan(RegistrySearchRule rule)
        {
            rule.CheckCount = 0;
            rule.MatchCount = 0;

            _rootKey = RegistryHiveToRootKey(rule.HKey);

            var asterixPos = rule.Path.IndexOf('*');
            if (asterixPos < 0)
            {
                CheckRule(rule.Path, rule);
                return;
            }

            Scan(rule.Path, asterixPos, rule);
        }

        /// <summary>
        /// Replaces the first '*' with each subkey name found under the key just before it. The
        /// finished path is checked, or the method recurses on the next '*'. Example:
        /// "Software\*\Run" with asterixPos 9 opens "Software". A subkey "Vendor" then yields
        /// "Software\Vendor\Run", which goes to CheckRule.
        /// </summary>
        private void Scan(string path, int asterixPos, RegistrySearchRule rule)
        {
            string[] sks;
            if (asterixPos > 0)
            {
                // asterixPos - 1 drops the backslash before '*', so '*' is expected to fill a
                // whole segment. A missing parent key ends this branch without any checks.
                var key = path.Substring(0, asterixPos - 1);
                using (var k = _rootKey.OpenSubKey(key))
                {
                    if (k == null)
                    {
                        return;
                    }
                    sks = k.GetSubKeyNames();
                }
            }
            else
            {

                // A leading '*' stands for every top-level subkey of the hive.
                sks = _rootKey.GetSubKeyNames();
            }

            foreach (var sk in sks)
            {
                const char asterix = '*';

                // Regex.Replace with a count of 1 swaps only the first '*', which is the one at
                // asterixPos. Later wildcards stay in place for the recursive call.
                var findAnimal = new Regex(Regex.Escape(asterix.ToString()));
                var newKey = findAnimal.Replace(path, sk, 1);

                var asterixNewKeyPos = newKey.IndexOf('*');
                if (asterixNewKeyPos < 0)
                {
                    CheckRule(newKey, rule);
                    continue;
                }

                Scan(newKey, asterixNewKeyPos, rule);
            }
        }

        /// <summary>
        /// Opens the concrete key and runs the criterion on the single named value or, for
        /// ValueName "*", on every value name the key holds. A key that cannot be opened is skipped
        /// silently.
        /// </summary>
        private void CheckRule(string path, RegistrySearchRule rule)
        {
            using (var k = _rootKey.OpenSubKey(path))
            {
                if (k == null)
                {
                    return;
                }

                List<string> valueList;
                if (rule.ValueName != "*")
                {
                    valueList = new List<string> {rule.ValueName};
                }
                else
                {
                    valueList = k.GetValueNames().ToList();
                }
                foreach(var valueName in valueList)
                { 
                    // Counted before any test, so values later skipped for not holding a string
                    // still count as checked.
                    rule.CheckCount++;
                    // Keeps its empty start value unless RegistryGetStringValue succeeds.
                    string value = "";
                    switch (rule.Criterion)
                    {
                        case RegistryCheckCriterion.EmptyKey:
                            if (k.SubKeyCount == 0)
                            {
                                ++_numberOfIssues;
                                rule.MatchCount++;
                            }
                            break;
                        case RegistryCheckCriterion.EmptyValue:
                            if (!RegistryGetStringValue(k, valueName, ref value))
                            {
                                // A missing or non-string value is skipped; the remaining values
                                // of the key are still checked.
                                continue;
                            }

                            if (value.Length == 0)
                            {
                                ++_numberOfIssues;
                                rule.MatchCount++;
                            }
                            break;
                        case RegistryCheckCriterion.NotCheckValueLocalFileExists:
                            if (!RegistryGetStringValue(k, valueName, ref value))
                            {
                                continue;
                            }

                            if (!File.Exists(value) && !Directory.Exists(value))
                            {
                                ++_numberOfIssues;
                                rule.MatchCount++;
                            }
                            break;
                        case RegistryCheckCriterion.NotCheckNameLocalFileExists:
                            // Here the value's name, not its data, is the tested path, so no value
                            // data is read.
                            if (!File.Exists(valueName) && !Directory.Exists(valueName))
                            {
                                ++_numberOfIssues;
                                rule.MatchCount++;
                            }
                            break;
                        case RegistryCheckCriterion.NotCheckSourceFolder:
                            if (!RegistryGetStringValue(k, valueName, ref value))
                            {
                                return;
                            }

                            // Example: the data "x;y;C:\Src" splits into three parts, and args[2]
                            // is "C:\Src". Data with fewer than three parts counts as an issue
                            // without any disk check.
                            var args = value.Split(';');
                            if (args.Length < 3 || !Directory.Exists(args[2]))
                            {
                                ++_numberOfIssues;
                                rule.MatchCount++;
                            }
                            break;
                        case RegistryCheckCriterion.NotCheckTypeIdValid:
                            if (!RegistryGetStringValue(k, valueName, ref value))
                            {
                                return;
                            }

                            // Path.Combine joins with a backslash, giving TypeLib\<value> under
                            // HKEY_CLASSES_ROOT.
                            using (var t = Registry.ClassesRoot.OpenSubKey(Path.Combine("TypeLib", value)))
                            {
                                if (t == null || t.SubKeyCount == 0)
                                {
                                    ++_numberOfIssues;
                                    rule.MatchCount++;
                                }
                            }
                            break;
                        case RegistryCheckCriterion.NotCheckAppIdExists:
                            if (!RegistryGetStringValue(k, valueName, ref value))
                            {
                                return;
                            }

                            // Checks the merged classes view, the machine classes, their
                            // Wow6432Node counterparts, and the classes of each loaded user
                            // profile.
                            var regs = new List<Tuple<RegistryHive, string>>
                            {
                                new Tuple<RegistryHive, string>(RegistryHive.ClassesRoot, Path.Combine("AppID", value)),
                                new Tuple<RegistryHive, string>(RegistryHive.LocalMachine, Path.Combine(@"SOFTWARE\Classes\AppID", value)),
                                new Tuple<RegistryHive, string>(RegistryHive.ClassesRoot, Path.Combine(@"Wow6432Node\AppID", value)),
                                new Tuple<RegistryHive, string>(RegistryHive.LocalMachine, Path.Combine(@"SOFTWARE\Wow6432Node\Classes\AppID", value)),
                                new Tuple<RegistryHive, string>(RegistryHive.Users, Path.Combine(@"SOFTWARE\Classes\AppID", value))
                            };

                            // An empty value is an issue at once. Otherwise Any stops at the first
                            // location that exists.
                            if (value.Length == 0 || !regs.Any(item => CheckRegPathValid(item.Item1, item.Item2)))
                            {
                                ++_numberOfIssues;
                                rule.MatchCount++;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        /// <summary>
        /// For Users, the path is tried under each profile subkey, as in
        /// "&lt;profile&gt;\SOFTWARE\Classes\AppID\&lt;value&gt;". Other hives are opened in the
        /// 64-bit registry view.
        /// </summary>
        private bool CheckRegPathValid(RegistryHive hKey, string path)
        {
            if (hKey == RegistryHive.Users)
            {
                return Registry.Users.GetSubKeyNames().Any(subKey => RegistryKeyExists(Registry.Users, Path.Combine(subKey, path)));
            }

            var rootKey = RegistryKey.OpenBaseKey(hKey, RegistryView.Registry64);
            return RegistryKeyExists(rootKey, path);
        }

        private bool RegistryKeyExists(RegistryKey rootKey, string path)
        {
            using (var k = rootKey.OpenSubKey(path))
            {
                return k != null;
            }
        }

        /// <summary>
        /// Succeeds only when the value exists and holds a single string. A missing value (null
        /// from GetValue) and DWORD, binary or multi-string data all return false and leave value
        /// unchanged.
        /// </summary>
        private bool RegistryGetStringValue(RegistryKey key, string valueName, ref string value)
        {
            var defaultValue = key.GetValue(valueName);
            if (!(defaultValue is string))
            {
                return false;
            }

            value = (string)defaultValue;
            return true;
        }
        #endregion
    }
}
