using System;
using System.IO;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library.Defragmenter;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public static class Defaults
    {
        // Bit content of value of values:
        //   General: RunOnStartup                     Value: 1 - enabled, 0 - disabled
        //            SkipCreatedWithinEnabled         Value: 1 - skip by update time, 0 - not
        //            SkipCreatedWithin                Value: time in days
        //            RepairAfterScan                  Value: 1 - check and repair after scan, 0 - not
        //            ShutdownAfterRepair              Value: 1 - shutdown after repair, 0 - not
        //            ScanCreateRestorePoint           Value: 1 - create restore point, 0 - not
        //            HideMicrosoft                    Value: 1 - hide, 0 - show
        //            BootCreateRestorePoint           Value: 1 - create restore point, 0 - not
        //            SkipLargerThanEnabled            Value: 1 - skip large files, 0 - not
        //            SkipLargerThan                   Value: maximum size in MB
        //            SuperMode                        Value: 1 - disable /remove some protection by PC Performer, 0 - not
        //            NoProxyReconfig                  Value: 1 - dont reconfigure proxy as winini and ieuser, 0 - proxy many rebootsm, 2 - proxy one reboot
        //            AdditionalLocations              Value: locations (delimited by ';')
        //            BootGuardOptimizedEntries        Value: 1 - enable optimized entries monitor, 0 - disabled
        //            JunkMergeScan                    Value: 1 - merge junk when needs scan does return?, 0 - not
        //            ShowHarmfulCheckConfirmation     Value: 1 - show confirm dlg before check of harmful, 0 - not
        //            ShowBootTime                     Value: 1 - show boot time measurements in box, 0 - no
        //            StartupGuardNotifications        Value: 1 - show visual indications on boot (needs window restart), 0 - not
        //            StartupGuardNotifyDelay          Value: 60/overall boot time - 60 = new boot time seconds - an empiric equation
        //            OnWatchEnabled                   Value: 1 - on watch enabled, 0 - not
        //            MinNumberOfIssues                Value: min number of unsolved issues
        //            MinSizeOfJunk                    Value: min size of unrepaired junk in MB
        //            ScanOnWatchPeriod                Value: time in hours
        //            MaintenanceMode                  Value: 1 - on maintenance mode during maintenance hours, 0 - not
        //            ShowCleanupResults               Value: 1 - notify results on logon, 0 - do not
        //            LicenseCheckPeriod               Value: 1 - license check daily, 2 - weekly, 4 - monthly, 8 - always, 0 - not
        //            SilentMode                       Value: persistent value of silent mode (no confirmations) 1 - silent, 0 - not
        //            NumberOfRestarts                 Value: number of restart retries
        //            SecondsToRestart                 Value: seconds to restart
        //            AdvancedSettings                 Value: 0 - OrganiZen, 1 - PC Performer
        //            ScheduledStartup                 Value: 1 - OrganiZen scheduled startup, 0 - OrganiZen in Startup
        //            AccessedDaysOld                  Value: Days back since last access
        //            CreatedDaysOld                   Value: Days back files created
        //            NotifyUnreliableRestorePoints    Value: 1 - notify unreliable restore points on backup creation, 0 - not
        //            ShellContextMenu                 Value: 1 - add PC Performer context menu to shell, 0 - not
        //            CustomBackupFolder               Value: 1 - custom dest path set for backup files, 0 - not
        //            NewFeature                       Value: 1 - show new feature dialog after license details update,0 - otherwise
        //            LastPromoFeature                 Value: 0 - none,1 - Backup and Restore,2 - Boot Time,3 - Disk optimization
        //            OnWatchNotificationPeriod        Value: time in hours
        //            ExclusionsExpPeriod              Value: 1 - periodical checking of exclusions expiration silently in background, 0 - not
        //            RemoveDuplicates                 Value : 1 - remove duplicates during exclusion list merge operations, 0 -not
        //            ExcludeCleaned                   Value : 1 - remove previously cleaned items during optimizations, 0 - not
        // File Shredder: Algorithm
        //            Standard file shredding       0x21
        //            Military file shredding       0x22
        //            Peter Gutmann multipass       0x23
        // File Shredder: LastMilitary              Value: Null/Empty not set(default)/
        //                                         "7"        - military short
        //                                         "9"        - military long
        //                                         "options"  - advanced options
        public const string RunOnStartup = @"1";
        /// <summary>
        /// Every default is stored as a string so it can be written to the same store as the user's
        /// value without conversion. Flags use "1" for enabled and "0" for disabled, as listed in
        /// the table above.
        /// </summary>
        public const string SkipCreatedWithinEnabled = @"0";
        public const string SkipCreatedWithin = @"30";
        public const string RepairAfterScan = @"0";
        public const string ShutdownAfterRepair = @"0";
        public const string ScanCreateRestorePoint = @"1";
        public const string HideMicrosoft = @"1";
        public const string BootCreateRestorePoint = @"1";
        public const string SkipLargerThanEnabled = @"0";
        /// <summary>
        /// Size limit in MB, used only while SkipLargerThanEnabled is "1".
        /// </summary>
        public const string SkipLargerThan = @"10";
        public const string SuperMode = @"0";
        public const string NoProxyReconfig = @"0";
        public const string AdditionalLocations = @"";
        public const string BootGuardOptimizedEntries = @"1";
        public const string JunkMergeScan = @"1";
        public const string ShowHarmfulCheckConfirmation = @"1";
        public const string ShowBootTime = @"1";
        public const string StartupGuardNotifications = @"1";
        public const string StartupGuardNotifyDelay = @"60";
        public const string OnWatchEnabled = @"1";
        /// <summary>
        /// Threshold of unsolved issues, read together with MinSizeOfJunk and the on-watch period.
        /// </summary>
        public const string MinNumberOfIssues = @"500";
        public const string MinSizeOfJunk = @"200";
        /// <summary>
        /// Period in hours. The table above lists this setting as ScanOnWatchPeriod.
        /// </summary>
        public const string OnWatchPeriod = @"24";
        public const string MaintenanceMode = @"0";
        public const string ShowCleanupResults = @"1";
        /// <summary>
        /// "8" selects the "always" value of the bit list above (1 daily, 2 weekly, 4 monthly, 8
        /// always).
        /// </summary>
        public const string LicenseCheckPeriod = @"8";
        public const string SilentMode = @"0";
        /// <summary>
        /// Persitant value of silent mode. Read only once during opening the page of UI settings.
        /// </summary>
        public const string SilentModeOff = @"0";
        public const string NumberOfRestarts = @"5";
        public const string SecondsToRestart = @"15";
        public const string AdvancedSettings = @"0";
        public const string ScheduledStartup = @"1";
        public const string AccessedDaysOld = @"14";
        public const string CreatedDaysOld = @"14";
        public const string NotifyUnreliableRestorePoints = @"1";
        public const string ShellContextMenu = @"1";
        public const string CustomBackupFolder = @"0";
        /// <summary>
        /// Folder name used for backups when CustomBackupFolder is "1".
        /// </summary>
        public const string CustomBackupFolderName = @"OrganiZen";
        public const string NewFeature = @"0";
        public const string LastPromoFeatureId = @"0";
        public const string OnWatchNotificationPeriod = @"12";
        public const string ExclusionsExpPeriod = @"1440"; 
        public const string RemoveDuplicates = @"1"; 
        public const string ExcludeCleaned = @"1";

        /// <summary>
        /// Static fields rather than constants, because their values come from ToString calls at
        /// type initialization.
        /// </summary>
        public static string FileShredderAlgorithm = 0.ToString();
        /// <summary>
        /// 0x09 formats as "9", the "military long" value of LastMilitary in the table above.
        /// </summary>
        public static string FileShredderLastMilitary = 0x09.ToString();
        /// <summary>
        /// Stores the numeric value of the enum member as text, so renumbering
        /// DiskOptimizerProfileType changes this default.
        /// </summary>
        public static string DiskOptimizerActiveProfile = ((int)DiskOptimizerProfileType.AtomicReplace).ToString();
    }

    /// <summary>
    /// Scan progress counters. Selected values are a subset of the total values.
    /// </summary>
    [Serializable]
    public class ScannerProgressEventArgs : Message
    {
        //member
        public Int64 TotalCount;
        public Int64 SelectedCount;
        public Int64 TotalSize;
        public Int64 SelectedSize;

        public ScannerProgressEventArgs(): base() { }
    }

    public class ExceptionMessage : Message
    {
        public string ExceptionString { get; set; }

        public ExceptionMessage() : base() { }

    }

    [Serializable]
    public class GetExclusionListRequest : DefaultArgs
    {
        public GetExclusionListRequest()
            : base()
        {
            // Defaults to file exclusions. Callers set ExclusionType to request any other list.
            ExclusionType = ExclusionType.File;
            //"sessionId" constant value used in common exclusion management dialogs
            //scheme there: GetExclusionList(getexclusionlistrequest) 0,1,3,9
            //              MergeChangeExclusionList(retrieve + set)
            //              GetExclusionList(getexclusionlistrequest) -1
            //              Save if ok
            SessionId = -1; 
        }

        /// <summary>
        /// The type of exclusion list.
        /// </summary>
        public ExclusionType ExclusionType { get; set; }
        /// <summary>
        /// Identifies the exclusion-editing session. The constructor sets -1 as the value used by
        /// the common exclusion dialogs.
        /// </summary>
        public int SessionId { get; set; }
    }

    [Serializable]
    public class SetExclusionListRequest : DefaultArgs
    {
        public SetExclusionListRequest()
            : base()
        {
            ExclusionType = ExclusionType.File;
            // Starts as an empty list rather than null, even though the property allows null.
            List = new List<string>();
        }

        public SetExclusionListRequest(ExclusionType exclusionType, IEnumerable<string> list)
            : base()
        {
            ExclusionType = exclusionType;
            List = new List<string>();

            // Copies the items, so later changes to the caller's sequence do not affect the
            // request. A null sequence throws here.
            foreach (string path in list)
            {
                List.Add(path);
            }
        }

        /// <summary>
        /// The type of exclusion list.
        /// </summary>
        public ExclusionType ExclusionType { get; set; }

        /// <summary>
        /// List to store. May be null.
        /// </summary>
        /// <remarks>
        /// This property can be null. If this property is null, the service may return an empty list.
        /// </remarks>
        public List<string> List { get; set; }
    }

    [Serializable]
    public class DefaultResponse : Message
    {
        /// <summary>
        /// Every response starts as Ok. Derived types that need another starting state overwrite it
        /// in their own constructor.
        /// </summary>
        public DefaultResponse() : base() { Response = EResponse.Ok; }

        /// <summary>
        /// The result of the request.
        /// </summary>
        public EResponse Response { get; set; }
    }

    [Serializable]
    public class ExclusionListResponse : DefaultResponse
    {
        public ExclusionListResponse()
        {
            // A default-constructed response reports an unmanaged request (Result false) with an
            // empty list.
            Result = false;
            Processing = false;
            List = new List<string>();
        }

        public ExclusionListResponse(bool processing, IEnumerable<string> list)
        {
            // This constructor always reports success. Pass processing as true when the list was
            // locked and not returned.
            Result = true;
            Processing = processing;
            List = new List<string>();

            foreach (string path in list)
            {
                List.Add(path);
            }
        }

        /// <summary>
        /// Is true if the service managed the request or false if it was wrong sessionId.
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Is true if the service is blocking the list at the moment and donnot responded with requested list.
        /// </summary>
        public bool Processing { get; set; }

        /// <summary>
        /// List to restore. May be null.
        /// </summary>
        /// <remarks>
        /// This property can be null. This can be null if the result is not Response::Ok. Usually the service returns an empty list.
        /// </remarks>
        public List<string> List { get; set; }
    }

    public static class PowerModeConsts
    {
        public const string GuidPowerSaver = "{A1841308-3541-4FAB-BC81-F71556F20B4A}";
        public const string GuidHighPerformance = "{8C5E7FDA-E8BF-4A96-9A85-A6E23A8C635C}";
        public const string GuidBalanced = "{381B4222-F694-41F0-9685-FF5BB260DF2E}";

        /// <summary>
        /// Maps a mode to a built-in Windows power scheme GUID. Every mode other than Eco and
        /// Speed, including Unknown and Windows, maps to Balanced.
        /// </summary>
        public static string PowerModeToGuid(PowerMode powerMode)
        {
            switch (powerMode)
            {
                case PowerMode.Eco:
                    return GuidPowerSaver;
                case PowerMode.Speed:
                    return GuidHighPerformance;
                default:
                    return GuidBalanced;
            }
        }
    }
}
