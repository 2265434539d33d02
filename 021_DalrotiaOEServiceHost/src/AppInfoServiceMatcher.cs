/*
 * Maps an installed application's display name to a service identifier, using the
 * regular-expression rule sets found in each service's install checks. UpdateRules rebuilds two
 * tables keyed by service identifier, one for machine-wide installs and one for per-user installs.
 * GetServiceIdByAppInfo picks the table that matches the app's install scope and returns the first
 * service whose DisplayName pattern matches. Both methods take lockObject, so a lookup never runs
 * while the tables are being rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Matches service identifier with the help of InstallCheck rules.
    /// </summary>
    [Export(typeof(IAppInfoServiceMatcher))]
    public class AppInfoServiceMatcher : IAppInfoServiceMatcher
    {
        /// <summary>
        /// Per-user rule sets per service identifier. Every service with a non-null InstallChecks
        /// list gets an entry here, even when that list is empty.
        /// </summary>
        private readonly Dictionary<string, List<InstalledAppRuleSet>> userRuleSetDictionary = new Dictionary<string, List<InstalledAppRuleSet>>();
        private readonly Dictionary<string, List<InstalledAppRuleSet>> machineRuleSetDictionary = new Dictionary<string, List<InstalledAppRuleSet>>();

        private readonly object lockObject = new object();

        public string GetServiceIdByAppInfo(AppInfo appInfo)
        {
            string serviceId;
            lock (lockObject)
            {
                // An app with AppInstallScope.Machine is looked up only among machine rules. Any
                // other scope value falls through to the user rules.
                serviceId = appInfo.AppInstallScope == AppInstallScope.Machine ?
                    GetServiceIdByAppInfoInDictionary(appInfo, machineRuleSetDictionary) :
                    GetServiceIdByAppInfoInDictionary(appInfo, userRuleSetDictionary);

                return serviceId;
            }
        }

        public void UpdateRules(Dictionary<string, ServiceModel> serviceModelDictonary)
        {
            lock (lockObject)
            {
                // Rules from an earlier call are dropped rather than merged, so a service missing
                // from the new dictionary can no longer be matched.
                machineRuleSetDictionary.Clear();
                userRuleSetDictionary.Clear();

                foreach (KeyValuePair<string, ServiceModel> serviceModel in serviceModelDictonary)
                {
                    var installChecksList = serviceModel.Value.InstallChecks;
                    // A service with no InstallChecks gets no entry in either table and is never
                    // returned by a lookup.
                    if (installChecksList == null)
                    {
                        continue;
                    }

                    List<InstalledAppRuleSet> machineRuleSets = new List<InstalledAppRuleSet>();
                    List<InstalledAppRuleSet> userRuleSets = new List<InstalledAppRuleSet>();

                    foreach (var installCheck in installChecksList)
                    {
                        if (installCheck == null)
                        {
                            continue;
                        }

                        if (installCheck.Type == "machineUninstallInfo")
                        {
                            // If Value is not an InstalledAppRuleSet, `as` yields null. The null
                            // is still stored, and the ruleSet != null check during lookup skips
                            // it.
                            machineRuleSets.Add(installCheck.Value as InstalledAppRuleSet);
                        }
                        else if (installCheck.Type == "userUninstallInfo")
                        {
                            userRuleSets.Add(installCheck.Value as InstalledAppRuleSet);
                        }
                    }

                    // Dictionary.Add throws ArgumentException when two models share a
                    // ServiceIdentifier. That ends the rebuild with only the services added before
                    // it.
                    machineRuleSetDictionary.Add(serviceModel.Value.ServiceIdentifier, machineRuleSets);
                    userRuleSetDictionary.Add(serviceModel.Value.ServiceIdentifier, userRuleSets);
                }
            }

        }

        private string GetServiceIdByAppInfoInDictionary(AppInfo appInfo, Dictionary<string, List<InstalledAppRuleSet>> ruleSetDictionary)
        {
            foreach (var serviceRule in ruleSetDictionary)
            {
                foreach (var ruleSet in serviceRule.Value)
                {
                    // Regex.IsMatch is not anchored, so the pattern "Viewer" matches the display
                    // name "Foo Viewer 2". Which service wins when several match depends on
                    // dictionary enumeration order. A null appInfo.DisplayName makes IsMatch throw
                    // ArgumentNullException.
                    if (ruleSet != null && Regex.IsMatch(appInfo.DisplayName, ruleSet.DisplayName))
                    {
                        return serviceRule.Key;
                    }
                }
            }
            // Null is returned when no rule matches, including when UpdateRules has never been
            // called.
            return null;
        }
    }
}
