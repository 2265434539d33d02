/*
 * Audits the local firewall through an MsFirewallFacade and returns FwAuditResult findings, each
 * carrying an identifier, a severity and a repair: a facade method looked up by name, the
 * arguments to pass and the facade instance to call it on. AuditFirewall runs three checks in a
 * fixed order against one shared list: firewall on or off per profile, inbound blocking per
 * profile, and rules whose program file is missing. The set of possible profiles is read once at
 * construction and decides whether the Standard profile takes part in the first two checks. The
 * facade is owned by the auditor and disposed with it.
 */
using Dalrotia.FirewallManager.Core.DataTypes.Interfaces;
using System;
using System.Collections.Generic;
using Dalrotia.FirewallManager.Core.DataTypes.Entities;

namespace Dalrotia.FirewallManager.FirewallSdk
{
    /// <summary>
    /// Firewall Auditor class is being used for detecting possible problems regarding the Windows Firewall
    /// and the rules
    /// </summary>
    public class FirewallAuditor : IDisposable, IFirewallAuditor
    {
        /// <summary>
        /// Read from the facade once in the constructor, so later changes on the machine are not
        /// seen by this instance. Whether it contains Standard switches the profile checks between
        /// three profiles and two.
        /// </summary>
        private readonly IList<FwProfileType> possibleProfiles;
        /// <summary>
        /// Owned by this instance: Dispose disposes it, also when it was passed in through the
        /// internal constructor.
        /// </summary>
        private readonly MsFirewallFacade firewallFacade;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="FirewallAuditor"/> class.
        /// </summary>
        public FirewallAuditor()
        {
            this.firewallFacade = new MsFirewallFacade();
            this.possibleProfiles = this.firewallFacade.GetPossibleProfiles();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FirewallAuditor"/> class using a specified firewall manager
        /// </summary>
        /// <param name="fwf">The FW facade to use</param>
        internal FirewallAuditor(MsFirewallFacade fwf)
        {
            // A null facade fails with a NullReferenceException on the next line, because
            // GetPossibleProfiles is called right away.
            this.firewallFacade = fwf;
            this.possibleProfiles = this.firewallFacade.GetPossibleProfiles();
        }

        /// <summary>
        /// Audit the firewall.
        /// </summary>
        public List<FwAuditResult> AuditFirewall()
        {
            // Each audit step appends to this one list instead of returning its own, so results
            // come out in step order: status, inbound, dead rules.
            var results = new List<FwAuditResult>();
            this.AuditFirewallConfigurationFirewallStatus(results);
            this.AuditFirewallConfigurationInboundConnectionStatus(results);

            this.AuditFirewallRulesDeadRules(results);
            return results;            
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
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so this instance disposes the facade at most once.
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

        /// <summary>
        /// Audits the firewall configuration firewall status.
        /// </summary>
        /// <param name="auditResults">The audit results.</param>
        private void AuditFirewallConfigurationFirewallStatus(List<FwAuditResult> auditResults)
        {
            // When the facade reports the All profile as enabled, no status results are added at
            // all.
            if (this.firewallFacade.IsFirewallEnabledForProfile(FwProfileType.All))
            {
                return;
            }

            // isDomainFirewallEnabled holds the Public profile, isStandardFirewallEnabled the
            // Domain profile and isPrivateFirewallEnabled the Standard profile; the results and
            // repair arguments below follow these pairings.
            bool isDomainFirewallEnabled = this.firewallFacade.IsFirewallEnabledForProfile(FwProfileType.Public);
            bool isStandardFirewallEnabled = this.firewallFacade.IsFirewallEnabledForProfile(FwProfileType.Domain);
            bool isPrivateFirewallEnabled = this.firewallFacade.IsFirewallEnabledForProfile(FwProfileType.Standard);


            // If the firewall is disabled for all possible profiles - add a single result for all of them.
            if (this.possibleProfiles.Contains(FwProfileType.Standard) && !isPrivateFirewallEnabled && !isDomainFirewallEnabled && !isStandardFirewallEnabled)
            {
                // The repair is stored, not run: a caller can invoke RepairAction on Instance with
                // RepairActionArgs. GetMethod returns null if the facade has no public method of
                // that name and throws if the name is overloaded.
                auditResults.Add(new FwAuditResult()
                {
                    ResultIdentifier = AuditResultIdentifier.FWSTATUS_DISABLE_ALL,
                    RepairAction = this.firewallFacade.GetType().GetMethod("EnableFirewallForProfile"),
                    RepairActionArgs = new object[] { FwProfileType.All },
                    Instance = this.firewallFacade,
                    ResultSeverity = AuditResultSeverity.ALERT
                });
                // Returning here keeps the per-profile results from being added on top of the
                // combined one.
                return;
            }
            else if (!this.possibleProfiles.Contains(FwProfileType.Standard) && !isDomainFirewallEnabled && !isStandardFirewallEnabled)
            {
                // Without a Standard profile only Public and Domain decide, and the Standard state
                // is ignored. Example: Public and Domain off, Standard on but not possible, gives
                // one FWSTATUS_DISABLE_ALL.
                auditResults.Add(new FwAuditResult()
                {
                    ResultIdentifier = AuditResultIdentifier.FWSTATUS_DISABLE_ALL,
                    RepairAction = this.firewallFacade.GetType().GetMethod("EnableFirewallForProfile"),
                    RepairActionArgs = new object[] { FwProfileType.All },
                    Instance = this.firewallFacade,
                    ResultSeverity = AuditResultSeverity.ALERT
                });
                return;
            }


            // Past this point at least one considered profile is on, so each profile that is off
            // gets its own result. Example: Standard possible, Public off, the others on, adds
            // only FWSTATUS_DISABLE_PUBLIC with argument Public.
            if (!isDomainFirewallEnabled)
            {
                auditResults.Add(new FwAuditResult()
                {
                    ResultIdentifier = AuditResultIdentifier.FWSTATUS_DISABLE_PUBLIC,
                    RepairAction = this.firewallFacade.GetType().GetMethod("EnableFirewallForProfile"),
                    RepairActionArgs = new object[] { FwProfileType.Public },
                    Instance = this.firewallFacade,
                    ResultSeverity = AuditResultSeverity.ALERT
                });
            }

            if (!isStandardFirewallEnabled)
            {
                // FWSTATUS_DISABLE_STANDARD repairs the Domain profile, the profile queried for
                // isStandardFirewallEnabled.
                auditResults.Add(new FwAuditResult()
                {
                    ResultIdentifier = AuditResultIdentifier.FWSTATUS_DISABLE_STANDARD,
                    RepairAction = this.firewallFacade.GetType().GetMethod("EnableFirewallForProfile"),
                    RepairActionArgs = new object[] { FwProfileType.Domain },
                    Instance = this.firewallFacade,
                    ResultSeverity = AuditResultSeverity.ALERT
                });
            }


            // Standard is reported only when it is a possible profile, and
            // FWSTATUS_DISABLE_PRIVATE carries Standard as its repair argument.
            if (this.possibleProfiles.Contains(FwProfileType.Standard) && !isPrivateFirewallEnabled)
            {
                auditResults.Add(new FwAuditResult()
                {
                    ResultIdentifier = AuditResultIdentifier.FWSTATUS_DISABLE_PRIVATE,
                    RepairAction = this.firewallFacade.GetType().GetMethod("EnableFirewallForProfile"),
                    RepairActionArgs = new object[] { FwProfileType.Standard },
                    Instance = this.firewallFacade,
                    ResultSeverity = AuditResultSeverity.ALERT
                });
            }
        }

        /// <summary>
        /// Audits the firewall configuration inbound connection status.
        /// </summary>
        /// <param name="auditResults">The audit results.</param>
        private void AuditFirewallConfigurationInboundConnectionStatus(List<FwAuditResult> auditResults)
        {
            // If the facade says inbound access is blocked for All, the step returns with no
            // results, so neither the combined nor the per-profile blocked results appear in that
            // case.
            if (this.firewallFacade.IsInboundAccessBlockedForProfile(FwProfileType.All))
            {
                return;
            }

            // isDomainConnectionBlocked holds the Public profile, isPrivateConnectionBlocked the
            // Domain profile and isPublicConnectionBlocked the Standard profile; the results below
            // follow these pairings.
            FwInboundConnectionOption isDomainConnectionBlocked = this.firewallFacade.GetInboundConnectionStatus(FwProfileType.Public);
            FwInboundConnectionOption isPrivateConnectionBlocked = this.firewallFacade.GetInboundConnectionStatus(FwProfileType.Domain);
            FwInboundConnectionOption isPublicConnectionBlocked = this.firewallFacade.GetInboundConnectionStatus(FwProfileType.Standard);

            // Becomes true when every considered profile is BLOCK, and then one combined result
            // replaces the per-profile ones.
            bool result = false;
            if (this.possibleProfiles.Contains(FwProfileType.Standard) && isPublicConnectionBlocked == FwInboundConnectionOption.BLOCK &&
                isDomainConnectionBlocked == FwInboundConnectionOption.BLOCK && isPrivateConnectionBlocked == FwInboundConnectionOption.BLOCK)
            {
                result = true;
            }
            else if (!this.possibleProfiles.Contains(FwProfileType.Standard) && isDomainConnectionBlocked == FwInboundConnectionOption.BLOCK && 
                isPrivateConnectionBlocked == FwInboundConnectionOption.BLOCK)
            {
                //no Standard Profile
                result = true;
            }           

            if (result)
            {
                // The combined repair sets inbound connections to ALLOW for All in a single call.
                auditResults.Add(new FwAuditResult()
                {
                    ResultIdentifier = AuditResultIdentifier.INBOUND_BLOCK_ALL,
                    RepairAction = this.firewallFacade.GetType().GetMethod("SetInboudConnectionStatus"),
                    RepairActionArgs = new object[] { FwProfileType.All, FwInboundConnectionOption.ALLOW },
                    Instance = this.firewallFacade,
                    ResultSeverity = AuditResultSeverity.ALERT
                });
            }
            else
            {
                // Reached only when at least one considered profile is not BLOCK; each blocked one
                // gets its own result with ALLOW as the repair. Example: Public BLOCK and Domain
                // ALLOW gives only INBOUND_BLOCK_PUBLIC.
                if (isDomainConnectionBlocked == FwInboundConnectionOption.BLOCK)
                {
                    auditResults.Add(new FwAuditResult()
                    {
                        ResultIdentifier = AuditResultIdentifier.INBOUND_BLOCK_PUBLIC,
                        RepairAction = this.firewallFacade.GetType().GetMethod("SetInboudConnectionStatus"),
                        RepairActionArgs = new object[] { FwProfileType.Public, FwInboundConnectionOption.ALLOW },
                        Instance = this.firewallFacade,
                        ResultSeverity = AuditResultSeverity.ALERT
                    });
                }

                if (isPrivateConnectionBlocked == FwInboundConnectionOption.BLOCK)
                {
                    auditResults.Add(new FwAuditResult()
                    {
                        ResultIdentifier = AuditResultIdentifier.INBOUND_BLOCK_PRIVATE,
                        RepairAction = this.firewallFacade.GetType().GetMethod("SetInboudConnectionStatus"),
                        RepairActionArgs = new object[] { FwProfileType.Domain, FwInboundConnectionOption.ALLOW },
                        Instance = this.firewallFacade,
                        ResultSeverity = AuditResultSeverity.ALERT
                    });
                }

                // As in the status check, the Standard profile is reported only when it is
                // possible.
                if (this.possibleProfiles.Contains(FwProfileType.Standard) && isPublicConnectionBlocked == FwInboundConnectionOption.BLOCK)
                {
                    auditResults.Add(new FwAuditResult()
                    {
                        ResultIdentifier = AuditResultIdentifier.INBOUND_BLOCK_STANDARD,
                        RepairAction = this.firewallFacade.GetType().GetMethod("SetInboudConnectionStatus"),
                        RepairActionArgs = new object[] { FwProfileType.Standard, FwInboundConnectionOption.ALLOW },
                        Instance = this.firewallFacade,
                        ResultSeverity = AuditResultSeverity.ALERT
                    });
                }
            }
        }

        /// <summary>
        /// Audits the firewall rules dead rules.
        /// </summary>
        /// <param name="auditResults">The audit results.</param>
        private void AuditFirewallRulesDeadRules(List<FwAuditResult> auditResults)
        {
            // Shares this auditor's facade. appRules is not disposed, because its Dispose would
            // also dispose the shared facade.
            var appRules = new ApplicationRules(this.firewallFacade);
            // Grouping leaves out rules without ExeInfo, rules classified OtherProduct and rules
            // with a blank application name, so those are never reported by this check.
            var appsRules = appRules.GetGroupedApplicationRules();
            foreach (var app in appsRules)
            {
                // Programs whose file exists produce no results.
                if (!app.FileExists)
                {
                    //File does not exist 
                    //this is interesting for the case: PROGRAM_UNINSTALLED
                    //application => remove all rules.
                    foreach(var rule in app.Rules)
                    {
                        // One INFORMAL result per rule of the missing program, each with
                        // DeleteRule and that rule as argument, so applying all of them removes
                        // every grouped rule of that program.
                        auditResults.Add(new FwAuditResult()
                        {
                            ResultIdentifier = AuditResultIdentifier.PROGRAM_UNINSTALLED,
                            RepairAction = this.firewallFacade.GetType().GetMethod("DeleteRule"),
                            RepairActionArgs = new object[] { rule },
                            Instance = this.firewallFacade,
                            AffectedRule = rule,
                            ResultSeverity = AuditResultSeverity.INFORMAL
                        });
                    }                    
                }
            }
        }
    }
}
