// Core.Common.Library types that the SystemSpeedup code uses and no file declares; enums that the
// Optimizer has (031/043) start from its members, plus the ones the SystemSpeedup code uses.
using System;

// The VirtualFileSystem types (BasicInfo, KnownFileTypes ...) are in Common/Library/VirtualFileSystem/.
namespace Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter
{
    public enum DefragmenterMode
    {
        Analyze, Defrag, BootTime, FlashRecovery, SmartDisk, SmartData, HalfAnalyze,
        Repair, FullAuto, FullSystem, FullData, FullSSD, BootAuto, BootSSD, BootHDD, Advanced,
        AnalyzeOnly, DefragOnly, AnalyzeAndDefrag, TrimOnly, Optimization, AllFilesAllDirs, All,
        // used by the SystemSpeedup code, not in the earlier version
        BootSSDPower,
        Fastboot,
        Film,
        Full,
        ModeDefaultManual,
        OfflineSimple,
        Opt,
        User,
        // other names for the modes above: the analysis (its pages, status and stage list), the script map's boot and
        // flash modes, and the modes whose stage lists (119 ProgressStages) are named after them
        Analyse = Analyze,
        Analysis = Analyze,
        Boot = BootTime,
        Flash = FlashRecovery,
        AutomaticOptimization = FullAuto,
        SystemFilesOptimization = FullSystem,
        FullDefragment = FullData,
        GeneralDefragment = FullSSD,
        AutomaticDefragment = BootAuto,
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
        // the SystemSpeedup code's names for the same methods (the UI's method list names them, the engine's methods
        // and the safety levels take the names above)
        DoD_E = BeyondDoD_3_7_3__13_Passes,
        DoD_M_E = US_DoD_522022_M_E__3_Passes,
        DoD_M_ECE = US_DoD_522022_M_ECE__7_Passes,
        GOST_P50739 = Russian_GOST_P50739_95__2_Passes,
        Gutmann = Gutmann__35_Passes,
        MFM = NAVSO_P_5239_26_MFM__3_Passes,
        NAVSO_P_5020 = AFSSI_5020__3_Passes,
        RLL = NAVSO_P_5239_26_RLL__3_Passes,
        Random = Basic_Random_1_Pass,
        Schneier = Schneier__7_Passes,
        Unknown = None,
        VSITR = German_VSITR__7_Passes,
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
        // the SystemSpeedup code's names for the same errors (the host reports them, the shredder pages' texts read
        // them), and the three it adds
        Ok = None,
        Success = None,
        Cancelled = Canceled,
        CancelledByUser = Canceled,
        DeletionFileFailed = CannotDeleteFile,
        DeletionIsNotAllowedForTheFile = FileNotAllowed,
        DeletionIsNotAllowedForTheFolder = FolderNotAllowed,
        FileSystemAttribute = SystemFileAbort,
        FolderSystemAttribute = SystemFolderAbort,
        FolderDeletionFailed = CannotDeleteDirectory,
        FileRenameFailed = NoSsdShred + 1,
        FolderRenameFailed,
        PartitionNotAllowed,
        // used by the host services (095)
        FileFailed = CannotDeleteFile,
        FolderFailed = CannotDeleteDirectory
    }

    public enum ShreddingFeature
    {
        FreeSpaceWiper,
        PartitionWiper,
        freespace,
        partition
    }
}
