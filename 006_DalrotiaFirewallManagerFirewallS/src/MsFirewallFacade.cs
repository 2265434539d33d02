/*
 * Presents the Windows Firewall policy object through the application's own profile, rule and
 * action types. A profile value of All fans out over Domain, Private and Public. Reads then hold
 * only when every profile agrees, and writes go to each profile. Rules read from the policy are
 * converted by EntityConverter and cached until the next change made here. ChangeRule and
 * DeleteRule work on the COM rule kept in FwRule.ContextInfo, which AddRule stores there. Firewall
 * objects are made by ProgID through an IInstanceFactory, so a different factory can be passed to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.FirewallManager.Core.DataTypes.Entities;
using Dalrotia.FirewallManager.Core.DataTypes.Interfaces;
using NetFwTypeLib;

namespace Dalrotia.FirewallManager.FirewallSdk
{
    public interface IInstanceFactory
    {
        /// <summary>
        /// Returns a new object for a ProgID; ProgIdInstanceFactory gives null when none matches.
        /// </summary>
        object GetInstance(string typeName);
    }

    /// <summary>
    /// Creates the firewall objects by ProgID from the classes of the firewall library (NetFwTypeLib) that carry
    /// that ProgID, as COM would; under Mono there is no COM activation for InstanceFactory to use.
    /// </summary>
    public class ProgIdInstanceFactory : IInstanceFactory
    {
        public object GetInstance(string typeName)
        {
            // Scans every type of the firewall interop assembly for a ProgIdAttribute equal to
            // typeName, compared by exact, case-sensitive match, and takes the first match.
            var type = typeof(INetFwPolicy2).Assembly.GetTypes().FirstOrDefault(t =>
                t.GetCustomAttributes(typeof(System.Runtime.InteropServices.ProgIdAttribute), false)
                    .Cast<System.Runtime.InteropServices.ProgIdAttribute>().Any(a => a.Value == typeName));
            return type == null ? null : Activator.CreateInstance(type);
        }
    }

    public static class SdkFactory
    {
        /// <summary>
        /// Each call builds a new facade with its own policy object and an empty rule cache.
        /// </summary>
        public static IFirewallSdk GetFirewallSdk() => new MsFirewallFacade();

        public static IFirewallAuditor GetFirewallAuditor() => new FirewallAuditor();
    }

    /// <summary>
    /// The Windows Firewall (INetFwPolicy2) seen through the application's own types. Rules read
    /// are cached until RefreshCache or a change made through this facade.
    /// </summary>
    public class MsFirewallFacade : IFirewallSdk
    {
        /// <summary>
        /// The three real profiles; All is deliberately absent so that Each can expand to them.
        /// </summary>
        private static readonly FwProfileType[] SingleProfiles = { FwProfileType.Domain, FwProfileType.Private, FwProfileType.Public };
        private readonly IInstanceFactory _factory;
        private INetFwPolicy2 _policy;
        /// <summary>
        /// Null means the rules have not been read since the last change or refresh.
        /// </summary>
        private IList<FwRule> _rules;

        public MsFirewallFacade() : this(new ProgIdInstanceFactory())
        {
        }

        public MsFirewallFacade(IInstanceFactory factory)
        {
            _factory = factory;
            // Any later call depends on this object; the cast throws if the factory returns an
            // object of the wrong type.
            _policy = (INetFwPolicy2)factory.GetInstance("HNetCfg.FwPolicy2");
        }

        /// <summary>
        /// With All, the result is true only if every profile is on; Domain on with Public off
        /// gives false.
        /// </summary>
        public bool IsFirewallEnabledForProfile(FwProfileType profile) => Each(profile).All(p => _policy.get_FirewallEnabled(p));
        public void EnableFirewallForProfile(FwProfileType profile) => Set(profile, p => _policy.set_FirewallEnabled(p, true));
        public void DisableFirewallForProfile(FwProfileType profile) => Set(profile, p => _policy.set_FirewallEnabled(p, false));
        public bool AreNotificationsEnabledForProfile(FwProfileType profile) => Each(profile).All(p => !_policy.get_NotificationsDisabled(p));
        public void EnableNotificationsForProfile(FwProfileType profile) => Set(profile, p => _policy.set_NotificationsDisabled(p, false));
        public void DisableNotificationsForProfile(FwProfileType profile) => Set(profile, p => _policy.set_NotificationsDisabled(p, true));

        /// <summary>True when inbound connections are refused by default and not all blocked outright.</summary>
        public bool IsInboundAccessBlockedForProfile(FwProfileType profile) =>
            Each(profile).All(p => _policy.get_DefaultInboundAction(p) == NET_FW_ACTION_.NET_FW_ACTION_BLOCK && !_policy.get_BlockAllInboundTraffic(p));

        /// <summary>
        /// BLOCK only when every profile blocks all inbound traffic; a mixed state reports ALLOW.
        /// </summary>
        public FwInboundConnectionOption GetInboundConnectionStatus(FwProfileType profile) =>
            Each(profile).All(p => _policy.get_BlockAllInboundTraffic(p)) ? FwInboundConnectionOption.BLOCK : FwInboundConnectionOption.ALLOW;

        public void SetInboudConnectionStatus(FwProfileType profile, FwInboundConnectionOption option) =>
            Set(profile, p => _policy.set_BlockAllInboundTraffic(p, option == FwInboundConnectionOption.BLOCK));

        public IList<FwProfileType> GetPossibleProfiles() => SingleProfiles.ToList();

        /// <summary>
        /// Each profile is tested as a bit of the CurrentProfileTypes mask, so several can be
        /// active at once.
        /// </summary>
        public IList<FwProfileType> GetActiveProfiles() =>
            SingleProfiles.Where(p => (_policy.CurrentProfileTypes & (int)p) != 0).ToList();

        /// <summary>
        /// Only the group-policy override state counts as managed; every other modify state gives
        /// false.
        /// </summary>
        public bool IsDomainManaged() => _policy.LocalPolicyModifyState == NET_FW_MODIFY_STATE_.NET_FW_MODIFY_STATE_GP_OVERRIDE;

        /// <summary>
        /// Later calls return this same list instance until RefreshCache, so every caller shares
        /// it.
        /// </summary>
        public IList<FwRule> GetAllRules() =>
            _rules ?? (_rules = _policy.Rules.Cast<INetFwRule>().Select(EntityConverter.GetFwRule).ToList());

        public void RefreshCache() => _rules = null;

        public void AddRule(FwRule rule)
        {
            var comRule = (INetFwRule)_factory.GetInstance("HNetCfg.FWRule");
            Copy(rule, comRule);
            _policy.Rules.Add(comRule);
            // Stored so that ChangeRule and DeleteRule can reach this COM rule later.
            rule.ContextInfo = comRule;
            RefreshCache();
        }

        public void ChangeRule(FwRule rule)
        {
            // Copy writes straight onto the COM rule, so nothing is removed or re-added here.
            Copy(rule, (INetFwRule)rule.ContextInfo);
            RefreshCache();
        }

        /// <summary>Removes the very rule read earlier, even where other rules share its name.</summary>
        public void DeleteRule(FwRule rule)
        {
            var target = (INetFwRule)rule.ContextInfo;
            // Rules.Remove works by name only. To drop one of several rules with the same name,
            // all of them are removed and the others put back. Example: three rules named "X" with
            // the target second; all three go, then the first and third are added again.
            var sameName = _policy.Rules.Cast<INetFwRule>().Where(r => r.Name == rule.Name).ToList();
            foreach (var other in sameName) _policy.Rules.Remove(other.Name);
            foreach (var other in sameName.Where(r => !ReferenceEquals(r, target))) _policy.Rules.Add(other);
            RefreshCache();
        }

        /// <summary>Allows the program in both directions for the given profiles.</summary>
        public void AddProgramException(string name, string path, int profiles)
        {
            // Produces two rules of the same name, one inbound and one outbound. 256 is the "any
            // protocol" value, and profiles is passed through as a bitmask.
            foreach (var direction in new[] { FwRuleDirection.Inbound, FwRuleDirection.Outbound })
            {
                AddRule(new FwRule
                {
                    Name = name, ApplicationName = path, Action = FwAction.Allow, Direction = direction,
                    Enabled = true, Profiles = profiles, Protocol = 256, Classification = RuleClassification.Application
                });
            }
        }

        /// <summary>
        /// Only drops the reference; any later call on this facade throws a NullReferenceException.
        /// </summary>
        public void Dispose() => _policy = null;

        private static void Copy(FwRule from, INetFwRule to)
        {
            to.Name = from.Name;
            to.Description = from.Description;
            to.ApplicationName = from.ApplicationName;
            to.serviceName = from.ServiceName;
            // Protocol is set before the ports because the firewall accepts ports only for a
            // protocol that has them, such as TCP or UDP. A protocol of 0 is sent as 256, any.
            to.Protocol = from.Protocol == 0 ? 256 : from.Protocol;
            // Empty ports and addresses are skipped, so the COM rule keeps its current value for
            // them.
            if (!string.IsNullOrEmpty(from.LocalPorts)) to.LocalPorts = from.LocalPorts;
            if (!string.IsNullOrEmpty(from.RemotePorts)) to.RemotePorts = from.RemotePorts;
            if (!string.IsNullOrEmpty(from.LocalAddresses)) to.LocalAddresses = from.LocalAddresses;
            if (!string.IsNullOrEmpty(from.RemoteAddresses)) to.RemoteAddresses = from.RemoteAddresses;
            to.Direction = EntityConverter.ConvertFwRuleDirection(from.Direction);
            to.Action = EntityConverter.ConvertFwAction(from.Action);
            to.Enabled = from.Enabled;
            to.Grouping = from.Grouping;
            to.EdgeTraversal = from.EdgeTraversal;
            // Zero leaves the rule's existing profiles in place.
            if (from.Profiles != 0) to.Profiles = from.Profiles;
        }

        private void Set(FwProfileType profile, Action<NET_FW_PROFILE_TYPE2_> change)
        {
            foreach (var p in Each(profile)) change(p);
        }

        /// <summary>
        /// All expands to the three single profiles; any other value is converted on its own.
        /// </summary>
        private static IEnumerable<NET_FW_PROFILE_TYPE2_> Each(FwProfileType profile) =>
            (profile == FwProfileType.All ? SingleProfiles : new[] { profile }).Select(EntityConverter.ConvertFwProfileType);
    }
}
