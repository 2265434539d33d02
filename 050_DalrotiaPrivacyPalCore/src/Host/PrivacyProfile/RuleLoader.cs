/*
 * Loads privacy-tuning rules from semicolon-separated lines and builds registry, service and
 * scheduler TuningData objects grouped by category. It then matches each rule part's values
 * against rows of the PrivacyProfiles table. UpdateForUser drives the sequence: it fetches the
 * lines from IPrivacyProfileBackend, ParseRules turns them into rules through MakeRule and
 * AddRuleParts, and UpdateInitialDB then stores or reads back each part's initial and custom
 * values. A line with a rule id starts a new rule, and the lines after it without an id add
 * further parts to that rule. The _tuning and _subCategories maps and StandardRulesCount are
 * rebuilt on each parse, and Container must be set before any of this runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.PrivacyProfile
{
    class RuleLoader
    {
        /// <summary>
        /// Rules per category. MakeRule creates each key together with the matching _subCategories
        /// entry, and ParseRules clears both maps together, so the two maps keep the same keys.
        /// </summary>
        private readonly Dictionary<Contracts.PrivacyProfileCategory, List<TuningData>>
            _tuning = new Dictionary<Contracts.PrivacyProfileCategory, List<TuningData>>();

        /// <summary>
        /// Distinct subcategory names per category, in the order they are first seen while parsing.
        /// </summary>
        private readonly Dictionary<Contracts.PrivacyProfileCategory, List<string>>
            _subCategories = new Dictionary<Contracts.PrivacyProfileCategory, List<string>>();

        /// <summary>
        /// SID of the user the rules were loaded for. It stays empty until the first UpdateForUser
        /// and is inserted into HKEY_USERS registry paths.
        /// </summary>
        private string _userSid = "";

        /// <summary>
        /// Accepts only major.minor with digits on both sides, such as 10.0. It checks both the
        /// running OS version and the versions written in rules.
        /// </summary>
        private readonly Regex _regex = new Regex("^[0-9]+\\.[0-9]+$");

        /// <summary>
        /// Must be set before UpdateForUser, because the backends, the database service and every
        /// TuningData resolve from it.
        /// </summary>
        public IUnityContainer Container { get; set; }
        /// <summary>
        /// Number of loaded rules enabled in the Standard level; it is reset to zero at the start
        /// of each parse.
        /// </summary>
        public int StandardRulesCount { get; private set; }

        public void UpdateForUser(string sid)
        {
            // The backend is resolved on every call, even when nothing gets reloaded.
            var stProfile = Container.Resolve<IPrivacyProfileBackend>();
            var newUser = !_userSid.Equals(sid);
            // Rules are reloaded when none are loaded yet or the SID differs. The same SID with
            // rules already loaded leaves everything as it is.
            if (!Any() || newUser)
            {
                // The SID is stored before parsing because AddRuleParts builds HKEY_USERS paths
                // from it.
                _userSid = sid;
                var lines = stProfile.LoadRules();
                ParseRules(lines);
                // Runs after parsing so that every rule part already has the Path and Name its
                // SubHash comes from, and the values to match against the table.
                UpdateInitialDB();
            }
        }

        public bool Any()
        {
            return _tuning.Any();
        }

        /// <summary>
        /// Recommended and Dettaglis have no list of their own and get the subcategories of every
        /// category concatenated, so a name used in two categories appears twice.
        /// </summary>
        public List<string> SubCategories(Contracts.PrivacyProfileCategory category)
        {
            var res = new List<string>();
            if (category != Contracts.PrivacyProfileCategory.Recommended && category != Contracts.PrivacyProfileCategory.Dettaglis)
            {
                if (_subCategories.ContainsKey(category))
                {
                    // Returns the stored list itself, not a copy, so a caller that changes it
                    // changes the loader's state.
                    res = _subCategories[category];
                }
            }
            else
            {
                res = _subCategories.SelectMany(t => t.Value).ToList();
            }
            
            return res;
        }

        /// <summary>
        /// Dettaglis, the default, flattens the rules of all categories into a new list. Any other
        /// category returns its stored list itself, or a new empty list if no rule has that
        /// category.
        /// </summary>
        public List<TuningData> Tuning(Contracts.PrivacyProfileCategory category = Contracts.PrivacyProfileCategory.Dettaglis)
        {
            var res = new List<TuningData>();
            if (category != Contracts.PrivacyProfileCategory.Dettaglis)
            {
                if (_tuning.ContainsKey(category))
                {
                    res = _tuning[category];
                }
            }
            else
            {
                res = _tuning.SelectMany(t=>t.Value).ToList();
            }
            return res;
        }

        /// <summary>
        /// Creates the TuningData for the first line of a rule. The RuleType column picks the
        /// class, and any text other than SERVICE or SCHEDULER gives a registry rule. It fills in
        /// the id, category, subcategory, OS versions, option id and Light/Standard flags; the
        /// parts are added later by AddRuleParts.
        /// </summary>
        private TuningData MakeRule(int ruleId, string[] ruleData)
        {
            TuningData td;
            switch (ruleData[(int) RuleParts.RuleType])
            {
                case "SERVICE":
                    td = new ServiceTuningData(Container);
                    break;
                case "SCHEDULER":
                    td = new SchedulerTuningData(Container);
                    break;
                default:
                    td = new RegistryTuningData(Container);
                    break;
            }

           td.Loader = this;
           // Enum.Parse is case-sensitive and throws on an unknown name before any map entry is
           // created; ParseRules catches that and skips the rule.
           td.Category = (Contracts.PrivacyProfileCategory) Enum.Parse(typeof (Contracts.PrivacyProfileCategory), ruleData[(int) RuleParts.Category]);
            td.SubCategory = ruleData[(int) RuleParts.SubCategory];
            if (!_tuning.ContainsKey(td.Category))
            {
                _tuning.Add(td.Category, new List<TuningData>());
                _subCategories.Add(td.Category, new List<string>());
            }
            // Each subcategory name is kept only once per category.
            if (!_subCategories[td.Category].Contains(td.SubCategory))
            {
                _subCategories[td.Category].Add(td.SubCategory);
            }
            td.Id = ruleId;
            td.OsVersions = ruleData[(int)RuleParts.OsVersions];
            // A blank option id becomes an empty string, and any exception while reading it also
            // falls back to empty.
            try
            {
                if (!String.IsNullOrWhiteSpace(ruleData[(int)RuleParts.CommonOptionId]))
                {
                    td.CommonOptionId = ruleData[(int)RuleParts.CommonOptionId];
                }
                else
                {
                    td.CommonOptionId = String.Empty;
                }
            }
            catch (Exception)
            {
                td.CommonOptionId = String.Empty;
            }
            // Only Y, in either case, enables the rule in a level; any other text, including
            // empty, disables it.
            td.SetEnabledInProfile(Contracts.PrivacyLevel.Light, "Y".Equals(ruleData[(int)RuleParts.LightLevel], StringComparison.InvariantCultureIgnoreCase));
            td.SetEnabledInProfile(Contracts.PrivacyLevel.Standard, "Y".Equals(ruleData[(int)RuleParts.StandardLevel], StringComparison.InvariantCultureIgnoreCase));

            // The counter rises for rules enabled in Standard;
            // CheckAndRemoveEmptyRule uses the same test when it decrements, so the two must
            // change together.
            if (td.IsEnabled(Contracts.PrivacyLevel.Standard)) StandardRulesCount++;
            return td;
        }

        /// <summary>
        /// Adds one part, taken from a single line, to the current rule. A category or subcategory
        /// that differs from the rule's, an empty name or a malformed OS version throws to
        /// ParseRules, which then removes the whole rule. A part for another OS is skipped
        /// silently. Errors inside the try are logged and lose only this part.
        /// </summary>
        private void AddRuleParts(TuningData tuningData, string[] ruleData)
        {
            // On a rule's first line this compares the line with itself and passes. It matters for
            // continuation lines, which must repeat the rule's category and subcategory.
            if (!tuningData.Category.Equals(
                (Contracts.PrivacyProfileCategory)
                    Enum.Parse(typeof (Contracts.PrivacyProfileCategory), ruleData[(int) RuleParts.Category])) ||
                !tuningData.SubCategory.Equals(ruleData[(int) RuleParts.SubCategory]))
            {
                throw new Exception("Category or subcategory doesn't fit.");
            }
            if (string.IsNullOrEmpty(ruleData[(int) RuleParts.Name]))
            {
                throw new Exception("Empty name");
            }

            var strOs = ruleData[(int)RuleParts.OsVersions];
            // A part restricted to other versions, e.g. one marked 6.2+ on a system reporting 6.1,
            // is left out without error. If that leaves the rule with no parts,
            // CheckAndRemoveEmptyRule drops it later.
            if (!FitsOs(GetOsVersion(), strOs))
            {
                return;
            }
            try
            {
                TuningRule tr;
                switch (tuningData.RuleType)
                {
                    case TuningRuleType.Registry:
                        // The RuleType column is what gets passed to GetRootKey here, so for
                        // registry rules that column names the root key.
                        var ruleRootKey = TuningDefinitionsHelper.GetRootKey(ruleData[(int)RuleParts.RuleType]);
                        if (string.IsNullOrEmpty(ruleData[(int)RuleParts.Path]))
                        {
                            throw new Exception("Empty path");
                        }

                        var valueKind = TuningDefinitionsHelper.DeserializeRegistryValueKind(ruleData[(int) RuleParts.ValueType]);
                        // Backslashes at both ends of the path are trimmed before joining. Under
                        // HKEY_USERS the user's SID is inserted, so a path \Software\X\ becomes
                        // HKEY_USERS\<sid>\Software\X. Values go through Deserialize and then
                        // Serialize so they are stored in the Serialize form, which the later
                        // string comparisons with OnValue rely on.
                        tr = new TuningRule
                             {
                                 Path = "HKEY_USERS".Equals(ruleRootKey) ? Path.Combine(ruleRootKey, _userSid, ruleData[(int)RuleParts.Path].Trim('\\')) : Path.Combine(ruleRootKey, ruleData[(int)RuleParts.Path].Trim('\\')),
                                 Name = ruleData[(int)RuleParts.Name],
                                 OffValue = tuningData.Serialize(tuningData.Deserialize(ruleData[(int)RuleParts.OffValue], valueKind), valueKind),
                                 OnValue = tuningData.Serialize(tuningData.Deserialize(ruleData[(int)RuleParts.OnValue], valueKind), valueKind),
                                 ValueType = valueKind
                             };
                        break;
                    case TuningRuleType.Service:
                       // Service parts take no path; the Name is used as the service name when the
                       // rule is applied.
                       tr = new TuningRule
                       {
                           Name = ruleData[(int)RuleParts.Name],
                           OffValue = tuningData.Serialize(tuningData.Deserialize(ruleData[(int)RuleParts.OffValue], null), null),
                           OnValue = tuningData.Serialize(tuningData.Deserialize(ruleData[(int)RuleParts.OnValue], null), null)
                       };
                        break;
                    case TuningRuleType.Scheduler:
                        if (string.IsNullOrEmpty(ruleData[(int)RuleParts.Path]))
                        {
                            throw new Exception("Empty path");
                        }

                        // Scheduler parts need a path and a task name. Only the backslashes at the
                        // ends are trimmed, and no root key is added.
                        tr = new TuningRule
                             {
                                 Path = ruleData[(int)RuleParts.Path].Trim('\\'),
                                 Name = ruleData[(int)RuleParts.Name],
                                 OffValue = tuningData.Serialize(tuningData.Deserialize(ruleData[(int)RuleParts.OffValue], null), null),
                                 OnValue = tuningData.Serialize(tuningData.Deserialize(ruleData[(int)RuleParts.OnValue], null), null)
                             };
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // A part whose on and off values are equal after normalising is rejected, because
                // switching it would change nothing. The exception is caught below, so only this
                // part is lost.
                if (tr.OffValue != tr.OnValue)
                {
                    tuningData.Rules.Add(tr);
                }
                else
                {
                    throw new Exception("ON and OFF values can't be the same");
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.PivacyTuning, "AddRuleParts: failed to parse rule parts " + e.GetType().Name + " " + e.Message);
            }
        }

        /// <summary>
        /// Packs major.minor into one comparable integer as major * 65536 + minor, e.g. 6.1 gives
        /// 393217 and 10.0 gives 655360. The order holds while the minor part stays below 65536.
        /// Text that does not match the pattern throws.
        /// </summary>
        private int VersionToNumber(string osVersion)
        {
            if (!_regex.IsMatch(osVersion))
            {
                throw new Exception("Not supported OS version string in the rule " + osVersion);
            }
            var items = osVersion.Split('.');
            if(items.Length != 2)
            {
                return 0;
            }
            return Convert.ToInt32(items[0]) * 65536 + Convert.ToInt32(items[1]);
        }

        /// <summary>
        /// Decides whether a part applies to the running OS. Empty means every OS, a trailing +
        /// means this version or later, and a trailing - means this version or earlier. A-B is an
        /// inclusive range, a single version must match exactly, and more than one inner dash
        /// throws.
        /// </summary>
        private bool FitsOs(string osVersion, string ruleOs)
        {
            if(String.IsNullOrEmpty(ruleOs))
            {
                return true;
            }
            if (!_regex.IsMatch(osVersion))
            {
                throw new Exception("Not supported OS version string " + osVersion);
            }
            // For rule 6.2+ on OS 10.0 the suffix is 1 and (655360 - 393218) * 1 >= 0, so the part
            // fits; for 6.2- the product is negative and it does not.
            var suffix = ruleOs.EndsWith("+") ? 1 : ruleOs.EndsWith("-") ? -1 : 0;
            if(suffix != 0)
            {
                ruleOs = ruleOs.Substring(0, ruleOs.Length - 1);
                return (VersionToNumber(osVersion) - VersionToNumber(ruleOs))* suffix >= 0;
            }

            // Trailing signs were handled above, so a dash here separates two versions; e.g.
            // 6.1-6.3 accepts 6.1, 6.2 and 6.3.
            var range = ruleOs.Split('-');
            if (range.Length > 2)
            {
                throw new Exception("Incorrect range of OSs in the rule: " + ruleOs);
            }
            if (range.Length == 2)
            {
                return VersionToNumber(range[0]) <= VersionToNumber(osVersion)
                       && VersionToNumber(range[1]) >= VersionToNumber(osVersion);
            }
            return VersionToNumber(range[0]) == VersionToNumber(osVersion);
        }

        /// <summary>
        /// Drops a finished rule that ended up with no parts and takes it back out of
        /// StandardRulesCount. A null argument, meaning there is no current rule, is ignored.
        /// </summary>
        private void CheckAndRemoveEmptyRule(TuningData rule)
        {
            if (rule == null)
            {
                return;
            }
            if (!rule.Rules.Any())
            {
                if (rule.IsEnabled(Contracts.PrivacyLevel.Standard))
                {
                    StandardRulesCount--;
                }
                _tuning[rule.Category].Remove(rule);
            }
        }

        /// <summary>
        /// Rebuilds all rule state from the lines. A line with a rule id closes the previous rule
        /// and starts a new one through MakeRule. Every line that still has a current rule at the
        /// end of the loop adds a part through AddRuleParts, so the id line also supplies the
        /// rule's first part. Empty lines and lines with too few fields are skipped.
        /// </summary>
        private void ParseRules(List<string> csvLines)
        {
            StandardRulesCount = 0;
            TuningData tuningData = null;
            var currentRuleId = 0;
            // The counter is raised before each line is handled, so the first line is reported as
            // 3.
            var ln = 2;
            // A line needs at least as many fields as RuleParts has members; extra fields are
            // allowed.
            var ruleParts = Enum.GetValues(typeof(RuleParts)).Length;
            _tuning.Clear();
            _subCategories.Clear();
            foreach (var line in csvLines)
            {
                ln++;
                if (String.IsNullOrEmpty(line))
                    continue;
                var parts = line.Split(';');
                if (parts.Length < ruleParts)
                {
                    Log.Error(LogModule.CoreGeneral, String.Format("Insufficient number of fields in the rule definition: {0} instead of {1}, line = {2}", parts.Length, ruleParts, ln));
                    continue;
                }
                // An id line first closes the current rule through CheckAndRemoveEmptyRule. If the
                // id then fails to parse, tuningData stays null, and the rule's continuation lines
                // are ignored until the next id.
                if (!String.IsNullOrEmpty(parts[(int) RuleParts.RuleId]))
                {
                    CheckAndRemoveEmptyRule(tuningData);
                    tuningData = null;
                    try
                    {
                        currentRuleId = Convert.ToInt32(parts[(int) RuleParts.RuleId]);
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogModule.CoreGeneral, "Failed to parse rule id, error = " + e.Message);
                        continue;
                    }
                }
                // Only continuation lines get here with a current rule, because an id line has
                // just cleared it. A blank category or subcategory on such a line discards the
                // whole rule.
                if (tuningData != null)
                {
                    if (String.IsNullOrWhiteSpace(parts[(int)RuleParts.Category]) ||
                        String.IsNullOrWhiteSpace(parts[(int)RuleParts.SubCategory]))
                    {
                        Log.Error(LogModule.CoreGeneral, String.Format("Category or subcategory is not defined at the line {0}, rule {1} is skipped", ln, currentRuleId));
                        _tuning[tuningData.Category].Remove(tuningData);
                        tuningData = null;
                        continue;
                    }
                }
                // Fields are trimmed in place before MakeRule and AddRuleParts read them.
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = parts[i].Trim();
                }
                if (!String.IsNullOrEmpty(parts[(int) RuleParts.RuleId]))
                {
                    try
                    {
                        tuningData = MakeRule(currentRuleId, parts);

                        // MakeRule has already created this category key, so the lookup cannot
                        // miss.
                        _tuning[tuningData.Category].Add(tuningData);

                    }
                    catch (Exception e)
                    {
                        // If MakeRule throws, tuningData keeps the null set above, so this rule's
                        // later lines are skipped as well.
                        Log.Error(LogModule.CoreGeneral, String.Format("Failed to parse properties of the rule {0}, error = {1}", currentRuleId, e.Message));
                        continue;
                    }
                }

                if (tuningData != null)
                {
                    try
                    {
                        AddRuleParts(tuningData, parts);
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogModule.CoreGeneral, String.Format("Failed to parse parts of the rule {0}, error = {1}", currentRuleId, e.Message));
                        // A part error that escapes AddRuleParts removes the rule from its
                        // category list.
                        _tuning[tuningData.Category].Remove(tuningData);
                    }
                }
            }

            // The last rule has no following id line, so its emptiness check runs here.
            CheckAndRemoveEmptyRule(tuningData);
        }

        /// <summary>
        /// Caches the running OS as major.minor from Environment.OSVersion, the form the version
        /// regex expects.
        /// </summary>
        private string GetOsVersion()
        {
            if (string.IsNullOrEmpty(_osVersion))
            {
                _osVersion = string.Format("{0}.{1}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
            }
            return _osVersion;
        }

        private string _osVersion;

        /// <summary>
        /// Reads every PrivacyProfiles row once, then looks up the row for each rule part by the
        /// rule's id and the part's SubHash. A part without a row gets its live value from
        /// GetCurrentValue, stored as both Initial and Custom. A part with a row takes its Manual
        /// value from Initial and its Custom value from Custom. Each rule is then enabled in Manual
        /// or Custom only when all of its parts hold their OnValue in that level.
        /// </summary>
        private void UpdateInitialDB()
        {
            var db = Container.Resolve<IDatabaseService>();
            // An empty filter selects all rows, and a null result is treated as no rows.
            var sel = db.Select("PrivacyProfiles", new Dictionary<string, string>());
            foreach (var category in _tuning)
            {
                foreach (var tdata in category.Value)
                {
                    foreach (var r in tdata.Rules)
                    {
                        var line = sel == null
                            ? null
                            : sel.FirstOrDefault(
                                line1 =>
                                    line1[PrivacyProfilesTableColumn.RuleId.ToString()] == tdata.Id.ToString() &&
                                    line1[PrivacyProfilesTableColumn.SubHash.ToString()] == r.SubHash.ToString());

                        if (line == null)
                        {
                            // The value read now becomes the stored baseline, so later loads take
                            // Manual from this reading instead of reading the system again.
                            var val = tdata.GetCurrentValue(r);
                            db.Insert("PrivacyProfiles", new Dictionary<string, string>
                                                         {
                                                             {
                                                                 PrivacyProfilesTableColumn.RuleId.ToString(),
                                                                 tdata.Id.ToString()
                                                                 },
                                                             {
                                                                 PrivacyProfilesTableColumn.SubHash.ToString(),
                                                                 r.SubHash.ToString()
                                                                 },
                                                             {
                                                                 PrivacyProfilesTableColumn.Initial.ToString(),
                                                                 val
                                                                 },
                                                             {
                                                                 PrivacyProfilesTableColumn.Custom.ToString(),
                                                                 val
                                                                 }
                                                         });
                            r.ValueInLevel[Contracts.PrivacyLevel.Manual] = val;
                            r.ValueInLevel[Contracts.PrivacyLevel.Custom] = val;
                        }
                        else
                        {
                            r.ValueInLevel[Contracts.PrivacyLevel.Manual] =
                                line[PrivacyProfilesTableColumn.Initial.ToString()];
                            r.ValueInLevel[Contracts.PrivacyLevel.Custom] =
                                line[PrivacyProfilesTableColumn.Custom.ToString()];
                        }
                    }
                    // For example, a rule with two parts whose Manual values are the on and the
                    // off value is not enabled in Manual. ParseRules removes rules that end with
                    // no parts; for such a rule All would return true.
                    tdata.SetEnabledInProfile(Contracts.PrivacyLevel.Manual,
                                              tdata.Rules.All(
                                              r => r.ValueInLevel[Contracts.PrivacyLevel.Manual] == r.OnValue));
                    tdata.SetEnabledInProfile(Contracts.PrivacyLevel.Custom,
                                              tdata.Rules.All(
                                              r => r.ValueInLevel[Contracts.PrivacyLevel.Custom] == r.OnValue));
                }
            }
        }

        /// <summary>
        /// Stores a rule's new custom choice. For each part, the Custom column of its row, matched
        /// by rule id and SubHash, gets OnValue when enabledNew is true and OffValue otherwise.
        /// Only the table changes; the parts' ValueInLevel entries stay as they were.
        /// </summary>
        public void UpdateCustomProfileDB(TuningData data, bool enabledNew)
        {
            var db = Container.Resolve<IDatabaseService>();
            foreach (var r in data.Rules)
            {
                db.Update("PrivacyProfiles", new Dictionary<string, string>
                                             {
                                                 {
                                                     PrivacyProfilesTableColumn.Custom.ToString(),
                                                     enabledNew ? r.OnValue : r.OffValue
                                                     }
                                                 }, new Dictionary<string, string>
                                                    {
                                                        {
                                                            PrivacyProfilesTableColumn.RuleId.ToString(), data.Id.ToString()
                                                            },
                                                        {
                                                            PrivacyProfilesTableColumn.SubHash.ToString(), r.SubHash.ToString()
                                                            }
                                                    });
            }
        }
    }
}
