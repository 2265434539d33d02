/*
 * Models one privacy tuning as a list of rules with an on/off flag per privacy level, and applies
 * a requested state through subclass hooks. Stored levels come from SetEnabledInProfile, while the
 * live state is recomputed on each IsEnabled(Current) call from the machine's current rule values.
 * Apply compares the requested IsEnabledNew with that live state and drives TurnOnRule,
 * TurnOffRule or ResetToInitialRule for each rule. For Manual it also records the result as the
 * Custom level and passes it to the loader to be saved.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Host.Services;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.PrivacyProfile
{
    public abstract class TuningData
    {
        public int Id { get; set; }
        public PrivacyProfileCategory Category { get; set; }
        public string SubCategory { get; set; }
        /// <summary>
        /// Holds the levels set by SetEnabledInProfile or by Apply; Current and Manual are never
        /// read from here.
        /// </summary>
        readonly Dictionary<PrivacyLevel, bool> _enabledInLevel = new Dictionary<PrivacyLevel, bool>();

        /// <summary>
        /// Current is computed live, and with no rules All returns true, so an empty tuning counts
        /// as enabled. Every other level except Manual is a dictionary lookup, and the indexer
        /// throws KeyNotFoundException for a level that was never set.
        /// </summary>
        public bool IsEnabled(PrivacyLevel level)
        {
            switch (level)
            {
                case PrivacyLevel.Current:
                    return Rules.All(r => r.OnValue == GetCurrentValue(r));
                case PrivacyLevel.Manual:
                    return IsEnabledNew;
                default:
                    return _enabledInLevel[level];
            }
        }
        /// <summary>
        /// Relaxed is only looked up when Suggested is false, so both levels need to be set before
        /// this is read.
        /// </summary>
        public bool IsSafe
        {
            get { return IsEnabled(PrivacyLevel.Suggested) || IsEnabled(PrivacyLevel.Relaxed); }
        }

        public string CommonOptionId { get; set; }
        public string OsVersions { get; set; }

        //ApplyFromUI
        public bool IsEnabledNew { get; set; }

        internal RuleLoader Loader { get; set; }

        /// <summary>
        /// For Relaxed and Suggested each rule's ValueInLevel is overwritten with its on or off
        /// value, so the rules match the level flag; other levels only update the flag.
        /// </summary>
        public void SetEnabledInProfile(PrivacyLevel privacyLevel, bool enabled)
        {
            _enabledInLevel[privacyLevel] = enabled;
            if (privacyLevel == PrivacyLevel.Relaxed || privacyLevel == PrivacyLevel.Suggested)
            {
                // reset rules values so we can know when we are in custom
                foreach (var rule in Rules)
                {
                    rule.ValueInLevel[privacyLevel] = enabled ? rule.OnValue : rule.OffValue;
                }
            }
        }

        /// <summary>
        /// Apply config
        /// </summary>
        /// <param name="level"></param>
        /// <returns>if true, reboot system</returns>
        public bool Apply(PrivacyLevel level)
        {
            Log.Verbose(LogModule.PrivacyProfile,
                     string.Format("Apply {0} {1} {2} -> {3}", level, Id, IsEnabled(PrivacyLevel.Current), IsEnabledNew));
            bool restartNeeded = false;
            // Rules are touched only when the requested state differs from the live one. Example:
            // live on and IsEnabledNew true skips the loop and returns false.
            if (IsEnabledNew != IsEnabled(PrivacyLevel.Current))
            {
                foreach (var rule in Rules)
                {
                    bool ok;
                    // Factory resets each rule to its initial value whatever IsEnabledNew says;
                    // any other level turns rules on or off to match IsEnabledNew.
                    if (level == PrivacyLevel.Factory)
                    {
                        ok = ResetToInitialRule(rule);
                    }
                    else
                    {
                        if (IsEnabledNew)
                        {
                            ok = TurnOnRule(rule);
                        }
                        else
                        {
                            ok = TurnOffRule(rule);
                        }
                    }

                    // A failing rule is logged, and the loop goes on with the next rule.
                    if (!ok)
                    {
                        Log.Error(LogModule.PrivacyProfile,
                            string.Format("Can't apply level {0} for rule {1}", level, Id));
                    }
                    else
                    {
                        Log.Verbose(LogModule.PrivacyProfile,
                            string.Format("Applied level {0} for rule {1}", level, Id));
                    }

                    // One successful rule is enough to report a restart: with three rules where
                    // only the second succeeds, Apply returns true.
                    if (ok) restartNeeded = true;
                }
            }
            // This runs even when no rule changed, so the Custom snapshot and its saved copy
            // follow IsEnabledNew after every Manual apply.
            if (level == PrivacyLevel.Manual)
            {
                // save data for custom level
                foreach (var rule in Rules)
                {
                    rule.ValueInLevel[PrivacyLevel.Custom] = IsEnabledNew ? rule.OnValue : rule.OffValue;
                }
                // save data to db
                _enabledInLevel[PrivacyLevel.Custom] = IsEnabledNew;
                // Without a loader the Custom state is kept in memory only.
                if (Loader != null)
                    Loader.UpdateCustomProfileDB(this, IsEnabledNew);
            }
            return restartNeeded;
        }

        protected abstract bool TurnOnRule(TuningRule rule);
        protected abstract bool TurnOffRule(TuningRule rule);

        protected abstract bool ResetToInitialRule(TuningRule rule);

        /// <summary>
        /// Get the current value or the string "(delete)" if the value doesn't exists
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public abstract string GetCurrentValue(TuningRule rule);

        public abstract string Serialize(object val, object param = null);
        public abstract object Deserialize(string val, object param = null);
        public TuningRuleType RuleType { get; protected set; }
        public List<TuningRule> Rules { get; set; }

        public TuningData(IUnityContainer container)
        {
            Rules = new List<TuningRule>();
        }
        /// <summary>
        /// By default every rule is accepted; subclasses can override this to filter rules.
        /// </summary>
        public virtual bool IsValidRule(TuningRule rule) { return true; }
    }
}
