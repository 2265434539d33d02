namespace Dalrotia.SystemSpeedup.UI.Resources.Text {
    public partial class Localization {
        public static string DiskTuneUpWriteCacheFlush {
            get {
                return ResourceManager.GetString("DiskTuneUpWriteCacheFlush", resourceCulture);
            }
        }
        public static string DiskTuneUpWriteCacheFlushCustom {
            get {
                return ResourceManager.GetString("DiskTuneUpWriteCacheFlushCustom", resourceCulture);
            }
        }
        public static string DiskTuneUpWriteCacheFlushDisabled {
            get {
                return ResourceManager.GetString("DiskTuneUpWriteCacheFlushDisabled", resourceCulture);
            }
        }
        public static string DiskTuneUpWriteCacheFlushEnabled {
            get {
                return ResourceManager.GetString("DiskTuneUpWriteCacheFlushEnabled", resourceCulture);
            }
        }
        public static string DiskWiperDescription {
            get {
                return ResourceManager.GetString("DiskWiperDescription", resourceCulture);
            }
        }
        public static string Doctor {
            get {
                return ResourceManager.GetString("Doctor", resourceCulture);
            }
        }
        public static string DocumentFileTypes {
            get {
                return ResourceManager.GetString("DocumentFileTypes", resourceCulture);
            }
        }
        public static string DocumentFileTypesDescription {
            get {
                return ResourceManager.GetString("DocumentFileTypesDescription", resourceCulture);
            }
        }
        public static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        public static string DoNotShowAgain {
            get {
                return ResourceManager.GetString("DoNotShowAgain", resourceCulture);
            }
        }
        public static string DontShowAgain {
            get {
                return ResourceManager.GetString("DontShowAgain", resourceCulture);
            }
        }
        public static string Drive {
            get {
                return ResourceManager.GetString("Drive", resourceCulture);
            }
        }
        public static string DriverInformation {
            get {
                return ResourceManager.GetString("DriverInformation", resourceCulture);
            }
        }
        public static string DriverListColumnBaseAddress {
            get {
                return ResourceManager.GetString("DriverListColumnBaseAddress", resourceCulture);
            }
        }
        public static string DriverListColumnDescription {
            get {
                return ResourceManager.GetString("DriverListColumnDescription", resourceCulture);
            }
        }
        public static string DriverListColumnLoadOrder {
            get {
                return ResourceManager.GetString("DriverListColumnLoadOrder", resourceCulture);
            }
        }
        public static string DriverListColumnName {
            get {
                return ResourceManager.GetString("DriverListColumnName", resourceCulture);
            }
        }
        public static string DriverListColumnPath {
            get {
                return ResourceManager.GetString("DriverListColumnPath", resourceCulture);
            }
        }
        public static string DriverListColumnPublisher {
            get {
                return ResourceManager.GetString("DriverListColumnPublisher", resourceCulture);
            }
        }
        public static string DriverListColumnSize {
            get {
                return ResourceManager.GetString("DriverListColumnSize", resourceCulture);
            }
        }
        public static string DriverListColumnVersion {
            get {
                return ResourceManager.GetString("DriverListColumnVersion", resourceCulture);
            }
        }
        public static string Drivers {
            get {
                return ResourceManager.GetString("Drivers", resourceCulture);
            }
        }
        public static string DriversOpen {
            get {
                return ResourceManager.GetString("DriversOpen", resourceCulture);
            }
        }
        public static string DriversText {
            get {
                return ResourceManager.GetString("DriversText", resourceCulture);
            }
        }
        public static string DuplicatedFiles {
            get {
                return ResourceManager.GetString("DuplicatedFiles", resourceCulture);
            }
        }
        public static string DuplicatedFilesManage {
            get {
                return ResourceManager.GetString("DuplicatedFilesManage", resourceCulture);
            }
        }
        public static string DuplicateFinder {
            get {
                return ResourceManager.GetString("DuplicateFinder", resourceCulture);
            }
        }
        public static string DuplicateFinderCanceling {
            get {
                return ResourceManager.GetString("DuplicateFinderCanceling", resourceCulture);
            }
        }
        public static string DuplicateFinderCleaningTitle {
            get {
                return ResourceManager.GetString("DuplicateFinderCleaningTitle", resourceCulture);
            }
        }
        public static string DuplicateFinderContextMenuAddFile {
            get {
                return ResourceManager.GetString("DuplicateFinderContextMenuAddFile", resourceCulture);
            }
        }
        public static string DuplicateFinderContextMenuAddFiles {
            get {
                return ResourceManager.GetString("DuplicateFinderContextMenuAddFiles", resourceCulture);
            }
        }
        public static string DuplicateFinderContextMenuAddFolder {
            get {
                return ResourceManager.GetString("DuplicateFinderContextMenuAddFolder", resourceCulture);
            }
        }
        public static string DuplicateFinderContextMenuAddFolders {
            get {
                return ResourceManager.GetString("DuplicateFinderContextMenuAddFolders", resourceCulture);
            }
        }
        public static string DuplicateFinderContextMenuRemoveFile {
            get {
                return ResourceManager.GetString("DuplicateFinderContextMenuRemoveFile", resourceCulture);
            }
        }
        public static string DuplicateFinderDesc {
            get {
                return ResourceManager.GetString("DuplicateFinderDesc", resourceCulture);
            }
        }
        public static string DuplicateFinderDoneSubtitle {
            get {
                return ResourceManager.GetString("DuplicateFinderDoneSubtitle", resourceCulture);
            }
        }
        public static string DuplicateFinderDoneTitle {
            get {
                return ResourceManager.GetString("DuplicateFinderDoneTitle", resourceCulture);
            }
        }
        public static string DuplicateFinderFileIsExcluded {
            get {
                return ResourceManager.GetString("DuplicateFinderFileIsExcluded", resourceCulture);
            }
        }
        public static string DuplicateFinderNoFilesFound {
            get {
                return ResourceManager.GetString("DuplicateFinderNoFilesFound", resourceCulture);
            }
        }
        public static string DuplicateFinderOpen {
            get {
                return ResourceManager.GetString("DuplicateFinderOpen", resourceCulture);
            }
        }
        public static string DuplicateFinderPreview {
            get {
                return ResourceManager.GetString("DuplicateFinderPreview", resourceCulture);
            }
        }
        public static string DuplicateFinderResultsClean {
            get {
                return ResourceManager.GetString("DuplicateFinderResultsClean", resourceCulture);
            }
        }
        public static string DuplicateFinderResultsDesc {
            get {
                return ResourceManager.GetString("DuplicateFinderResultsDesc", resourceCulture);
            }
        }
        public static string DuplicateFinderResultsFileSize {
            get {
                return ResourceManager.GetString("DuplicateFinderResultsFileSize", resourceCulture);
            }
        }
        public static string DuplicateFinderResultsFileType {
            get {
                return ResourceManager.GetString("DuplicateFinderResultsFileType", resourceCulture);
            }
        }
        public static string DuplicateFinderResultsModifiedDate {
            get {
                return ResourceManager.GetString("DuplicateFinderResultsModifiedDate", resourceCulture);
            }
        }
        public static string DuplicateFinderResultsSelected {
            get {
                return ResourceManager.GetString("DuplicateFinderResultsSelected", resourceCulture);
            }
        }
        public static string DuplicateFinderResultsTitle {
            get {
                return ResourceManager.GetString("DuplicateFinderResultsTitle", resourceCulture);
            }
        }
        public static string DuplicateFinderScanOption {
            get {
                return ResourceManager.GetString("DuplicateFinderScanOption", resourceCulture);
            }
        }
        public static string DuplicateFinderScanSubtitle {
            get {
                return ResourceManager.GetString("DuplicateFinderScanSubtitle", resourceCulture);
            }
        }
        public static string DuplicateFinderScanTitle {
            get {
                return ResourceManager.GetString("DuplicateFinderScanTitle", resourceCulture);
            }
        }
        public static string DuplicateFinderSelectAll {
            get {
                return ResourceManager.GetString("DuplicateFinderSelectAll", resourceCulture);
            }
        }
        public static string DuplicateFinderText {
            get {
                return ResourceManager.GetString("DuplicateFinderText", resourceCulture);
            }
        }
        public static string DuplicateFinderTitle {
            get {
                return ResourceManager.GetString("DuplicateFinderTitle", resourceCulture);
            }
        }
        public static string DuplicateFinderUnselectAll {
            get {
                return ResourceManager.GetString("DuplicateFinderUnselectAll", resourceCulture);
            }
        }
        public static string EcoModeDescr {
            get {
                return ResourceManager.GetString("EcoModeDescr", resourceCulture);
            }
        }
        public static string EcoModeShortDescr {
            get {
                return ResourceManager.GetString("EcoModeShortDescr", resourceCulture);
            }
        }
        public static string EcoModeTitle {
            get {
                return ResourceManager.GetString("EcoModeTitle", resourceCulture);
            }
        }
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        public static string EditDetails {
            get {
                return ResourceManager.GetString("EditDetails", resourceCulture);
            }
        }
        public static string EditHostsFile {
            get {
                return ResourceManager.GetString("EditHostsFile", resourceCulture);
            }
        }
        public static string EditHostsFileText {
            get {
                return ResourceManager.GetString("EditHostsFileText", resourceCulture);
            }
        }
        public static string EmailUsedWhenPurchasingProduct {
            get {
                return ResourceManager.GetString("EmailUsedWhenPurchasingProduct", resourceCulture);
            }
        }
        public static string EmptyFileFinderDoneSubtitle {
            get {
                return ResourceManager.GetString("EmptyFileFinderDoneSubtitle", resourceCulture);
            }
        }
        public static string EmptyFileFinderDoneSubtitleSingular {
            get {
                return ResourceManager.GetString("EmptyFileFinderDoneSubtitleSingular", resourceCulture);
            }
        }
        public static string EmptyFileFinderDoneTitle {
            get {
                return ResourceManager.GetString("EmptyFileFinderDoneTitle", resourceCulture);
            }
        }
        public static string EmptyFileFinderResultNoFilesFound {
            get {
                return ResourceManager.GetString("EmptyFileFinderResultNoFilesFound", resourceCulture);
            }
        }
        public static string EmptyFileFinderResultsTitle {
            get {
                return ResourceManager.GetString("EmptyFileFinderResultsTitle", resourceCulture);
            }
        }
        public static string EmptyFileFinderResultsTitleSingular {
            get {
                return ResourceManager.GetString("EmptyFileFinderResultsTitleSingular", resourceCulture);
            }
        }
        public static string EmptyFileFinderScanTitle {
            get {
                return ResourceManager.GetString("EmptyFileFinderScanTitle", resourceCulture);
            }
        }
        public static string EnableFullPotential {
            get {
                return ResourceManager.GetString("EnableFullPotential", resourceCulture);
            }
        }
        public static string EnergyBoard {
            get {
                return ResourceManager.GetString("EnergyBoard", resourceCulture);
            }
        }
        public static string EnergyBoardBatterySaverEnabled {
            get {
                return ResourceManager.GetString("EnergyBoardBatterySaverEnabled", resourceCulture);
            }
        }
        public static string EnergyBoardBatterySaverEnabledDesc {
            get {
                return ResourceManager.GetString("EnergyBoardBatterySaverEnabledDesc", resourceCulture);
            }
        }
        public static string EnterFileTypeToAdd {
            get {
                return ResourceManager.GetString("EnterFileTypeToAdd", resourceCulture);
            }
        }
        public static string EnterPathToAdd {
            get {
                return ResourceManager.GetString("EnterPathToAdd", resourceCulture);
            }
        }
        public static string ErasableOutOf {
            get {
                return ResourceManager.GetString("ErasableOutOf", resourceCulture);
            }
        }
        public static string ExceptionMsgText {
            get {
                return ResourceManager.GetString("ExceptionMsgText", resourceCulture);
            }
        }
        public static string Exclusions {
            get {
                return ResourceManager.GetString("Exclusions", resourceCulture);
            }
        }
        public static string ExpertModeDlgActivate {
            get {
                return ResourceManager.GetString("ExpertModeDlgActivate", resourceCulture);
            }
        }
        public static string ExpertModeDlgDontShow {
            get {
                return ResourceManager.GetString("ExpertModeDlgDontShow", resourceCulture);
            }
        }
        public static string ExpertModeDlgFreeSpace {
            get {
                return ResourceManager.GetString("ExpertModeDlgFreeSpace", resourceCulture);
            }
        }
        public static string ExpertModeDlgGraphSubtitle {
            get {
                return ResourceManager.GetString("ExpertModeDlgGraphSubtitle", resourceCulture);
            }
        }
        public static string ExpertModeDlgNotNow {
            get {
                return ResourceManager.GetString("ExpertModeDlgNotNow", resourceCulture);
            }
        }
        public static string ExpertModeDlgScore {
            get {
                return ResourceManager.GetString("ExpertModeDlgScore", resourceCulture);
            }
        }
        public static string ExpertModeDlgSubtitle {
            get {
                return ResourceManager.GetString("ExpertModeDlgSubtitle", resourceCulture);
            }
        }
        public static string ExpertModeDlgTitle {
            get {
                return ResourceManager.GetString("ExpertModeDlgTitle", resourceCulture);
            }
        }
        public static string ExpertModeDlgWarning {
            get {
                return ResourceManager.GetString("ExpertModeDlgWarning", resourceCulture);
            }
        }
        public static string ExploreLargeFolders {
            get {
                return ResourceManager.GetString("ExploreLargeFolders", resourceCulture);
            }
        }
        public static string ExploreLargeFoldersDescr {
            get {
                return ResourceManager.GetString("ExploreLargeFoldersDescr", resourceCulture);
            }
        }
        public static string ExportList {
            get {
                return ResourceManager.GetString("ExportList", resourceCulture);
            }
        }
        public static string ExtendedRules {
            get {
                return ResourceManager.GetString("ExtendedRules", resourceCulture);
            }
        }
        public static string ExtendedRulesDescription {
            get {
                return ResourceManager.GetString("ExtendedRulesDescription", resourceCulture);
            }
        }
        public static string Feature30MoreTools {
            get {
                return ResourceManager.GetString("Feature30MoreTools", resourceCulture);
            }
        }
        public static string FeatureAdvancedCleaning {
            get {
                return ResourceManager.GetString("FeatureAdvancedCleaning", resourceCulture);
            }
        }
        public static string FeatureBatteryOptimizer {
            get {
                return ResourceManager.GetString("FeatureBatteryOptimizer", resourceCulture);
            }
        }
        public static string FeatureBootOptimizer {
            get {
                return ResourceManager.GetString("FeatureBootOptimizer", resourceCulture);
            }
        }
        public static string FeatureCustomerSupport {
            get {
                return ResourceManager.GetString("FeatureCustomerSupport", resourceCulture);
            }
        }
        public static string FeatureDefragmenter {
            get {
                return ResourceManager.GetString("FeatureDefragmenter", resourceCulture);
            }
        }
        public static string FeatureDeviceOptimizerDiskPro {
            get {
                return ResourceManager.GetString("FeatureDeviceOptimizerDiskPro", resourceCulture);
            }
        }
        public static string FeatureDeviceOptimizerDiskProGeneral {
            get {
                return ResourceManager.GetString("FeatureDeviceOptimizerDiskProGeneral", resourceCulture);
            }
        }
        public static string FeatureDiskMaintenance {
            get {
                return ResourceManager.GetString("FeatureDiskMaintenance", resourceCulture);
            }
        }
        public static string FeatureOnWatch {
            get {
                return ResourceManager.GetString("FeatureOnWatch", resourceCulture);
            }
        }
        public static string FeaturePerformaceImprover {
            get {
                return ResourceManager.GetString("FeaturePerformaceImprover", resourceCulture);
            }
        }
        public static string FeaturePrivateDataCleaning {
            get {
                return ResourceManager.GetString("FeaturePrivateDataCleaning", resourceCulture);
            }
        }
        public static string FeatureRegistryCleaning {
            get {
                return ResourceManager.GetString("FeatureRegistryCleaning", resourceCulture);
            }
        }
        public static string FeatureStartupGuard {
            get {
                return ResourceManager.GetString("FeatureStartupGuard", resourceCulture);
            }
        }
        public static string Feedback {
            get {
                return ResourceManager.GetString("Feedback", resourceCulture);
            }
        }
        public static string FileEncryptionAndDecryption {
            get {
                return ResourceManager.GetString("FileEncryptionAndDecryption", resourceCulture);
            }
        }
        public static string FileEncryptionAndDecryptionOpen {
            get {
                return ResourceManager.GetString("FileEncryptionAndDecryptionOpen", resourceCulture);
            }
        }
        public static string FileEncryptionAndDecryptionText {
            get {
                return ResourceManager.GetString("FileEncryptionAndDecryptionText", resourceCulture);
            }
        }
        public static string FileEncryptionOrDecryption {
            get {
                return ResourceManager.GetString("FileEncryptionOrDecryption", resourceCulture);
            }
        }
        public static string FileEncryptionOrDecryptionOpen {
            get {
                return ResourceManager.GetString("FileEncryptionOrDecryptionOpen", resourceCulture);
            }
        }
        public static string FileEncryptionOrDecryptionText {
            get {
                return ResourceManager.GetString("FileEncryptionOrDecryptionText", resourceCulture);
            }
        }
        public static string FileName {
            get {
                return ResourceManager.GetString("FileName", resourceCulture);
            }
        }
        public static string FileOrFolderBackup {
            get {
                return ResourceManager.GetString("FileOrFolderBackup", resourceCulture);
            }
        }
        public static string FileOrFolderBackupOpen {
            get {
                return ResourceManager.GetString("FileOrFolderBackupOpen", resourceCulture);
            }
        }
        public static string FileOrFolderBackupRestore {
            get {
                return ResourceManager.GetString("FileOrFolderBackupRestore", resourceCulture);
            }
        }
        public static string FileOrFolderBackupRestoreDescr {
            get {
                return ResourceManager.GetString("FileOrFolderBackupRestoreDescr", resourceCulture);
            }
        }
        public static string FileOrFolderBackupText {
            get {
                return ResourceManager.GetString("FileOrFolderBackupText", resourceCulture);
            }
        }
        public static string FileRecovery {
            get {
                return ResourceManager.GetString("FileRecovery", resourceCulture);
            }
        }
        public static string FileRecoveryDescr {
            get {
                return ResourceManager.GetString("FileRecoveryDescr", resourceCulture);
            }
        }
        public static string FileRecoveryOpen {
            get {
                return ResourceManager.GetString("FileRecoveryOpen", resourceCulture);
            }
        }
        public static string FileRecoveryText {
            get {
                return ResourceManager.GetString("FileRecoveryText", resourceCulture);
            }
        }
        public static string Files {
            get {
                return ResourceManager.GetString("Files", resourceCulture);
            }
        }
        public static string FilesAndFolders {
            get {
                return ResourceManager.GetString("FilesAndFolders", resourceCulture);
            }
        }
        public static string FileSearchExportFileName {
            get {
                return ResourceManager.GetString("FileSearchExportFileName", resourceCulture);
            }
        }
        public static string FileSearchFilterAllWords {
            get {
                return ResourceManager.GetString("FileSearchFilterAllWords", resourceCulture);
            }
        }
        public static string FileSearchFilterByNameOrPath {
            get {
                return ResourceManager.GetString("FileSearchFilterByNameOrPath", resourceCulture);
            }
        }
        public static string FileSearchFilterByNameOrPathDesc {
            get {
                return ResourceManager.GetString("FileSearchFilterByNameOrPathDesc", resourceCulture);
            }
        }
        public static string FileSearchFiltered {
            get {
                return ResourceManager.GetString("FileSearchFiltered", resourceCulture);
            }
        }
        public static string FileSearchFilterFolders {
            get {
                return ResourceManager.GetString("FileSearchFilterFolders", resourceCulture);
            }
        }
        public static string FileSearchFilterFoldersDesc {
            get {
                return ResourceManager.GetString("FileSearchFilterFoldersDesc", resourceCulture);
            }
        }
        public static string FileSearchFilterIgnoreCase {
            get {
                return ResourceManager.GetString("FileSearchFilterIgnoreCase", resourceCulture);
            }
        }
        public static string FileSearchFilterName {
            get {
                return ResourceManager.GetString("FileSearchFilterName", resourceCulture);
            }
        }
        public static string FileSearchFilterOptions {
            get {
                return ResourceManager.GetString("FileSearchFilterOptions", resourceCulture);
            }
        }
        public static string FileSearchFilterPath {
            get {
                return ResourceManager.GetString("FileSearchFilterPath", resourceCulture);
            }
        }
        public static string FileSearchFilterWholeWordsOnly {
            get {
                return ResourceManager.GetString("FileSearchFilterWholeWordsOnly", resourceCulture);
            }
        }
        public static string FileSearchFilterWordsInOrder {
            get {
                return ResourceManager.GetString("FileSearchFilterWordsInOrder", resourceCulture);
            }
        }
        public static string FileSearchPageTitle {
            get {
                return ResourceManager.GetString("FileSearchPageTitle", resourceCulture);
            }
        }
        public static string FileSearchTotal {
            get {
                return ResourceManager.GetString("FileSearchTotal", resourceCulture);
            }
        }
        public static string FileShreddeFolderRenameFailed {
            get {
                return ResourceManager.GetString("FileShreddeFolderRenameFailed", resourceCulture);
            }
        }
        public static string FileShredder {
            get {
                return ResourceManager.GetString("FileShredder", resourceCulture);
            }
        }
        public static string FileShredder_AFSSI_5020 {
            get {
                return ResourceManager.GetString("FileShredder_AFSSI_5020", resourceCulture);
            }
        }
        public static string FileShredder_AFSSI_5020__3_Passes {
            get {
                return ResourceManager.GetString("FileShredder_AFSSI_5020__3_Passes", resourceCulture);
            }
        }
        public static string FileShredder_Basic_Random {
            get {
                return ResourceManager.GetString("FileShredder_Basic_Random", resourceCulture);
            }
        }
        public static string FileShredder_Basic_Random_1_Pass {
            get {
                return ResourceManager.GetString("FileShredder_Basic_Random_1_Pass", resourceCulture);
            }
        }
        public static string FileShredder_BeyondDoD_3_7_3 {
            get {
                return ResourceManager.GetString("FileShredder_BeyondDoD_3_7_3", resourceCulture);
            }
        }
        public static string FileShredder_BeyondDoD_3_7_3__13_Passes {
            get {
                return ResourceManager.GetString("FileShredder_BeyondDoD_3_7_3__13_Passes", resourceCulture);
            }
        }
        public static string FileShredder_DoD_522022_M_E {
            get {
                return ResourceManager.GetString("FileShredder_DoD_522022_M_E", resourceCulture);
            }
        }
        public static string FileShredder_DoD_522022_M_ECE {
            get {
                return ResourceManager.GetString("FileShredder_DoD_522022_M_ECE", resourceCulture);
            }
        }
        public static string FileShredder_German_VSITR__7_Passes {
            get {
                return ResourceManager.GetString("FileShredder_German_VSITR__7_Passes", resourceCulture);
            }
        }
        public static string FileShredder_GOST_P50739_95 {
            get {
                return ResourceManager.GetString("FileShredder_GOST_P50739_95", resourceCulture);
            }
        }
        public static string FileShredder_Gutmann {
            get {
                return ResourceManager.GetString("FileShredder_Gutmann", resourceCulture);
            }
        }
        public static string FileShredder_Gutmann__35_Passes {
            get {
                return ResourceManager.GetString("FileShredder_Gutmann__35_Passes", resourceCulture);
            }
        }
        public static string FileShredder_NAVSO_P_5239_26_MFM {
            get {
                return ResourceManager.GetString("FileShredder_NAVSO_P_5239_26_MFM", resourceCulture);
            }
        }
        public static string FileShredder_NAVSO_P_5239_26_MFM__3_Passes {
            get {
                return ResourceManager.GetString("FileShredder_NAVSO_P_5239_26_MFM__3_Passes", resourceCulture);
            }
        }
        public static string FileShredder_NAVSO_P_5239_26_RLL {
            get {
                return ResourceManager.GetString("FileShredder_NAVSO_P_5239_26_RLL", resourceCulture);
            }
        }
        public static string FileShredder_NAVSO_P_5239_26_RLL__3_Passes {
            get {
                return ResourceManager.GetString("FileShredder_NAVSO_P_5239_26_RLL__3_Passes", resourceCulture);
            }
        }
        public static string FileShredder_Russian_GOST_P50739_95__2_Passes {
            get {
                return ResourceManager.GetString("FileShredder_Russian_GOST_P50739_95__2_Passes", resourceCulture);
            }
        }
        public static string FileShredder_Schneier {
            get {
                return ResourceManager.GetString("FileShredder_Schneier", resourceCulture);
            }
        }
        public static string FileShredder_Schneier__7_Passes {
            get {
                return ResourceManager.GetString("FileShredder_Schneier__7_Passes", resourceCulture);
            }
        }
        public static string FileShredder_US_DoD_522022_M_E__3_Passes {
            get {
                return ResourceManager.GetString("FileShredder_US_DoD_522022_M_E__3_Passes", resourceCulture);
            }
        }
        public static string FileShredder_US_DoD_522022_M_ECE__7_Passes {
            get {
                return ResourceManager.GetString("FileShredder_US_DoD_522022_M_ECE__7_Passes", resourceCulture);
            }
        }
        public static string FileShredder_VSITR {
            get {
                return ResourceManager.GetString("FileShredder_VSITR", resourceCulture);
            }
        }
        public static string FileShredderAcceptNotNow {
            get {
                return ResourceManager.GetString("FileShredderAcceptNotNow", resourceCulture);
            }
        }
        public static string FileShredderAcceptShredSSD {
            get {
                return ResourceManager.GetString("FileShredderAcceptShredSSD", resourceCulture);
            }
        }
        public static string FileShredderAcceptShredSSDDescription {
            get {
                return ResourceManager.GetString("FileShredderAcceptShredSSDDescription", resourceCulture);
            }
        }
        public static string FileShredderAcceptTrimSSD {
            get {
                return ResourceManager.GetString("FileShredderAcceptTrimSSD", resourceCulture);
            }
        }
        public static string FileShredderAcceptTrimSSDDescription {
            get {
                return ResourceManager.GetString("FileShredderAcceptTrimSSDDescription", resourceCulture);
            }
        }
        public static string FileShredderAddFile {
            get {
                return ResourceManager.GetString("FileShredderAddFile", resourceCulture);
            }
        }
        public static string FileShredderAddFolder {
            get {
                return ResourceManager.GetString("FileShredderAddFolder", resourceCulture);
            }
        }
        public static string FileShredderBasic {
            get {
                return ResourceManager.GetString("FileShredderBasic", resourceCulture);
            }
        }
        public static string FileShredderBasicIndicator {
            get {
                return ResourceManager.GetString("FileShredderBasicIndicator", resourceCulture);
            }
        }
        public static string FileShredderCancel {
            get {
                return ResourceManager.GetString("FileShredderCancel", resourceCulture);
            }
        }
        public static string FileShredderCancelQuestion {
            get {
                return ResourceManager.GetString("FileShredderCancelQuestion", resourceCulture);
            }
        }
        public static string FileShredderClearAll {
            get {
                return ResourceManager.GetString("FileShredderClearAll", resourceCulture);
            }
        }
        public static string FileShredderDeletedFilesFolders {
            get {
                return ResourceManager.GetString("FileShredderDeletedFilesFolders", resourceCulture);
            }
        }
        public static string FileShredderDeletionMethodDescription {
            get {
                return ResourceManager.GetString("FileShredderDeletionMethodDescription", resourceCulture);
            }
        }
        public static string FileShredderDescription {
            get {
                return ResourceManager.GetString("FileShredderDescription", resourceCulture);
            }
        }
        public static string FileShredderDetailsHide {
            get {
                return ResourceManager.GetString("FileShredderDetailsHide", resourceCulture);
            }
        }
        public static string FileShredderDetailsShow {
            get {
                return ResourceManager.GetString("FileShredderDetailsShow", resourceCulture);
            }
        }
        public static string FileShredderDone {
            get {
                return ResourceManager.GetString("FileShredderDone", resourceCulture);
            }
        }
        public static string FileShredderErrorMessage {
            get {
                return ResourceManager.GetString("FileShredderErrorMessage", resourceCulture);
            }
        }
        public static string FileShredderFailedShred {
            get {
                return ResourceManager.GetString("FileShredderFailedShred", resourceCulture);
            }
        }
        public static string FileShredderFileFailed {
            get {
                return ResourceManager.GetString("FileShredderFileFailed", resourceCulture);
            }
        }
        public static string FileShredderFileNotAllowed {
            get {
                return ResourceManager.GetString("FileShredderFileNotAllowed", resourceCulture);
            }
        }
        public static string FileShredderFileNotFound {
            get {
                return ResourceManager.GetString("FileShredderFileNotFound", resourceCulture);
            }
        }
        public static string FileShredderFileRenameFailed {
            get {
                return ResourceManager.GetString("FileShredderFileRenameFailed", resourceCulture);
            }
        }
        public static string FileShredderFileSystemAttribute {
            get {
                return ResourceManager.GetString("FileShredderFileSystemAttribute", resourceCulture);
            }
        }
        public static string FileShredderFolderFailed {
            get {
                return ResourceManager.GetString("FileShredderFolderFailed", resourceCulture);
            }
        }
        public static string FileShredderFolderNotAllowed {
            get {
                return ResourceManager.GetString("FileShredderFolderNotAllowed", resourceCulture);
            }
        }
        public static string FileShredderFolderRenameFailed {
            get {
                return ResourceManager.GetString("FileShredderFolderRenameFailed", resourceCulture);
            }
        }
        public static string FileShredderFolderSystemAttribute {
            get {
                return ResourceManager.GetString("FileShredderFolderSystemAttribute", resourceCulture);
            }
        }
        public static string FileShredderManage {
            get {
                return ResourceManager.GetString("FileShredderManage", resourceCulture);
            }
        }
        public static string FileShredderMessageBoxConfirmPartition {
            get {
                return ResourceManager.GetString("FileShredderMessageBoxConfirmPartition", resourceCulture);
            }
        }
        public static string FileShredderMessageBoxDeletionQuestion {
            get {
                return ResourceManager.GetString("FileShredderMessageBoxDeletionQuestion", resourceCulture);
            }
        }
        public static string FileShredderMilitary {
            get {
                return ResourceManager.GetString("FileShredderMilitary", resourceCulture);
            }
        }
        public static string FileShredderMilitaryIndicator {
            get {
                return ResourceManager.GetString("FileShredderMilitaryIndicator", resourceCulture);
            }
        }
        public static string FileShredderNoSsdShred {
            get {
                return ResourceManager.GetString("FileShredderNoSsdShred", resourceCulture);
            }
        }
        public static string FileShredderPartitionNotAllowed {
            get {
                return ResourceManager.GetString("FileShredderPartitionNotAllowed", resourceCulture);
            }
        }
        public static string FileShredderProgressSubtitle {
            get {
                return ResourceManager.GetString("FileShredderProgressSubtitle", resourceCulture);
            }
        }
        public static string FileShredderRemoveAll {
            get {
                return ResourceManager.GetString("FileShredderRemoveAll", resourceCulture);
            }
        }
        public static string FileShredderRemoveItem {
            get {
                return ResourceManager.GetString("FileShredderRemoveItem", resourceCulture);
            }
        }
        public static string FileShredderSecurityLevel {
            get {
                return ResourceManager.GetString("FileShredderSecurityLevel", resourceCulture);
            }
        }
        public static string FileShredderSelectedShreddingMethod {
            get {
                return ResourceManager.GetString("FileShredderSelectedShreddingMethod", resourceCulture);
            }
        }
        public static string FileShredderShredAll {
            get {
                return ResourceManager.GetString("FileShredderShredAll", resourceCulture);
            }
        }
    }
}
