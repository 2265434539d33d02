// Replacement for the Windows Firewall COM interop library NetFwTypeLib: the interfaces and enums
// the Firewall Manager calls, plus in-memory policy/rule classes standing in for the
// HNetCfg.FwPolicy2 and HNetCfg.FWRule COM objects. Indexed COM properties appear as get_/set_
// methods, as in the interop assembly.
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    public enum NET_FW_PROFILE_TYPE2_ { NET_FW_PROFILE2_DOMAIN = 1, NET_FW_PROFILE2_PRIVATE = 2, NET_FW_PROFILE2_PUBLIC = 4, NET_FW_PROFILE2_ALL = 2147483647 }
    public enum NET_FW_ACTION_ { NET_FW_ACTION_BLOCK = 0, NET_FW_ACTION_ALLOW = 1, NET_FW_ACTION_MAX = 2 }
    public enum NET_FW_RULE_DIRECTION_ { NET_FW_RULE_DIR_IN = 1, NET_FW_RULE_DIR_OUT = 2, NET_FW_RULE_DIR_MAX = 3 }
    public enum NET_FW_MODIFY_STATE_ { NET_FW_MODIFY_STATE_OK = 0, NET_FW_MODIFY_STATE_GP_OVERRIDE = 1, NET_FW_MODIFY_STATE_INBOUND_BLOCKED = 2 }

    public interface INetFwRule
    {
        string Name { get; set; }
        string Description { get; set; }
        string ApplicationName { get; set; }
        string serviceName { get; set; }
        int Protocol { get; set; }
        string LocalPorts { get; set; }
        string RemotePorts { get; set; }
        string LocalAddresses { get; set; }
        string RemoteAddresses { get; set; }
        string IcmpTypesAndCodes { get; set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        object Interfaces { get; set; }
        string InterfaceTypes { get; set; }
        bool Enabled { get; set; }
        string Grouping { get; set; }
        int Profiles { get; set; }
        bool EdgeTraversal { get; set; }
        NET_FW_ACTION_ Action { get; set; }
    }

    public interface INetFwRules : IEnumerable
    {
        int Count { get; }
        void Add(INetFwRule rule);
        void Remove(string name);
        INetFwRule Item(string name);
    }

    public interface INetFwPolicy2
    {
        int CurrentProfileTypes { get; }
        bool get_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType);
        void set_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType, bool value);
        bool get_NotificationsDisabled(NET_FW_PROFILE_TYPE2_ profileType);
        void set_NotificationsDisabled(NET_FW_PROFILE_TYPE2_ profileType, bool value);
        bool get_BlockAllInboundTraffic(NET_FW_PROFILE_TYPE2_ profileType);
        void set_BlockAllInboundTraffic(NET_FW_PROFILE_TYPE2_ profileType, bool value);
        NET_FW_ACTION_ get_DefaultInboundAction(NET_FW_PROFILE_TYPE2_ profileType);
        void set_DefaultInboundAction(NET_FW_PROFILE_TYPE2_ profileType, NET_FW_ACTION_ value);
        NET_FW_MODIFY_STATE_ LocalPolicyModifyState { get; }
        INetFwRules Rules { get; }
    }

    [ProgId("HNetCfg.FWRule")]
    public class NetFwRuleClass : INetFwRule
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ApplicationName { get; set; }
        public string serviceName { get; set; }
        public int Protocol { get; set; } = 256;
        public string LocalPorts { get; set; }
        public string RemotePorts { get; set; }
        public string LocalAddresses { get; set; } = "*";
        public string RemoteAddresses { get; set; } = "*";
        public string IcmpTypesAndCodes { get; set; }
        public NET_FW_RULE_DIRECTION_ Direction { get; set; } = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
        public object Interfaces { get; set; }
        public string InterfaceTypes { get; set; } = "All";
        public bool Enabled { get; set; }
        public string Grouping { get; set; }
        public int Profiles { get; set; } = (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL;
        public bool EdgeTraversal { get; set; }
        public NET_FW_ACTION_ Action { get; set; } = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
    }

    /// <summary>Rules kept in a list; names need not be unique, as in Windows.</summary>
    public class NetFwRulesClass : INetFwRules
    {
        private readonly List<INetFwRule> _rules = new List<INetFwRule>();
        public int Count => _rules.Count;
        public void Add(INetFwRule rule) => _rules.Add(rule);
        public void Remove(string name) => _rules.Remove(Item(name));
        public INetFwRule Item(string name) => _rules.FirstOrDefault(r => r.Name == name) ?? throw new FileNotFoundException(name);
        public IEnumerator GetEnumerator() => _rules.ToList().GetEnumerator();
    }

    /// <summary>
    /// Per-profile settings of the three profiles; an ALL query or update covers all three. Like the machine's
    /// firewall, there is one policy per process: every instance shares its settings and rules.
    /// </summary>
    [ProgId("HNetCfg.FwPolicy2")]
    public class NetFwPolicy2Class : INetFwPolicy2
    {
        private static readonly NET_FW_PROFILE_TYPE2_[] Profiles = { NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN, NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC };
        /// <summary>
        /// Settings live only in this process's memory and change nothing on the machine, unlike
        /// the COM policy, which edits and reports the Windows Firewall itself. A setting that was
        /// never set answers the fallback its getter passes (firewall on, notifications shown,
        /// inbound traffic not blocked, default inbound action block) instead of the machine's
        /// value.
        /// </summary>
        private static readonly Dictionary<string, bool> _flags = new Dictionary<string, bool>();
        private static readonly INetFwRules SharedRules = new NetFwRulesClass();

        /// <summary>
        /// This is the private profile unless set here, whereas on Windows this property reports
        /// the machine's active profiles and cannot be set.
        /// </summary>
        public int CurrentProfileTypes { get; set; } = (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE;
        /// <summary>
        /// This is OK unless set here, whereas Windows reports whether group policy or inbound
        /// blocking restricts changes.
        /// </summary>
        public NET_FW_MODIFY_STATE_ LocalPolicyModifyState { get; set; }
        public INetFwRules Rules => SharedRules;

        public bool get_FirewallEnabled(NET_FW_PROFILE_TYPE2_ p) => Get("on", p, true);
        public void set_FirewallEnabled(NET_FW_PROFILE_TYPE2_ p, bool v) => Set("on", p, v);
        public bool get_NotificationsDisabled(NET_FW_PROFILE_TYPE2_ p) => Get("nonotify", p, false);
        public void set_NotificationsDisabled(NET_FW_PROFILE_TYPE2_ p, bool v) => Set("nonotify", p, v);
        public bool get_BlockAllInboundTraffic(NET_FW_PROFILE_TYPE2_ p) => Get("blockall", p, false);
        public void set_BlockAllInboundTraffic(NET_FW_PROFILE_TYPE2_ p, bool v) => Set("blockall", p, v);
        public NET_FW_ACTION_ get_DefaultInboundAction(NET_FW_PROFILE_TYPE2_ p) => Get("inallow", p, false) ? NET_FW_ACTION_.NET_FW_ACTION_ALLOW : NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
        public void set_DefaultInboundAction(NET_FW_PROFILE_TYPE2_ p, NET_FW_ACTION_ v) => Set("inallow", p, v == NET_FW_ACTION_.NET_FW_ACTION_ALLOW);

        private bool Get(string key, NET_FW_PROFILE_TYPE2_ p, bool unset) =>
            Of(p).All(x => _flags.TryGetValue(key + x, out var v) ? v : unset);

        private void Set(string key, NET_FW_PROFILE_TYPE2_ p, bool value)
        {
            foreach (var x in Of(p)) _flags[key + x] = value;
        }

        private static IEnumerable<NET_FW_PROFILE_TYPE2_> Of(NET_FW_PROFILE_TYPE2_ p) =>
            p == NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL ? Profiles : new[] { p };
    }
}
