// Core.Common.Library types that the SystemSpeedup code uses and no file declares; enums that the
// Optimizer has (031/043) start from its members, plus the ones the SystemSpeedup code uses.
using System;

// The VirtualFileSystem types (BasicInfo, KnownFileTypes ...) are in src/Added/VirtualFileSystem/.
namespace Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter
{
    public enum DefragmenterMode
    {
        Analyze, Defrag, BootTime, FlashRecovery, SmartDisk, SmartData, HalfAnalyze,
        Repair, FullAuto, FullSystem, FullData, FullSSD, BootAuto, BootSSD, BootHDD, Advanced,
        AnalyzeOnly, DefragOnly, AnalyzeAndDefrag, TrimOnly, Optimization, AllFilesAllDirs, All,
        Analyse = Analyze,
        // used by the SystemSpeedup code, not in the earlier version
        Analysis,
        AutomaticDefragment,
        AutomaticOptimization,
        Boot,
        BootSSDPower,
        Fastboot,
        Film,
        Flash,
        Full,
        FullDefragment,
        GeneralDefragment,
        ModeDefaultManual,
        OfflineSimple,
        Opt,
        SystemFilesOptimization,
        User,
    }

    public enum StageType
    {
        Queued, Start, CalculateStages, QueryUsbDevices, QueryJournalDevice, ValidateVolumeConsistency,
        BackupStorage, BackupEventLog, BackupSystemData, BackupEndOfBand, DefragmentSourceVolume,
        DefragmentSystemData, DefragmentProtectedFiles, RecreateProtectedFiles, RecreateEndOfBand, ModeEnd, Done,
        // used by the SystemSpeedup code, not in the earlier version
        Analyse,
        Compact,
        CreateBackup,
        DataDefrag,
        Finish,
        FinishScript,
        Finished,
        FreeSpace,
        MftDefrag,
        Optimizations,
        QueryMft,
        QueryMftEnd,
        QueryMftStart,
        Repair,
        StartScript,
        SystemDefrag,
        Trim,
    }
}
namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    public enum ShredderMethods
    {
        Basic_Random_1_Pass,
        Gutmann__35_Passes,
        BeyondDoD_3_7_3__13_Passes,
        Schneier__7_Passes,
        US_DoD_522022_M_ECE__7_Passes,
        German_VSITR__7_Passes,
        NAVSO_P_5239_26_RLL__3_Passes,
        NAVSO_P_5239_26_MFM__3_Passes,
        AFSSI_5020__3_Passes,
        US_DoD_522022_M_E__3_Passes,
        Russian_GOST_P50739_95__2_Passes,
        None,
        // used by the SystemSpeedup code, not in the earlier version
        DoD_E,
        DoD_M_E,
        DoD_M_ECE,
        GOST_P50739,
        Gutmann,
        MFM,
        NAVSO_P_5020,
        RLL,
        Random,
        Schneier,
        Unknown,
        VSITR,
    }

    public enum DeletionErrors
    {
        None = 0,
        FileNotFound,
        FileNotAllowed,
        FolderNotAllowed,
        SystemFileAbort,
        SystemFolderAbort,
        PermissionDeniedFile,
        PermissionDeniedDir,
        CannotDeleteFile,
        CannotDeleteDirectory,
        DeleteFileFailedOthers,
        DeleteDirectoryFailedOthers,
        Canceled,
        NoSsdShred,
        // used by the SystemSpeedup code, not in the earlier version
        Cancelled = 1,
        CancelledByUser = 2,
        DeletionFileFailed = 3,
        DeletionIsNotAllowedForTheFile = 4,
        DeletionIsNotAllowedForTheFolder = 5,
        FileRenameFailed = 6,
        FileSystemAttribute = 7,
        FolderDeletionFailed = 8,
        FolderRenameFailed = 9,
        FolderSystemAttribute = 10,
        Ok = 11,
        PartitionNotAllowed = 12,
        Success = 13,
        // used by the host services (095), declared nowhere
        FileFailed,
        FolderFailed
    }

    public enum ShreddingFeature
    {
        FreeSpaceWiper,
        PartitionWiper,
        freespace,
        partition
    }
}
