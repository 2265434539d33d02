using Dalrotia.FirewallManager.Core.DataTypes.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.FirewallManager.Core.DataTypes.Interfaces;

namespace Dalrotia.FirewallManager.FirewallSdk
{
    /// <summary>
    /// Offers possibility to get additional information about the windows firewall
    /// </summary>
    public class ApplicationRules : IDisposable
    {
        /// <summary>
        /// This instance owns the facade and disposes it with itself, including a facade passed to
        /// the constructor.
        /// </summary>
        private readonly MsFirewallFacade firewallFacade;
        private bool disposed = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationRules"/> class.
        /// </summary>
        public ApplicationRules()
        {
            this.firewallFacade = new MsFirewallFacade();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationRules"/> class using as specified firewall facade
        /// </summary>
        /// <param name="fwf">The fw facade to use</param>
        public ApplicationRules(MsFirewallFacade fwf)
        {
            // Disposing this object also disposes fwf. A caller that shares the facade must not
            // dispose this wrapper while the facade is still in use.
            this.firewallFacade = fwf;
        }

        /// <summary>
        /// Gets the firewall application rules.
        /// </summary>
        /// <returns></returns>
        public IList<FwRule> GetApplicationRules()
        {
            return this.firewallFacade.GetAllRules();
        }

        /// <summary>
        /// Gets the application rules for specific application grouped by application.
        /// </summary>
        /// <returns></returns>
        public IList<FwProgram> GetGroupedApplicationRules()
        {
            IList<FwRule> result = this.GetApplicationRules();
            return this.GroupingRulesByApplication(result);
        }

        /// <summary>
        /// Method to release managed resources 
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// grouping the rules by the application 
        /// </summary>
        /// <param name="rules"></param>
        /// <returns></returns>
        internal IList<FwProgram> GroupingRulesByApplication(IList<FwRule> rules)
        {
            Dictionary<string, FwProgram> dict = new Dictionary<string, FwProgram>();

            foreach (var rule in rules)
            {
                // Rules without executable info, or classified as OtherProduct, are dropped
                // entirely and counted under no program.
                if (rule.ExeInfo == null || rule.Classification == RuleClassification.OtherProduct)
                {
                    continue;
                }

                var appName = rule.ApplicationName;

                // Rules with a blank application name are also skipped, because the name is the
                // grouping key.
                if (string.IsNullOrWhiteSpace(appName))
                {
                    continue;
                }

                FwProgram ruleApp;
                if (dict.ContainsKey(appName))
                {
                    ruleApp = dict[appName];
                } else
                {
                    // The entry takes ExeInfo and Classification from the first rule seen for this
                    // name; later rules with the same name only add counts and rules.
                    ruleApp = new FwProgram(rule.ExeInfo);                    
                    ruleApp.Classification = rule.Classification;
                    dict.Add(appName, ruleApp);
                }

                // A rule with both direction flags counts in both totals. For example, inbound,
                // outbound and two-way rules for one program give InCount 2, OutCount 2 and three
                // Rules.
                if (rule.Direction.HasFlag(FwRuleDirection.Inbound))
                {
                    ruleApp.InCount++;
                }

                if (rule.Direction.HasFlag(FwRuleDirection.Outbound))
                {
                    ruleApp.OutCount++;
                }

                ruleApp.Rules.Add(rule);
            }

            return dict.Values.ToList<FwProgram>();

        }

        /// <summary>
        /// dispose method which frees the resources
        /// </summary>
        /// <param name="disposing">boolean variable to check if the method is called twice or not</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                if (this.firewallFacade != null)
                {
                    this.firewallFacade.Dispose();
                }
            }

            this.disposed = true;
        }
    }
}
