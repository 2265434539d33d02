// Core.Common.Library enums that the Optimizer code uses and no file declared (written from their callers).
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model
{
    /// <summary>
    /// Members without an initializer number from 0 in order, Basic_Random_1_Pass 0 through None
    /// 11, so inserting one shifts every later value.
    /// </summary>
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
        /// <summary>
        /// The aliases below reuse these values and add none. Enum.ToString on a shared value may
        /// return either name, so compare values rather than names.
        /// </summary>
        None,
        // Further names the UI uses.
        Basic_Random = Basic_Random_1_Pass, Gutmann = Gutmann__35_Passes, Schneier = Schneier__7_Passes, US_DoD_522022_M_ECE = US_DoD_522022_M_ECE__7_Passes, German_VSITR = German_VSITR__7_Passes, NAVSO_P_5239_26_RLL = NAVSO_P_5239_26_RLL__3_Passes, NAVSO_P_5239_26_MFM = NAVSO_P_5239_26_MFM__3_Passes, KAFS_5020 = AFSSI_5020__3_Passes, US_DoD_522022_M_E = US_DoD_522022_M_E__3_Passes, Russian_GOST_P50739_95 = Russian_GOST_P50739_95__2_Passes, DoD_E_85504 = BeyondDoD_3_7_3__13_Passes,
    }

    /// <summary>
    /// None is 0 for success; the rest count up from 1 to NoSsdShred at 13.
    /// </summary>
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
        NoSsdShred
    }
}

namespace Dalrotia.Optimizer.Core.Common.Library.Defragmenter
{
    /// <summary>The modes the host's script map (030 Utilities/DefragScripts) runs, one name each.</summary>
    public enum DefragmenterMode
    {
        /// <summary>
        /// Numbered 0 to 6 in this order, Analyze first and HalfAnalyze last.
        /// </summary>
        Analyze, Defrag, BootTime, FlashRecovery, SmartDisk, SmartData, HalfAnalyze
    }

    /// <summary>
    /// Declaration order fixes the numbers, Queued 0 to Done 16, with ModeEnd 15 just before Done.
    /// </summary>
    public enum StageType
    {
        Queued, Start, CalculateStages, QueryUsbDevices, QueryJournalDevice, ValidateVolumeConsistency,
        BackupStorage, BackupEventLog, BackupSystemData, BackupEndOfBand, DefragmentSourceVolume,
        DefragmentSystemData, DefragmentProtectedFiles, RecreateProtectedFiles, RecreateEndOfBand, ModeEnd, Done
    }
}
