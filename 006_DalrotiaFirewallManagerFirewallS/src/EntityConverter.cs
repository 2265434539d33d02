/*
 * Turns Windows Firewall COM rules (NetFwTypeLib) into FwRule entities and maps the profile,
 * action and direction enums between the COM types and this program's own types, in both
 * directions. GetFwRule copies each property from the COM rule, then ClassifyRule sets
 * Classification from the application path. Only rules not classified as System get an
 * ExecutableInfo. Each enum converter throws ArgumentException for any value it does not list, and
 * such an error passes out of GetFwRule unhandled.
 */
using System;
using System.Globalization;
using Dalrotia.FirewallManager.Core.DataTypes.Entities;
using Dalrotia.Shared.Core.Extensions;
using Dalrotia.Shared.Core.Utils;
using NetFwTypeLib;

namespace Dalrotia.FirewallManager.FirewallSdk
{
    public static class EntityConverter
    {
       
        /// <summary>
        /// Each call gives the entity a new Guid and keeps the source COM object in ContextInfo.
        /// Classification starts at its default and ExeInfo starts null, so that ClassifyRule and
        /// the check below can fill them in.
        /// </summary>
        public static FwRule GetFwRule(INetFwRule rule)
        {
            var r = new FwRule
            {
                Guid = Misc.NewGuid(),
                ContextInfo = rule,
                Action = ConvertFwAction(rule.Action),
                ApplicationName = rule.ApplicationName,
                Classification = default(RuleClassification),
                ExeInfo = null,
                Description = rule.Description,
                Direction = ConvertFwRuleDirection(rule.Direction),
                EdgeTraversal = rule.EdgeTraversal,
                Enabled = rule.Enabled,
                Grouping = RegistryRules.GetMicrosoftResourceString(rule.Grouping),
                IcmpTypesAndCodes = rule.IcmpTypesAndCodes,
                Interfaces = StringExtensions.ToStringArray(rule.Interfaces),
                InterfaceTypes = rule.InterfaceTypes,
                LocalAddresses = rule.LocalAddresses,
                LocalPorts = rule.LocalPorts,
                Name = rule.Name,
                Profiles = rule.Profiles,
                Protocol = rule.Protocol,
                RemoteAddresses = rule.RemoteAddresses,
                RemotePorts = rule.RemotePorts,
                ServiceName = rule.serviceName
            };

            // ClassifyRule must run before the check below, because that check reads the
            // Classification it sets.
            ClassifyRule(r);
            // If ApplicationName is null, ClassifyRule leaves the default classification, so
            // whether ExeInfo is built then depends on that default value.
            if (r.Classification != RuleClassification.System)
            {
                r.ExeInfo = new ExecutableInfo(rule.ApplicationName);
            }
            return r;
        }



        /// <summary>
        /// The checks run in a fixed order and the first match wins, so a path under the Windows
        /// folder becomes System even if a later prefix would also match. Only the Windows-folder
        /// test is case-sensitive; the other prefix tests ignore case using the invariant culture.
        /// </summary>
        internal static void ClassifyRule(FwRule rule)
        {
            if (rule.ApplicationName == null)
            {
                return;
            }


            // Because the name is upper-cased first, "System", "system" and "SYSTEM" all match.
            if (rule.ApplicationName.ToUpper() == "SYSTEM")
            {

                rule.Classification = RuleClassification.System;
                return;
            }

            var winPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows); //C:\Windows
            if (rule.ApplicationName.StartsWith(winPath))
            {
                rule.Classification = RuleClassification.System;
                return;
            }
            var pf86Dir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            // For example, "C:\Program Files (x86)" becomes "C:\Program Files", so paths under
            // either Program Files root are classed as OS.
            var pf32Dir = pf86Dir.Replace(" (x86)", string.Empty);
            if (rule.ApplicationName.StartsWith(pf86Dir, true, CultureInfo.InvariantCulture) ||
                rule.ApplicationName.StartsWith(pf32Dir, true, CultureInfo.InvariantCulture))
            {
                rule.Classification = RuleClassification.OS;
                return;
            }

            // For example, "C:\Users\<name>" with UserName "<name>" becomes "C:\Users", so a path
            // under any user's profile folder matches, not only the current user's.
            var usrDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
                .Replace(@"\" + Environment.UserName, string.Empty);

            if (rule.ApplicationName.StartsWith(usrDir, true, CultureInfo.InvariantCulture))
            {
                rule.Classification = RuleClassification.OS;
                return;
            }

            // Any path that matches none of the prefixes above is classed as Unknown.
            rule.Classification = RuleClassification.Unknown;
        }


        /// <summary>
        /// The FwProfileType values listed here map one-to-one to the COM profile flags. Any other
        /// value throws ArgumentException.
        /// </summary>
        internal static NET_FW_PROFILE_TYPE2_ ConvertFwProfileType(FwProfileType pt) 
        {
            switch (pt)
            {
                case FwProfileType.Domain:
                    return NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN;
                case FwProfileType.Private:
                    return NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE;
                case FwProfileType.Public:
                    return NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC;
                case FwProfileType.All:
                    return NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL;
                default:
                    throw new ArgumentException( "Invalid profile type", "ProfileType");
            }
        }

        internal static FwProfileType ConvertFwProfileType(NET_FW_PROFILE_TYPE2_ pt)
        {
            switch (pt)
            {
                case NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN:
                    return FwProfileType.Domain;
                case NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE:
                    return FwProfileType.Private;
                case NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC:
                    return FwProfileType.Public;
                case NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL:
                    return FwProfileType.All;
                default:
                    throw new ArgumentException("Invalid profile type", "ProfileType");
            }
        }

        internal static NET_FW_ACTION_ ConvertFwAction(FwAction at)
        {
            switch (at)
            {
                case FwAction.Allow:
                    return NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                case FwAction.Block:
                    return NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
                case FwAction.NotSpecified:
                    // NotSpecified is stored as the COM MAX value, and the reverse converter maps
                    // MAX back to NotSpecified, so a round trip keeps it unchanged.
                    return NET_FW_ACTION_.NET_FW_ACTION_MAX;
                default:
                    throw new ArgumentException("Invalid rule action", "Action");
            }
        }


        internal static FwAction ConvertFwAction(NET_FW_ACTION_ pt)
        {
            switch (pt)
            {
                case NET_FW_ACTION_.NET_FW_ACTION_ALLOW:
                    return FwAction.Allow;
                case NET_FW_ACTION_.NET_FW_ACTION_BLOCK:
                    return FwAction.Block;
                case NET_FW_ACTION_.NET_FW_ACTION_MAX:
                    return FwAction.NotSpecified;
                default:
                    throw new ArgumentException("Invalid rule action", "Action");
            }
        }


        /// <summary>
        /// Only the inbound and outbound values are accepted. Any other COM direction value throws
        /// here, which also makes GetFwRule throw.
        /// </summary>
        internal static FwRuleDirection ConvertFwRuleDirection(NET_FW_RULE_DIRECTION_ dt)
        {
            switch (dt)
            {
                case NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN:
                    return FwRuleDirection.Inbound;
                case NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT:
                    return FwRuleDirection.Outbound;
                default:
                    throw new ArgumentException("Invalid rule direction", "Direction");
            }
        }


        internal static NET_FW_RULE_DIRECTION_ ConvertFwRuleDirection(FwRuleDirection dt)
        {
            switch (dt)
            {
                case FwRuleDirection.Inbound:
                    return NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                case FwRuleDirection.Outbound:
                    return NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT;
                default:
                    throw new ArgumentException("Invalid rule direction", "Direction");
            }
        }
    }

}
