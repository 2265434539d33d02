/*
 * Loads boot optimizer rules from a semicolon-separated definition file and applies them to boot
 * store items. Load fills the rule list. Apply checks every rule against one item, setting its
 * optimized state and system flag or returning false for a blacklisted item, and Unload drops the
 * list. Calling Apply before Load or after Unload changes nothing and returns true.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class BootScanRulesBackend: IBootScanRulesBackend
    {
        public enum RuleItemKind
        {
            Startup = 0,
            Service = 1
        }
        /// <summary>
        /// Apply casts the values 0 to 4 straight to BootStoreItemState, so their numbers must stay
        /// in step with that enum; Current and Blacklist are handled by their own cases and are
        /// never cast.
        /// </summary>
        public enum RuleItemState
        {
            Enabled = 0,
            Disabled = 1,
            Delayed = 2,
            Manual = 3,
            Removed = 4,

            Current = 998,
            Blacklist = 999
        }
        private class RuleEntry
        {
            public RuleItemKind Kind { get; set; }
            public string Name { get; set; }
            public bool? IsSystem { get; set; }
            public RuleItemState OptimizedState { get; set; }

            public string ToString()
            {
                return string.Format("{0}: {1}", Kind, Name);
            }
        }
        private List<RuleEntry> _rules;

        [Dependency]
        public IDefinitionFileLoaderBackend DefinitionLoader { get; set; }

        /// <summary>
        /// Blank text gives null, which keeps the item's flag; 'Y' in either case gives true, and
        /// any other text gives false.
        /// </summary>
        private bool? ToBool(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            return value.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
        }
        
        /// <summary>
        /// Matches a member name while ignoring case. Unknown text falls back to the first member,
        /// so 'service' gives Service, but a misspelled kind gives Startup and a misspelled state
        /// gives Enabled.
        /// </summary>
        private T ToEnum<T>(string input)
        {
            var values = Enum.GetValues(typeof(T));
            foreach (var k in values)
            {
                if (k.ToString().Equals(input, StringComparison.InvariantCultureIgnoreCase))
                    return (T)k;
            }
            return (T)values.GetValue(0);
        }

        private RuleEntry ParseCsvLine(string line)
        {
            var items = line.Split(';');
            // 0: Active - Y/N
            // 1: kind - Startup/Service
            // 2: name
            // 3: system entry - Y/N, empty to keep
            // 4: state - Enabled/Disabled/Manual/Delayed/Removed/Current/Blacklist
            if (items.Length < 6 || !items[0].Equals("Y", StringComparison.CurrentCultureIgnoreCase))
                return null;

            // A line needs at least six fields, though only five are read; inactive, blank or
            // short lines give null. 'Y;Service;Foo;N;Disabled;x' becomes a Service rule named Foo
            // that is non-system and Disabled.
            return new RuleEntry
                {
                    Kind = ToEnum<RuleItemKind>(items[1]),
                    Name = items[2],
                    IsSystem = ToBool(items[3]),
                    OptimizedState = ToEnum<RuleItemState>(items[4]),
                };
        }
        
        public bool Load(int sessionId)
        {
            try
            {
                // The list is replaced before loading, so a failed load leaves an empty list
                // rather than the old rules, and Apply then leaves items unchanged.
                _rules = new List<RuleEntry>();
                var definition = "";
                if (!DefinitionLoader.Load(ref definition, "sdf\\bootoptimizer.sdf") || string.IsNullOrWhiteSpace(definition))
                    return false;

                // Both CRLF and LF line endings are accepted; Delayed rules are dropped here and
                // are never applied.
                foreach (var line in definition.Split(new[]{"\r\n", "\n"}, StringSplitOptions.None))
                {
                    var entry = ParseCsvLine(line);
                    if (entry != null && entry.OptimizedState != RuleItemState.Delayed)
                        _rules.Add(entry);
                }
            }
            catch(Exception ex)
            {
                Log.Error(LogModule.StartupOptimizer, "Unable to load scan rules: " + ex.Message);
                return false;
            }
            
            return true;
        }

        public bool Apply(BootStoreItem item)
        {
            if (_rules == null)
                return true;
 
            foreach (var rule in _rules)
            {
                // Service rules apply to service items and match on SystemEntry; startup rules
                // apply to every other item kind and match on Title. Both comparisons ignore case.
                if ((rule.Kind  == RuleItemKind.Service && item.Kind == BootStoreItemKind.Service) || (rule.Kind == RuleItemKind.Startup && item.Kind != BootStoreItemKind.Service ))
                {
                    if (rule.Kind != RuleItemKind.Service || item.SystemEntry.Equals(rule.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (rule.Kind == RuleItemKind.Service || item.Title.Equals(rule.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Log.Spam(LogModule.StartupOptimizer, string.Format("Applying rule \"{0}\"", rule.ToString()));
                            // Rules are applied in file order, and a later match overwrites an
                            // earlier one. A Blacklist match returns false at once and skips the
                            // remaining rules.
                            switch (rule.OptimizedState)
                            {
                            case RuleItemState.Blacklist:
                                return false;
                            case RuleItemState.Current:
                                item.OptimizedState = item.OriginalState;
                                break;
                            default:
                                item.OptimizedState = (BootStoreItemState)rule.OptimizedState;
                                break;
                            }
                            // A rule with an empty system column leaves the item's IsSystem as it
                            // was.
                            if (rule.IsSystem != null)
                                item.IsSystem = rule.IsSystem.Value;
                        }
                    }
                }
            }

            return true;
        }

        public bool Unload()
        {
            if (_rules == null)
                return true;

            _rules.Clear();
            _rules = null;

            return true;
        }
    }
}
