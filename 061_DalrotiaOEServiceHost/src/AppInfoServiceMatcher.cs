/*
 * Maps an installed application to a service identifier by matching its display name against
 * per-service regular expression rules. UpdateRules rebuilds two lookup tables from the service
 * models, one for machine-wide and one for per-user uninstall checks. GetServiceIdByAppInfo picks
 * the table by the app's install scope and returns the first service whose rule matches. Both
 * public methods take the same lock, so a lookup never sees a table that is half rebuilt.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IAppInfoServiceMatcher))]
    public class AppInfoServiceMatcher : IAppInfoServiceMatcher
    {
        private readonly Dictionary<string, List<InstalledAppRuleSet>> userRuleSetDictionary = new Dictionary<string, List<InstalledAppRuleSet>>();
        private readonly Dictionary<string, List<InstalledAppRuleSet>> machineRuleSetDictionary = new Dictionary<string, List<InstalledAppRuleSet>>();
        private readonly object lockObject = new object();
        
        public string GetServiceIdByAppInfo(AppInfo appInfo)
        {
            lock (lockObject)
            {
                if (appInfo.AppInstallScope == AppInstallScope.Machine)
                {
                    return GetServiceIdByAppInfoInDictionary(appInfo, machineRuleSetDictionary);
                }

                return GetServiceIdByAppInfoInDictionary(appInfo, userRuleSetDictionary);
            }
        }

        /// <summary>
        /// Both tables are cleared first, so each call fully replaces the previous rules; a service
        /// with null InstallChecks ends up in neither table.
        /// </summary>
        public void UpdateRules(Dictionary<string, ServiceModel> serviceModelDictonary)
        {
            lock (lockObject)
            {
                machineRuleSetDictionary.Clear();
                userRuleSetDictionary.Clear();

                foreach (var keyValuePair in serviceModelDictonary)
                {
                    var installRules = keyValuePair.Value.InstallChecks; 
                    if (installRules != null)
                    {
                        var machineInstalledRuleSet = new List<InstalledAppRuleSet>();
                        var userInstalledRuleSet = new List<InstalledAppRuleSet>();
                        foreach (var installCheck in installRules)
                        {
                            if (installCheck == null)
                            {
                                continue;
                            }
                            
                            if (installCheck.Type == "machineUninstallInfo")
                            {
                                // The 'as' cast yields null for a value of another type; such
                                // entries are kept here and skipped at match time.
                                machineInstalledRuleSet.Add(installCheck.Value as InstalledAppRuleSet);
                            }
                            else if (installCheck.Type == "userUninstallInfo")
                            {
                                userInstalledRuleSet.Add(installCheck.Value as InstalledAppRuleSet);
                            }
                        }

                        // Every service with install checks gets an entry in both tables, possibly
                        // an empty list; Dictionary.Add throws if two models share a
                        // ServiceIdentifier.
                        machineRuleSetDictionary.Add(keyValuePair.Value.ServiceIdentifier, machineInstalledRuleSet);
                        userRuleSetDictionary.Add(keyValuePair.Value.ServiceIdentifier, userInstalledRuleSet);
                    }
                }
            }
        }

        private string GetServiceIdByAppInfoInDictionary(AppInfo appInfo, Dictionary<string, List<InstalledAppRuleSet>> ruleSetDictionary)
        {
            foreach (var ruleSetByServiceId in ruleSetDictionary)
            {
                foreach (var installedAppRuleSet in ruleSetByServiceId.Value)
                {
                    // The rule's DisplayName is the pattern, so an unanchored pattern such as
                    // 'Foo' also matches 'Foo Pro'; the first hit in dictionary enumeration order
                    // wins, and null means no match.
                    if (installedAppRuleSet != null && Regex.IsMatch(appInfo.DisplayName, installedAppRuleSet.DisplayName))
                    {
                        return ruleSetByServiceId.Key;
                    }
                }
            }

            return null;
        }
    }
}
