/*
 * Shared data types of the Firewall Manager, covering enums for profiles, actions, directions and
 * audit results, plus entities for rules, programs, audit findings, event log records and string
 * tables. Also here are the interfaces for the firewall SDK, the auditor, the HTML view and the
 * main window. Rules and allow-list entries hold profiles as a plain int bit mask of FwProfileType
 * values rather than the enum. The view-facing classes mark non-data members with ScriptIgnore, so
 * JavaScriptSerializer leaves them out of the JSON sent to the page. An audit finding carries its
 * own repair as a reflected method, instance and arguments, so callers can repair it without
 * knowing which check produced it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Web.Script.Serialization;
using Dalrotia.FirewallManager.Core.DataTypes.Entities;

namespace Dalrotia.FirewallManager.Core.DataTypes.Entities
{
    /// <summary>Profile values match NET_FW_PROFILE_TYPE2_; Standard is the older name of Private.</summary>
    public enum FwProfileType { Domain = 1, Private = 2, Standard = Private, Public = 4, All = 2147483647 }

    /// <summary>
    /// Block is 0, so a new FwRule starts as Block until Action is set.
    /// </summary>
    public enum FwAction { Block, Allow, NotSpecified }

    /// <summary>
    /// Flags values: a rule for both directions would be Inbound | Outbound = 3.
    /// </summary>
    [Flags]
    public enum FwRuleDirection { Inbound = 1, Outbound = 2 }

    /// <summary>Declared in the order programs are listed: applications first.</summary>
    public enum RuleClassification { Unknown, Application, OS, System, OtherProduct }

    /// <summary>ALLOW: inbound follows the rules; BLOCK: all inbound connections are blocked.</summary>
    public enum FwInboundConnectionOption { ALLOW, BLOCK }

    /// <summary>
    /// INFORMAL is 0 and therefore the default severity of a new FwAuditResult.
    /// </summary>
    public enum AuditResultSeverity { INFORMAL, ALERT }

    /// <summary>
    /// Identifiers combine a condition, firewall disabled or inbound blocked, with all profiles or
    /// one profile. The STANDARD and PRIVATE variants are separate values even though FwProfileType
    /// gives Standard and Private the same value, 2.
    /// </summary>
    public enum AuditResultIdentifier
    {
        FWSTATUS_DISABLE_ALL, FWSTATUS_DISABLE_PUBLIC, FWSTATUS_DISABLE_STANDARD, FWSTATUS_DISABLE_PRIVATE,
        INBOUND_BLOCK_ALL, INBOUND_BLOCK_PUBLIC, INBOUND_BLOCK_PRIVATE, INBOUND_BLOCK_STANDARD,
        PROGRAM_UNINSTALLED
    }

    public enum LogFolderType { Application, System, Security, Firewall }

    /// <summary>
    /// None is 0, the default.
    /// </summary>
    public enum LogSeverityType { None, Critical, Error, Warning, Information, Verbose }

    /// <summary>
    /// A firewall rule copied into plain properties. Most settings are strings or ints as the
    /// firewall holds them, not parsed values.
    /// </summary>
    public class FwRule
    {
        public string Guid { get; set; }
        /// <summary>
        /// Kept out of the serialized JSON; holds whatever object the SDK attaches to the rule.
        /// </summary>
        [ScriptIgnore] public object ContextInfo { get; set; }
        public FwAction Action { get; set; }
        public string ApplicationName { get; set; }
        public RuleClassification Classification { get; set; }
        public ExecutableInfo ExeInfo { get; set; }
        public string Description { get; set; }
        public FwRuleDirection Direction { get; set; }
        public bool EdgeTraversal { get; set; }
        public bool Enabled { get; set; }
        public string Grouping { get; set; }
        public string IcmpTypesAndCodes { get; set; }
        public string[] Interfaces { get; set; }
        public string InterfaceTypes { get; set; }
        public string LocalAddresses { get; set; }
        public string LocalPorts { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A bit mask of FwProfileType values: Domain | Public = 1 | 4 = 5, and 6 means Private and
        /// Public.
        /// </summary>
        public int Profiles { get; set; }
        public int Protocol { get; set; }
        public string RemoteAddresses { get; set; }
        public string RemotePorts { get; set; }
        public string ServiceName { get; set; }
    }

    /// <summary>A program file as shown next to its rules.</summary>
    public class ExecutableInfo
    {
        /// <summary>
        /// Parameterless constructor for deserialization; leaves all properties at their defaults.
        /// </summary>
        public ExecutableInfo() { }

        /// <summary>
        /// Reads version information only when the file exists. ProductName falls back to the file
        /// name without extension, so a missing "C:\\Tools\\app.exe" gives "app", and a null path
        /// gives "".
        /// </summary>
        public ExecutableInfo(string path)
        {
            Path = path;
            // Null or empty paths count as missing without touching the file system.
            FileExists = !string.IsNullOrEmpty(path) && File.Exists(path);
            var info = FileExists ? FileVersionInfo.GetVersionInfo(path) : null;
            ProductName = string.IsNullOrEmpty(info?.ProductName) ? System.IO.Path.GetFileNameWithoutExtension(path ?? string.Empty) : info.ProductName;
            // Null whenever the file is missing.
            CompanyName = info?.CompanyName;
        }

        public string Path { get; set; }
        public bool FileExists { get; set; }
        public string ProductName { get; set; }
        public string CompanyName { get; set; }
    }

    /// <summary>
    /// One program with the rules that apply to it. FileExists and ProductName are read through
    /// ExeInfo, giving false and null when ExeInfo is null.
    /// </summary>
    public class FwProgram
    {
        public FwProgram() { }

        public FwProgram(ExecutableInfo exeInfo)
        {
            ExeInfo = exeInfo;
        }

        /// <summary>
        /// Made new for every instance, so two objects for the same executable never share this id.
        /// </summary>
        public Guid InternalGuid { get; set; } = Guid.NewGuid();
        public ExecutableInfo ExeInfo { get; set; }
        public RuleClassification Classification { get; set; }
        public bool FileExists => ExeInfo?.FileExists ?? false;
        public string ProductName => ExeInfo?.ProductName;
        /// <summary>
        /// Plain settable counts, not computed from Rules; whoever fills Rules must keep them in
        /// step.
        /// </summary>
        public int InCount { get; set; }
        public int OutCount { get; set; }
        public List<FwRule> Rules { get; set; } = new List<FwRule>();
    }

    /// <summary>
    /// Same shape as the arguments of IFirewallSdk.AddProgramException: name, path and the profile
    /// bit mask.
    /// </summary>
    public class FwAllowProgram
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public int Profiles { get; set; }
    }

    /// <summary>One audit finding; the repair is a facade method called with the stored arguments.</summary>
    public class FwAuditResult
    {
        /// <summary>
        /// A new GUID for each finding, giving the view a key to refer back to it.
        /// </summary>
        public string Guid { get; set; } = System.Guid.NewGuid().ToString();
        public AuditResultIdentifier ResultIdentifier { get; set; }
        public AuditResultSeverity ResultSeverity { get; set; }
        public FwRule AffectedRule { get; set; }
        /// <summary>
        /// These three are kept out of the JSON because reflection objects cannot be serialized.
        /// </summary>
        [ScriptIgnore] public MethodInfo RepairAction { get; set; }
        [ScriptIgnore] public object[] RepairActionArgs { get; set; }
        [ScriptIgnore] public object Instance { get; set; }

        /// <summary>
        /// Calls RepairAction on Instance with RepairActionArgs; a static method can use a null
        /// Instance, and an exception thrown by the repair arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        public void ExecuteRepairAction() => RepairAction.Invoke(Instance, RepairActionArgs);
    }

    public class EventLogInfo
    {
        public int Id { get; set; }
        public string DescriptionResourceId { get; set; }
    }

    /// <summary>
    /// One event log entry prepared for the view; Occurrence and EventRecord are nullable for
    /// entries that lack them.
    /// </summary>
    public class EventLogObject
    {
        public string Guid { get; set; }
        public string Level { get; set; }
        public DateTime? Occurrence { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The HTML formatter encodes this title and DescriptionContent into the event block.
        /// </summary>
        public string DescriptionTitel { get; set; }
        public string DescriptionContent { get; set; }
        public string Message { get; set; }
        public string SourceIpAddress { get; set; }
        public string DestinationIpAddress { get; set; }
        public string Source { get; set; }
        public string TaskCategory { get; set; }
        public long? EventRecord { get; set; }
        public int EventId { get; set; }
        public string ApplicationPath { get; set; }
        public string ModifyingApplication { get; set; }
        public string ModifyingApplicationIconString { get; set; }
        public string ModifyingUserSid { get; set; }
        public string ModifyingUserName { get; set; }
        /// <summary>
        /// A long rather than the int used by FwRule.Profiles.
        /// </summary>
        public long Profiles { get; set; }
        public string EventData { get; set; }
        public string HtmlContent { get; set; }
        public string XmlInfo { get; set; }
    }

    public class Languages
    {
        public string CultureName { get; set; }
        public string ResourceData { get; set; }
        public bool IsCurrent { get; set; }
    }
}

namespace Dalrotia.FirewallManager.Core.DataTypes.Interfaces
{
    public interface IFirewallAuditor
    {
        List<FwAuditResult> AuditFirewall();
    }

    /// <summary>
    /// Operations on the platform firewall. Profile queries and settings take one FwProfileType,
    /// while rule operations take a whole FwRule.
    /// </summary>
    public interface IFirewallSdk : IDisposable
    {
        bool IsFirewallEnabledForProfile(FwProfileType profile);
        void EnableFirewallForProfile(FwProfileType profile);
        void DisableFirewallForProfile(FwProfileType profile);
        bool AreNotificationsEnabledForProfile(FwProfileType profile);
        void EnableNotificationsForProfile(FwProfileType profile);
        void DisableNotificationsForProfile(FwProfileType profile);
        bool IsInboundAccessBlockedForProfile(FwProfileType profile);
        FwInboundConnectionOption GetInboundConnectionStatus(FwProfileType profile);
        void SetInboudConnectionStatus(FwProfileType profile, FwInboundConnectionOption option);
        IList<FwProfileType> GetPossibleProfiles();
        IList<FwProfileType> GetActiveProfiles();
        bool IsDomainManaged();
        IList<FwRule> GetAllRules();
        void RefreshCache();
        void AddRule(FwRule rule);
        void ChangeRule(FwRule rule);
        void DeleteRule(FwRule rule);
        void AddProgramException(string name, string path, int profiles);
    }
}

namespace Dalrotia.FirewallManager.Core.DataTypes.Entities
{
    public class StringTableData
    {
        /// <summary>
        /// Starts as an empty list, so a new instance never has a null table.
        /// </summary>
        public List<StringTableItem> StringTable { get; set; } = new List<StringTableItem>();

        public class StringTableItem
        {
            public string Id { get; set; }
            public string Value { get; set; }
        }
    }

    public class StringHelpTableData
    {
        /// <summary>
        /// Same pattern as StringTableData, with a title and description per id instead of one
        /// value.
        /// </summary>
        public List<StringHelpTableItem> StringTable { get; set; } = new List<StringHelpTableItem>();

        public class StringHelpTableItem
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
        }
    }
}

namespace Dalrotia.FirewallManager.Core.DataTypes.Interfaces
{
    /// <summary>The HTML view of the Firewall Manager window, as the script bridge drives it.</summary>
    public interface IBrowserControl
    {
        /// <summary>
        /// Takes a Windows Forms MethodInvoker, tying the view contract to Windows Forms.
        /// </summary>
        void InvokeIfNecessary(System.Windows.Forms.MethodInvoker action);
        object ExecuteScript(string functionName, params object[] args);
        object ExecuteCallback(object callback, object[] args);
    }

    /// <summary>The Firewall Manager main window.</summary>
    public interface IMainApplication
    {
        void InvokeIfNecessary(System.Windows.Forms.MethodInvoker action);
        void MoveMe();
        void CloseMe();
        void MinimizeMe();
    }
}
