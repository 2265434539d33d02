/*
 * Estimates registry junk by running a set of search rules and counting the registry entries that
 * meet each rule's criterion. CalculateJunk drives the run. For every rule, Scan picks the root
 * hive and expands each '*' in the key path into real subkey names. It hands every fully expanded
 * path to CheckRule, which tests the selected values and raises both the shared issue total and
 * the rule's own counters. The root key and the issue total are fields shared by these methods, so
 * they hold meaning only during one CalculateJunk call, and a busy flag turns away a nested call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    /// <summary>
    /// Represents a scanner for scanning Registry items
    /// </summary>
	public class RegistryScanner : ScannerBase
	{
		/// <summary>
		/// Running total of matches across all rules in the current run; it is reset at the start
		/// of CalculateJunk and copied to the caller only on success.
		/// </summary>
		private long _numberOfIssues;
		/// <summary>
		/// Hive root for the rule being scanned; Scan(rule) sets it, and the recursive Scan and
		/// CheckRule read it, so it must be set before either of them runs.
		/// </summary>
		private RegistryKey _rootKey;
		/// <summary>
		/// Turns away a call to CalculateJunk while one is in progress; it is cleared on both the
		/// success path and the error path.
		/// </summary>
		private bool _busy;

        /// <summary>
        /// Gets the number of issues estimated to be found
        /// </summary>
		public bool CalculateJunk(ref long numberOfIssues)
		{
			// A rejected call returns false and leaves the caller's numberOfIssues untouched.
			if (_busy)
				return false;
			
			_numberOfIssues = 0;

		    // This return happens before _busy is set, so a missing rule set leaves the scanner
		    // usable for a later call.
		    if (RegistryDefinitions.Rules == null)
                return false;

			_busy = true;

		    foreach (var rule in RegistryDefinitions.Rules)
			{
			    // The first rule that throws ends the whole run, for example through an
			    // unsupported hive, an unknown criterion or a registry access error. Later rules
			    // are not scanned and the caller's count is not written.
			    try
			    {
			        // scan all
			        Scan(rule);
			        WriteLog(string.Format("Registry rule {0} check-match count: {1} - {2}", rule.Index, rule.CheckCount, rule.MatchCount));
			    }
			    catch (Exception exception)
			    {
			        WriteLog("Calculate Registry issues error: " + exception.Message, true);
			        _busy = false;
					return false;
			    }
			}

			_busy = false;
			// The caller's variable is written only here, so it keeps its old value on every false
			// return.
			numberOfIssues = _numberOfIssues;
			return true;
		}

        /// <summary>
        /// Maps the hive enum to the matching predefined root key. Any other hive throws, and
        /// CalculateJunk then logs the error and returns false.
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
            }

            throw new Exception("Not supported root key");   
        }

        /// <summary>
        /// Scans a path to the rootkey and its subtree for matches to rule definitions
        /// see <see cref="Dalrotia.Optimizer.Analyzer.Scanners.RegistryDefinitions.Rules"/>
        /// </summary>
        /// <param name="rule">The scan rule that needs to be checked</param>
        private void Scan(RegistrySearchRule rule)
        {
            // The counters are per rule and are reset here, so the figures CalculateJunk logs
            // cover only this rule's latest scan.
            rule.CheckCount = 0;
            rule.MatchCount = 0;

            _rootKey = RegistryHiveToRootKey(rule.HKey);

			// Only the first wildcard is found here; later ones are handled as the recursive Scan
			// replaces one '*' at a time.
			int pos = rule.Path.IndexOf('*');

			if (pos < 0)
			{
				CheckRule(rule.Path, rule);
				return;
			}

            // we have a wildcard in path: scan all subkeys on wildcard level.
            Scan(rule.Path, pos, rule);
        }

        /// <summary>
        /// Scans the registry recursively at a particular location specified by a wildcard
        /// </summary>
        /// <param name="path">The location to scan</param>
        /// <param name="wildcardPos">If the path contains wildcards, this is the position of the wildcard. -1 otherwise.</param>
        /// <param name="rule">The scan rule that needs to be checked</param>
		private void Scan(string path, int wildcardPos, RegistrySearchRule rule)
		{
		    string[] subKeys;
			string parentKeyPath;
			// The parent path stops one character before the '*', which drops the separator. For
			// 'Software\*\Run' the '*' is at 9, so the parent is 'Software'. A '*' at position 0
			// enumerates the hive root itself.
			if (wildcardPos > 0)
			{
				parentKeyPath = path.Substring(0, wildcardPos - 1);
                using (var parentKey = _rootKey.OpenSubKey(parentKeyPath))
                {
                    // A missing parent key means nothing under this wildcard can match, so the
                    // branch is skipped without counting a check.
                    if (parentKey == null)
                        return;
                    subKeys = parentKey.GetSubKeyNames();
                }
			}
			else
			{
                subKeys = _rootKey.GetSubKeyNames();
			}

            // Each subkey name replaces only the first '*' in the path. 'Software\*\Run' with
            // subkey 'Foo' becomes 'Software\Foo\Run', which is checked directly; a path that
            // still holds a '*' recurses one level deeper.
            foreach (var subKey in subKeys)
			{
                var regEx = new Regex(Regex.Escape("*"));
                var pathToAppend = regEx.Replace(path, subKey, 1);
				var pos = pathToAppend.IndexOf('*');
				if (pos < 0)
				{
                    CheckRule(pathToAppend, rule); // no wildcard anymore in path: check rule
				}
				else
				{
                    Scan(pathToAppend, pos, rule); // found another wildcard in path: recall itself
				}
			}
            return;
        }

        /// <summary>
        /// Check a path to see if there are any values that satisfy the rule definitions
        /// </summary>
        /// <param name="path">The location to check</param>
        /// <param name="rule">The scan rule that needs to be checked</param>
        private void CheckRule(string path, RegistrySearchRule rule)
		{
			string value;
			
            // A path that does not exist is skipped before CheckCount changes, so CheckCount
            // counts the value names tested, not the paths visited.
            using (var key = _rootKey.OpenSubKey(path))
            {
                if (key == null)
                    return;

                // A ValueName of '*' tests every value the key holds, so a key with no values
                // gives no checks and no matches, even for EmptyKey. Any other name is tested even
                // if the key lacks that value.
                var expressions = rule.ValueName == "*" ? key.GetValueNames().ToList() : new List<string>() { rule.ValueName };

                foreach (var valueName in expressions)
                {

                    rule.CheckCount++;

                    value = "";
                    switch (rule.Criterion)
                    {

                        // This test runs once per value name in the list. With ValueName '*', a
                        // key holding three values and no subkeys adds three issues.
                        case RegistryCheckCriterion.EmptyKey:
                            if (key.SubKeyCount == 0)
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }
                            break;

                        case RegistryCheckCriterion.EmptyValue:

                            // A value that is missing or not a string is skipped; the remaining
                            // value names of this key are still checked.
                            if (!RegistryGetStringValue(key, valueName, ref value))
                                continue;

                            if (value.Length == 0)
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }
                            break;

                        // The string data is treated as a path; it matches only when neither a
                        // file nor a folder exists there.
                        case RegistryCheckCriterion.NotCheckValueLocalFileExists:

                            if (!RegistryGetStringValue(key, valueName, ref value))
                                continue;
                            
                            if (!File.Exists(value) && !Directory.Exists(value) )
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }
                            break;

                        // The value's name, not its data, is the path that gets tested.
                        case RegistryCheckCriterion.NotCheckNameLocalFileExists:

                            if (!File.Exists(valueName) && !Directory.Exists(valueName))
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }
                            break;

                        // Unlike the earlier cases, a missing or non-string value here stops
                        // checking the rest of this key's value names.
                        case RegistryCheckCriterion.NotCheckSourceFolder:

                            if (!RegistryGetStringValue(key, valueName, ref value))
                                return;

                            // The data is split on ';' and its third field must name an existing
                            // folder. 'a;b;C:\Src' passes only if C:\Src exists, while 'a;b'
                            // always matches.
                            var path_and_version = value.Split(';');
                            if (path_and_version.Length < 3 || !Directory.Exists(path_and_version[2]))
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }
                            break;

                        case RegistryCheckCriterion.NotCheckTypeIdValid:

                            if (!RegistryGetStringValue(key, valueName, ref value))
                                return;

                            // Matches when HKEY_CLASSES_ROOT\TypeLib has no key of this name or
                            // that key has no subkeys; the finally block releases the opened key
                            // in both outcomes.
                            var type_id = Registry.ClassesRoot.OpenSubKey(System.IO.Path.Combine("TypeLib", value)); // TypeId value is e.g. '{00000205-0000-0010-8000-00AA006D2EA4}'

                            try
                            {
                                if (type_id == null || type_id.SubKeyCount == 0)
                                {
                                    _numberOfIssues++;
                                    rule.MatchCount++;
                                }
                            }
                            finally
                            {
                                if (type_id != null)
                                    type_id.Dispose();
                            }

                            break;

                        case RegistryCheckCriterion.NotCheckAppIdExists:

                            if (!RegistryGetStringValue(key, valueName, ref value))
                                return;

                            // Five places where an AppID key may be registered; CheckRegPathValid
                            // checks the HKEY_USERS entry under each user profile.
                            var paths = new List<Tuple<RegistryHive, string>>()
                            {
                                new Tuple<RegistryHive, string>(RegistryHive.ClassesRoot, Path.Combine("AppID", value)),
                                new Tuple<RegistryHive, string>(RegistryHive.LocalMachine, Path.Combine(@"SOFTWARE\Classes\AppID", value)),
                                new Tuple<RegistryHive, string>(RegistryHive.ClassesRoot, Path.Combine(@"Wow6432Node\AppID", value)),
                                new Tuple<RegistryHive, string>(RegistryHive.LocalMachine, Path.Combine(@"SOFTWARE\Wow6432Node\Classes\AppID", value)),
                                new Tuple<RegistryHive, string>(RegistryHive.Users, Path.Combine(@"SOFTWARE\Classes\AppID", value))
                            };
                            // An empty value matches without any lookup because || short-circuits.
                            // Otherwise Any stops at the first location that exists, and only a
                            // value found nowhere counts as an issue.
                            if (value.Length == 0 || !paths.Any(item => CheckRegPathValid(item.Item1, item.Item2)))
                            {
                                _numberOfIssues++;
                                rule.MatchCount++;
                            }

                            break;

                        default:
                            // An unknown criterion throws after CheckCount has been raised, and
                            // CalculateJunk then ends the run.
                            throw new ArgumentOutOfRangeException();
                    }

                }
            }
        }

		private bool CheckRegPathValid(RegistryHive hKey, string path)
		{
			// HKEY_USERS holds one subkey per loaded profile, so the path is tried under each of
			// them and any hit counts as existing.
			if (hKey == RegistryHive.Users)
			{
				//key HKEY_USERS can't find by local machine
				//need to search in all user profile
				var subKeys = Registry.Users.GetSubKeyNames();

                return subKeys.Any(subKey => RegistryKeyExists(Registry.Users, Path.Combine(subKey, path)));
            }

		    // Every other hive is opened through the 64-bit registry view.
		    var baseKey = RegistryKey.OpenBaseKey(hKey, RegistryView.Registry64);
		    return RegistryKeyExists(baseKey, path);
		}

        private bool RegistryKeyExists(RegistryKey rootKey, string path)
        {
            using (var key = rootKey.OpenSubKey(path))
            {
                return key != null;
            }
        }

        private bool RegistryGetStringValue(RegistryKey key, string valueName, ref string value)
        {
            // GetValue returns null for a missing value, and non-string data such as numbers or
            // string arrays also fails the type test. Callers get false in both cases, and the ref
            // value stays unchanged.
            var s = key.GetValue(valueName);
            if (!(s is string)) // not a string value
                return false;
            value = (string)s;
            return true;
		}
    }
}
