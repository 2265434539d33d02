/*
 * Argument types for the master scanner, analytics events, privacy, repair, SMART status,
 * statistics, defragmenter, system restore and utility calls, plus two event argument classes.
 * Most derive from DefaultArgs and hold mostly plain settable values. The analytics args store an
 * event's parameters as two parallel lists, Keys and Values. GetParameters pairs those lists back
 * into a dictionary, and the string constructor fills them by matching names against enum members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.Optimizer.Common.Tools;
using Newtonsoft.Json;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class MasterServiceStartCleanArgs : MasterServiceStartArgs
    {
        public MasterScannerMode Mode { get; set; }

        /// <summary>
        /// Starts every instance in Advanced mode after the base constructor runs; a caller wanting
        /// another mode sets Mode after construction.
        /// </summary>
        public MasterServiceStartCleanArgs()
            : base()
        {
            Mode = MasterScannerMode.Advanced;
        }
    }

    [Serializable]
    public class MixpanelSendEventArgs : DefaultArgs
    {
        public MixpanelEventName Name { get; set; }                
        /// <summary>
        /// Keys and Values are parallel: Values[i] belongs to Keys[i]. GetParameters drops
        /// everything if their counts differ.
        /// </summary>
        public List<MixpanelEventKey> Keys { get; set; }
        public List<string> Values { get; set; }

        /// <summary>The view models (140) name a click's section: kept as a Section key/value pair.</summary>
        public string Section
        {
            // Finds the first Section entry in Keys and returns the value at that index, or null
            // when Keys is null or holds no Section.
            get { var i = Keys == null ? -1 : Keys.IndexOf(MixpanelEventKey.Section); return i < 0 ? null : Values[i]; }
            // Creates either list when it is null and appends rather than replaces. Setting
            // Section twice therefore leaves two Section pairs, and the getter still returns the
            // first one.
            set { (Keys = Keys ?? new List<MixpanelEventKey>()).Add(MixpanelEventKey.Section); (Values = Values ?? new List<string>()).Add(value); }
        }

        public MixpanelSendEventArgs()
            : base()
        {
        }

        /// <summary>
        /// Unknown strings fall back to General and None rather than failing. For example, key
        /// "Section" maps to MixpanelEventKey.Section only on an exact, case-sensitive match.
        /// </summary>
        public MixpanelSendEventArgs(string name, string key, string value)
            : base()
        {
            Name = ToMixpanelEventName(name);
            Keys = new List<MixpanelEventKey>() { ToMixpanelEventKey(key) };
            Values = new List<string>() { value };
        }

        public MixpanelSendEventArgs(MixpanelEventName name, MixpanelEventKey key, string value)
            : base()
        {
            Name = name;
            Keys = new List<MixpanelEventKey>() { key };
            Values = new List<string>() { value };
        }

        /// <summary>
        /// Both Selects enumerate the same unmodified dictionary in the same order, so keys and
        /// values stay aligned. A null dictionary throws.
        /// </summary>
        public MixpanelSendEventArgs(MixpanelEventName name, Dictionary<MixpanelEventKey, string> parameters)
            : base()
        {
            Name = name;
            Keys = parameters.Select(item => item.Key).ToList();
            Values = parameters.Select(item => item.Value).ToList();
        }

        /// <summary>
        /// Returns an empty dictionary, not null, when either list is null or the counts differ. A
        /// duplicate key in Keys makes Add throw ArgumentException.
        /// </summary>
        public Dictionary<MixpanelEventKey, string> GetParameters()
        {
            var parameters = new Dictionary<MixpanelEventKey, string>();
            if (Keys != null && Values != null && Keys.Count == Values.Count )
            {
                for (int i = 0; i < Keys.Count; i++)
                {
                    parameters.Add(Keys[i], Values[i]);
                }
            }
            return parameters;
        }

        /// <summary>
        /// Compares each member name by string.Equals, which is ordinal and case-sensitive, so
        /// "general" does not match General. A null value matches nothing and yields General.
        /// </summary>
        MixpanelEventName ToMixpanelEventName(string value)
        {
            foreach (var name in Enum.GetValues(typeof(MixpanelEventName)))
            {
                if (name.ToString().Equals(value))
                {
                    return (MixpanelEventName)name;
                }
            }
            return MixpanelEventName.General;
        }

        /// <summary>
        /// Same lookup as ToMixpanelEventName, with None as the fallback for unmatched strings.
        /// </summary>
        MixpanelEventKey ToMixpanelEventKey(string value)
        {
            foreach (var name in Enum.GetValues(typeof(MixpanelEventKey)))
            {
                if (name.ToString().Equals(value))
                {
                    return (MixpanelEventKey)name;
                }
            }
            return MixpanelEventKey.None;
        }
    }

    [Serializable]
    public class MixpanelProfilePropertyArgs : DefaultArgs
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public MixpanelProfilePropertyArgs()
            : base()
        {
        }
    }

    [Serializable]
    public class PrivacyBrowserGetInfoArgs : DefaultArgs
    {
        public string Id { get; set; }

        public PrivacyBrowserGetInfoArgs()
            : base()
        {
        }
    }

    [Serializable]
    public class RepairStartRepairArgs : DefaultArgs
    {
        public bool ScanWasCanceledBefore { get; set; }

        public int SnapshotId { get; set; }

        public RepairItemsToRepair ItemsToRepair { get; set; }

        // used by the maintenance task (095), declared nowhere: show the results popup after the repair
        public bool PopupRepairResults { get; set; }

        /// <summary>
        /// A public delegate field rather than an event, so any code holding the args can replace
        /// or invoke it. It is not marked NonSerialized.
        /// </summary>
        public EventHandler<RepairedEventArgs> OnRepairFinish;

        public RepairStartRepairArgs()
            : base()
        {
        }
    }

    [Serializable]
    public class RepairedEventArgs : EventArgs
    {
        /// <summary>
        /// Cleaner is the stored value. The get-only CleanerName below is recomputed from it with
        /// ToString on each read, so the two always agree and only Cleaner can be set.
        /// </summary>
        public CleanerName Cleaner { get; set; }

        // read under this name by the maintenance task (095)
        public string CleanerName => Cleaner.ToString();

        public RepairedEventArgs()
            : base()
        {
        }
    }

    [Serializable]
    public class SmartStatusGetStatusArgs : DefaultArgs
    {
        public bool DetailedInfo { get; set; }
        public string DriveSerialNumber { get; set; }

        public SmartStatusGetStatusArgs()
            : base()
        {
        }
    }

    [Serializable]
    public class StatisticsGetCleanerArgs : DefaultArgs
    {
        public String Name { get; set; }
        public StatisticsFilter Filter { get; set; }

        public StatisticsGetCleanerArgs()
            : base()
        {
        }
    }

    [Serializable]
    public class StatisticsGetJunkStatusArgs : DefaultArgs
    {
        public bool Cleaned { get; set; }
        public StatisticsFilter Filter { get; set; }
        public List<string> ScannerNames { get; set; }

        public StatisticsGetJunkStatusArgs()
            : base()
        {
        }
    }

    [Serializable]
    public class StatisticsGetBenefitsArgs : DefaultArgs
    {
        public UserBenefit UserBenefit { get; set; }
        public int MaxItemsCount { get; set; }

        public StatisticsGetBenefitsArgs() : base()
        {
        }
    }

    [Serializable]
    public class DefragmenterDrive
    {
        /// <summary>
        /// A single char, so a drive is named by its letter alone, without colon or path.
        /// </summary>
        public char Drive { get; set; }
        public DefragmenterMode Mode { get; set; }
        public long ItemsCount { get; set; }
        public Fragmentation Fragmentation { get; set; }
    }

    [Serializable]
    public class StartDefragmenterArgs : DefaultArgs
    {
        public DefragRequester Requester { get; set; }

        public List<DefragmenterDrive> Drives { get; set; }
    }

    [Serializable]
    public class CancelDefragmenterArgs : DefaultArgs
    {
        public DefragRequester Requester { get; set; }

        public CancelDefragmenterArgs()
        {
        }
    }

    /// <summary>
    /// Based on EventArgs rather than Message, so it carries none of the Message strings. Unlike
    /// RepairedEventArgs, it lacks the Serializable attribute.
    /// </summary>
    public class DefragmenterProgressEventArgs : EventArgs
    {
        public float Progress { get; set; }
    }

    [Serializable]
    public class TrimDefragmenterArgs : DefaultArgs
    {
        public char Drive { get; set; }

        public TrimDefragmenterArgs() : base()
        {
        }
    }

    [Serializable]
    public class SystemRestoreStartCreateArgs : DefaultArgs
    {
        public String Name { get; set; }

        public SystemRestoreStartCreateArgs()
            : base()
        {
        }
    }

    [Serializable]
    public class RestorePointArgs : DefaultArgs
    {
        public int Sequence { get; set; }

        public RestorePointArgs()
            : base()
        {
        }
    }

    /// <summary>
    /// Derives from Message directly rather than DefaultArgs, so beside the executable and its
    /// parameter string it holds only the Message strings.
    /// </summary>
    [Serializable]
    public class UtilsExecutionArgs : Message
    {
        public string Executable { get; set; }
        public string Parameters { get; set; }

        public UtilsExecutionArgs()
            : base()
        {
        }
    }

    [Serializable]
    public class UtilsGetProcessRunningArgs : DefaultArgs
    {
        public string Name { get; set; }

        public UtilsGetProcessRunningArgs()
            : base()
        {
        }
    }

    [Serializable]
    public class UtilsGetFileIconArgs : DefaultArgs
    {
        public string FileName { get; set; }

        public UtilsGetFileIconArgs()
            : base()
        {
        }
    }
}
