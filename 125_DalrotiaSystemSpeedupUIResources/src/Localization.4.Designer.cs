namespace Dalrotia.SystemSpeedup.UI.Resources.Text {
    public partial class Localization {
        
        public static string FileShredderShredded {
            get {
                return ResourceManager.GetString("FileShredderShredded", resourceCulture);
            }
        }
        
        public static string FileShredderShreddedPercentage {
            get {
                return ResourceManager.GetString("FileShredderShreddedPercentage", resourceCulture);
            }
        }
        
        public static string FileShredderShreddingAction {
            get {
                return ResourceManager.GetString("FileShredderShreddingAction", resourceCulture);
            }
        }
        
        public static string FileShredderShredOff {
            get {
                return ResourceManager.GetString("FileShredderShredOff", resourceCulture);
            }
        }
        
        public static string FileShredderSubTitle {
            get {
                return ResourceManager.GetString("FileShredderSubTitle", resourceCulture);
            }
        }
        
        public static string FileShredderTooltipBasic {
            get {
                return ResourceManager.GetString("FileShredderTooltipBasic", resourceCulture);
            }
        }
        
        public static string FileShredderTooltipMilitary {
            get {
                return ResourceManager.GetString("FileShredderTooltipMilitary", resourceCulture);
            }
        }
        
        public static string FileShredderValidationError {
            get {
                return ResourceManager.GetString("FileShredderValidationError", resourceCulture);
            }
        }
        
        public static string FilesIssues {
            get {
                return ResourceManager.GetString("FilesIssues", resourceCulture);
            }
        }
        
        public static string FileToolsDescription {
            get {
                return ResourceManager.GetString("FileToolsDescription", resourceCulture);
            }
        }
        
        public static string FileToolsFileSystemError {
            get {
                return ResourceManager.GetString("FileToolsFileSystemError", resourceCulture);
            }
        }
        
        public static string FileToolsTitle {
            get {
                return ResourceManager.GetString("FileToolsTitle", resourceCulture);
            }
        }
        
        public static string FileTypeAll {
            get {
                return ResourceManager.GetString("FileTypeAll", resourceCulture);
            }
        }
        
        public static string FileTypeArchive {
            get {
                return ResourceManager.GetString("FileTypeArchive", resourceCulture);
            }
        }
        
        public static string FileTypeArchiveDesc {
            get {
                return ResourceManager.GetString("FileTypeArchiveDesc", resourceCulture);
            }
        }
        
        public static string FileTypeAudio {
            get {
                return ResourceManager.GetString("FileTypeAudio", resourceCulture);
            }
        }
        
        public static string FileTypeAudioDesc {
            get {
                return ResourceManager.GetString("FileTypeAudioDesc", resourceCulture);
            }
        }
        
        public static string FileTypeDocument {
            get {
                return ResourceManager.GetString("FileTypeDocument", resourceCulture);
            }
        }
        
        public static string FileTypeDocumentDesc {
            get {
                return ResourceManager.GetString("FileTypeDocumentDesc", resourceCulture);
            }
        }
        
        public static string FileTypeEmail {
            get {
                return ResourceManager.GetString("FileTypeEmail", resourceCulture);
            }
        }
        
        public static string FileTypeEmailDesc {
            get {
                return ResourceManager.GetString("FileTypeEmailDesc", resourceCulture);
            }
        }
        
        public static string FileTypeGraphics {
            get {
                return ResourceManager.GetString("FileTypeGraphics", resourceCulture);
            }
        }
        
        public static string FileTypeGraphicsDesc {
            get {
                return ResourceManager.GetString("FileTypeGraphicsDesc", resourceCulture);
            }
        }
        
        public static string FileTypeOther {
            get {
                return ResourceManager.GetString("FileTypeOther", resourceCulture);
            }
        }
        
        public static string FileTypeOtherDesc {
            get {
                return ResourceManager.GetString("FileTypeOtherDesc", resourceCulture);
            }
        }
        
        public static string FileTypeVideo {
            get {
                return ResourceManager.GetString("FileTypeVideo", resourceCulture);
            }
        }
        
        public static string FileTypeVideoDesc {
            get {
                return ResourceManager.GetString("FileTypeVideoDesc", resourceCulture);
            }
        }
        
        public static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        public static string FindDuplicateFiles {
            get {
                return ResourceManager.GetString("FindDuplicateFiles", resourceCulture);
            }
        }
        
        public static string FindLargeFiles {
            get {
                return ResourceManager.GetString("FindLargeFiles", resourceCulture);
            }
        }
        
        public static string FindResultNoFilesFound {
            get {
                return ResourceManager.GetString("FindResultNoFilesFound", resourceCulture);
            }
        }
        
        public static string FindZeroByteFile {
            get {
                return ResourceManager.GetString("FindZeroByteFile", resourceCulture);
            }
        }
        
        public static string FindZeroByteFileDescr {
            get {
                return ResourceManager.GetString("FindZeroByteFileDescr", resourceCulture);
            }
        }
        
        public static string FindZeroByteFiles {
            get {
                return ResourceManager.GetString("FindZeroByteFiles", resourceCulture);
            }
        }
        
        public static string FindZeroByteFilesOpen {
            get {
                return ResourceManager.GetString("FindZeroByteFilesOpen", resourceCulture);
            }
        }
        
        public static string FindZeroByteFilesText {
            get {
                return ResourceManager.GetString("FindZeroByteFilesText", resourceCulture);
            }
        }
        
        public static string FixedIssuesButtonText {
            get {
                return ResourceManager.GetString("FixedIssuesButtonText", resourceCulture);
            }
        }
        
        public static string FixedIssuesDescription {
            get {
                return ResourceManager.GetString("FixedIssuesDescription", resourceCulture);
            }
        }
        
        public static string FixedIssuesDescriptionTitle {
            get {
                return ResourceManager.GetString("FixedIssuesDescriptionTitle", resourceCulture);
            }
        }
        
        public static string FixIssuesTool {
            get {
                return ResourceManager.GetString("FixIssuesTool", resourceCulture);
            }
        }
        
        public static string FixIssuesToolText {
            get {
                return ResourceManager.GetString("FixIssuesToolText", resourceCulture);
            }
        }
        
        public static string FolderSelectionAddFolder {
            get {
                return ResourceManager.GetString("FolderSelectionAddFolder", resourceCulture);
            }
        }
        
        public static string FolderSelectionSelectDriveOrFolders {
            get {
                return ResourceManager.GetString("FolderSelectionSelectDriveOrFolders", resourceCulture);
            }
        }
        
        public static string FragmentedFiles {
            get {
                return ResourceManager.GetString("FragmentedFiles", resourceCulture);
            }
        }
        
        public static string FragmentedFilesDetected {
            get {
                return ResourceManager.GetString("FragmentedFilesDetected", resourceCulture);
            }
        }
        
        public static string FragmentedOutOf {
            get {
                return ResourceManager.GetString("FragmentedOutOf", resourceCulture);
            }
        }
        
        public static string FreedSpace {
            get {
                return ResourceManager.GetString("FreedSpace", resourceCulture);
            }
        }
        
        public static string FreeSpaceShredder {
            get {
                return ResourceManager.GetString("FreeSpaceShredder", resourceCulture);
            }
        }
        
        public static string FreeSpaceShredderFailedShred {
            get {
                return ResourceManager.GetString("FreeSpaceShredderFailedShred", resourceCulture);
            }
        }
        
        public static string FreeSpaceShredderSelectDrives {
            get {
                return ResourceManager.GetString("FreeSpaceShredderSelectDrives", resourceCulture);
            }
        }
        
        public static string FreeSpaceShredderShred {
            get {
                return ResourceManager.GetString("FreeSpaceShredderShred", resourceCulture);
            }
        }
        
        public static string FreeSpaceShredderShredded {
            get {
                return ResourceManager.GetString("FreeSpaceShredderShredded", resourceCulture);
            }
        }
        
        public static string FreeSpaceShredderShreddedDisks {
            get {
                return ResourceManager.GetString("FreeSpaceShredderShreddedDisks", resourceCulture);
            }
        }
        
        public static string FreeSpaceShredderShreddingSubtitle {
            get {
                return ResourceManager.GetString("FreeSpaceShredderShreddingSubtitle", resourceCulture);
            }
        }
        
        public static string FreeSpaceShredderShreddingTitle {
            get {
                return ResourceManager.GetString("FreeSpaceShredderShreddingTitle", resourceCulture);
            }
        }
        
        public static string FreeSpaceShredderSubTitle {
            get {
                return ResourceManager.GetString("FreeSpaceShredderSubTitle", resourceCulture);
            }
        }
        
        public static string FreeSpaceShredderText {
            get {
                return ResourceManager.GetString("FreeSpaceShredderText", resourceCulture);
            }
        }
        
        public static string FreeUpSpaceDashboard {
            get {
                return ResourceManager.GetString("FreeUpSpaceDashboard", resourceCulture);
            }
        }
        
        public static string Frequency {
            get {
                return ResourceManager.GetString("Frequency", resourceCulture);
            }
        }
        
        public static string FridayShort {
            get {
                return ResourceManager.GetString("FridayShort", resourceCulture);
            }
        }
        
        public static string FullOptimizationCleaner {
            get {
                return ResourceManager.GetString("FullOptimizationCleaner", resourceCulture);
            }
        }
        
        public static string FullOptimizationCleanerAvailable {
            get {
                return ResourceManager.GetString("FullOptimizationCleanerAvailable", resourceCulture);
            }
        }
        
        public static string FullOptimizationCleanerCleaned {
            get {
                return ResourceManager.GetString("FullOptimizationCleanerCleaned", resourceCulture);
            }
        }
        
        public static string FullOptimizationScannerListHeadline {
            get {
                return ResourceManager.GetString("FullOptimizationScannerListHeadline", resourceCulture);
            }
        }
        
        public static string FullScan {
            get {
                return ResourceManager.GetString("FullScan", resourceCulture);
            }
        }
        
        public static string GameBooster {
            get {
                return ResourceManager.GetString("GameBooster", resourceCulture);
            }
        }
        
        public static string GameBoosterHeadline1 {
            get {
                return ResourceManager.GetString("GameBoosterHeadline1", resourceCulture);
            }
        }
        
        public static string GameBoosterHeadline2 {
            get {
                return ResourceManager.GetString("GameBoosterHeadline2", resourceCulture);
            }
        }
        
        public static string GameBoosterNotInstalledMessage {
            get {
                return ResourceManager.GetString("GameBoosterNotInstalledMessage", resourceCulture);
            }
        }
        
        public static string GameBoosterOpen {
            get {
                return ResourceManager.GetString("GameBoosterOpen", resourceCulture);
            }
        }
        
        public static string GameBoosterStartBtn {
            get {
                return ResourceManager.GetString("GameBoosterStartBtn", resourceCulture);
            }
        }
        
        public static string GameBoosterSubtitle {
            get {
                return ResourceManager.GetString("GameBoosterSubtitle", resourceCulture);
            }
        }
        
        public static string GameBoosterText {
            get {
                return ResourceManager.GetString("GameBoosterText", resourceCulture);
            }
        }
        
        public static string GameBoosterText1 {
            get {
                return ResourceManager.GetString("GameBoosterText1", resourceCulture);
            }
        }
        
        public static string GameBoosterText2 {
            get {
                return ResourceManager.GetString("GameBoosterText2", resourceCulture);
            }
        }
        
        public static string GameBoosterText3 {
            get {
                return ResourceManager.GetString("GameBoosterText3", resourceCulture);
            }
        }
        
        public static string GameBoosterTitle {
            get {
                return ResourceManager.GetString("GameBoosterTitle", resourceCulture);
            }
        }
        
        public static string GBCanBeSaved {
            get {
                return ResourceManager.GetString("GBCanBeSaved", resourceCulture);
            }
        }
        
        public static string GBFreeOutOf {
            get {
                return ResourceManager.GetString("GBFreeOutOf", resourceCulture);
            }
        }
        
        public static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        
        public static string GetPro {
            get {
                return ResourceManager.GetString("GetPro", resourceCulture);
            }
        }
        
        public static string HideAdvanced {
            get {
                return ResourceManager.GetString("HideAdvanced", resourceCulture);
            }
        }
        
        public static string HideAdvancedTools {
            get {
                return ResourceManager.GetString("HideAdvancedTools", resourceCulture);
            }
        }
        
        public static string HideDrives {
            get {
                return ResourceManager.GetString("HideDrives", resourceCulture);
            }
        }
        
        public static string HideMicrosoftStartupPrograms {
            get {
                return ResourceManager.GetString("HideMicrosoftStartupPrograms", resourceCulture);
            }
        }
        
        public static string HourMinutesFormat {
            get {
                return ResourceManager.GetString("HourMinutesFormat", resourceCulture);
            }
        }
        
        public static string HyperBoostPrecaution1 {
            get {
                return ResourceManager.GetString("HyperBoostPrecaution1", resourceCulture);
            }
        }
        
        public static string HyperBoostPrecaution2 {
            get {
                return ResourceManager.GetString("HyperBoostPrecaution2", resourceCulture);
            }
        }
        
        public static string HyperBoostPrecaution3 {
            get {
                return ResourceManager.GetString("HyperBoostPrecaution3", resourceCulture);
            }
        }
        
        public static string HyperBoostSubtitle {
            get {
                return ResourceManager.GetString("HyperBoostSubtitle", resourceCulture);
            }
        }
        
        public static string HyperBoostTitle {
            get {
                return ResourceManager.GetString("HyperBoostTitle", resourceCulture);
            }
        }
        
        public static string Ignore {
            get {
                return ResourceManager.GetString("Ignore", resourceCulture);
            }
        }
        
        public static string ImageFileTypes {
            get {
                return ResourceManager.GetString("ImageFileTypes", resourceCulture);
            }
        }
        
        public static string ImageFileTypesDescription {
            get {
                return ResourceManager.GetString("ImageFileTypesDescription", resourceCulture);
            }
        }
        
        public static string Improve {
            get {
                return ResourceManager.GetString("Improve", resourceCulture);
            }
        }
        
        public static string In12Hours {
            get {
                return ResourceManager.GetString("In12Hours", resourceCulture);
            }
        }
        
        public static string In4Hours {
            get {
                return ResourceManager.GetString("In4Hours", resourceCulture);
            }
        }
        
        public static string IncompatibleProductInstalledMsg {
            get {
                return ResourceManager.GetString("IncompatibleProductInstalledMsg", resourceCulture);
            }
        }
        
        public static string InstallConnectPromoInstall {
            get {
                return ResourceManager.GetString("InstallConnectPromoInstall", resourceCulture);
            }
        }
        
        public static string InstallConnectPromoNotNow {
            get {
                return ResourceManager.GetString("InstallConnectPromoNotNow", resourceCulture);
            }
        }
        
        public static string InstallConnectPromoText {
            get {
                return ResourceManager.GetString("InstallConnectPromoText", resourceCulture);
            }
        }
        
        public static string InstallConnectPromoTitle {
            get {
                return ResourceManager.GetString("InstallConnectPromoTitle", resourceCulture);
            }
        }
        
        public static string InstallDate {
            get {
                return ResourceManager.GetString("InstallDate", resourceCulture);
            }
        }
        
        public static string InternetExplorerManager {
            get {
                return ResourceManager.GetString("InternetExplorerManager", resourceCulture);
            }
        }
        
        public static string InternetExplorerManagerOpen {
            get {
                return ResourceManager.GetString("InternetExplorerManagerOpen", resourceCulture);
            }
        }
        
        public static string InternetExplorerManagerText {
            get {
                return ResourceManager.GetString("InternetExplorerManagerText", resourceCulture);
            }
        }
        
        public static string InTheTrash {
            get {
                return ResourceManager.GetString("InTheTrash", resourceCulture);
            }
        }
        
        public static string IssuesButtonText {
            get {
                return ResourceManager.GetString("IssuesButtonText", resourceCulture);
            }
        }
        
        public static string IssuesDescription {
            get {
                return ResourceManager.GetString("IssuesDescription", resourceCulture);
            }
        }
        
        public static string IssuesDescriptionTitle {
            get {
                return ResourceManager.GetString("IssuesDescriptionTitle", resourceCulture);
            }
        }
        
        public static string IssuesInfo {
            get {
                return ResourceManager.GetString("IssuesInfo", resourceCulture);
            }
        }
        
        public static string IssuesRemaining {
            get {
                return ResourceManager.GetString("IssuesRemaining", resourceCulture);
            }
        }
        
        public static string IssuesSolved {
            get {
                return ResourceManager.GetString("IssuesSolved", resourceCulture);
            }
        }
        
        public static string IssuesString {
            get {
                return ResourceManager.GetString("IssuesString", resourceCulture);
            }
        }
        
        public static string Item {
            get {
                return ResourceManager.GetString("Item", resourceCulture);
            }
        }
        
        public static string Items {
            get {
                return ResourceManager.GetString("Items", resourceCulture);
            }
        }
        
        public static string ItemsToSolve {
            get {
                return ResourceManager.GetString("ItemsToSolve", resourceCulture);
            }
        }
        
        public static string JunkCleaner {
            get {
                return ResourceManager.GetString("JunkCleaner", resourceCulture);
            }
        }
        
        public static string JunkCleanerResultsTitle {
            get {
                return ResourceManager.GetString("JunkCleanerResultsTitle", resourceCulture);
            }
        }
        
        public static string LargeFileFinder {
            get {
                return ResourceManager.GetString("LargeFileFinder", resourceCulture);
            }
        }
        
        public static string LargeFileFinderDescr {
            get {
                return ResourceManager.GetString("LargeFileFinderDescr", resourceCulture);
            }
        }
        
        public static string LargeFileFinderDoneTitle {
            get {
                return ResourceManager.GetString("LargeFileFinderDoneTitle", resourceCulture);
            }
        }
        
        public static string LargeFileFinderResultsTitle {
            get {
                return ResourceManager.GetString("LargeFileFinderResultsTitle", resourceCulture);
            }
        }
        
        public static string LargeFileFinderScanTitle {
            get {
                return ResourceManager.GetString("LargeFileFinderScanTitle", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderAlsoCompressSubfolders {
            get {
                return ResourceManager.GetString("LargeFolderFinderAlsoCompressSubfolders", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderCompress {
            get {
                return ResourceManager.GetString("LargeFolderFinderCompress", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderCompressing {
            get {
                return ResourceManager.GetString("LargeFolderFinderCompressing", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderCompressWarning {
            get {
                return ResourceManager.GetString("LargeFolderFinderCompressWarning", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderDoneTitle {
            get {
                return ResourceManager.GetString("LargeFolderFinderDoneTitle", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderDontCompress {
            get {
                return ResourceManager.GetString("LargeFolderFinderDontCompress", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderFilesColumn {
            get {
                return ResourceManager.GetString("LargeFolderFinderFilesColumn", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderFoldersColumn {
            get {
                return ResourceManager.GetString("LargeFolderFinderFoldersColumn", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderItemsWereCompressed {
            get {
                return ResourceManager.GetString("LargeFolderFinderItemsWereCompressed", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderItemsWereUncompressed {
            get {
                return ResourceManager.GetString("LargeFolderFinderItemsWereUncompressed", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderItemWasCompressed {
            get {
                return ResourceManager.GetString("LargeFolderFinderItemWasCompressed", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderItemWasUncompressed {
            get {
                return ResourceManager.GetString("LargeFolderFinderItemWasUncompressed", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderNoPermission {
            get {
                return ResourceManager.GetString("LargeFolderFinderNoPermission", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderResultsTitle {
            get {
                return ResourceManager.GetString("LargeFolderFinderResultsTitle", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderScanTitle {
            get {
                return ResourceManager.GetString("LargeFolderFinderScanTitle", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderUncompressing {
            get {
                return ResourceManager.GetString("LargeFolderFinderUncompressing", resourceCulture);
            }
        }
        
        public static string LargeFolderFinderUncompressWarning {
            get {
                return ResourceManager.GetString("LargeFolderFinderUncompressWarning", resourceCulture);
            }
        }
        
        public static string LargestItems {
            get {
                return ResourceManager.GetString("LargestItems", resourceCulture);
            }
        }
        
        public static string LastScan {
            get {
                return ResourceManager.GetString("LastScan", resourceCulture);
            }
        }
        
        public static string LastUsed {
            get {
                return ResourceManager.GetString("LastUsed", resourceCulture);
            }
        }
        
        public static string Later {
            get {
                return ResourceManager.GetString("Later", resourceCulture);
            }
        }
        
        public static string LauncherQuickActionImproveBootTime {
            get {
                return ResourceManager.GetString("LauncherQuickActionImproveBootTime", resourceCulture);
            }
        }
        
        public static string LauncherQuickActionOptimize {
            get {
                return ResourceManager.GetString("LauncherQuickActionOptimize", resourceCulture);
            }
        }
        
        public static string LauncherStatusAnalyzing {
            get {
                return ResourceManager.GetString("LauncherStatusAnalyzing", resourceCulture);
            }
        }
        
        public static string LauncherStatusAnalyzingDone {
            get {
                return ResourceManager.GetString("LauncherStatusAnalyzingDone", resourceCulture);
            }
        }
        
        public static string LauncherStatusBootEntryChanged {
            get {
                return ResourceManager.GetString("LauncherStatusBootEntryChanged", resourceCulture);
            }
        }
        
        public static string LauncherStatusBootEntryChangedPlural {
            get {
                return ResourceManager.GetString("LauncherStatusBootEntryChangedPlural", resourceCulture);
            }
        }
        
        public static string LauncherStatusJunkDetected {
            get {
                return ResourceManager.GetString("LauncherStatusJunkDetected", resourceCulture);
            }
        }
        
        public static string LauncherStatusNoJunkDetected {
            get {
                return ResourceManager.GetString("LauncherStatusNoJunkDetected", resourceCulture);
            }
        }
        
        public static string LauncherStatusNothingOptimized {
            get {
                return ResourceManager.GetString("LauncherStatusNothingOptimized", resourceCulture);
            }
        }
        
        public static string LauncherStatusOptimized {
            get {
                return ResourceManager.GetString("LauncherStatusOptimized", resourceCulture);
            }
        }
        
        public static string LauncherStatusOptimizedBootTime {
            get {
                return ResourceManager.GetString("LauncherStatusOptimizedBootTime", resourceCulture);
            }
        }
        
        public static string LauncherStatusOptimizedBootTimePlural {
            get {
                return ResourceManager.GetString("LauncherStatusOptimizedBootTimePlural", resourceCulture);
            }
        }
        
        public static string LauncherStatusOptimizing {
            get {
                return ResourceManager.GetString("LauncherStatusOptimizing", resourceCulture);
            }
        }
        
        public static string LauncherStatusScanning {
            get {
                return ResourceManager.GetString("LauncherStatusScanning", resourceCulture);
            }
        }
        
        public static string LauncherStatusShortDescription {
            get {
                return ResourceManager.GetString("LauncherStatusShortDescription", resourceCulture);
            }
        }
        
        public static string LicenseActivation {
            get {
                return ResourceManager.GetString("LicenseActivation", resourceCulture);
            }
        }
        
        public static string LicenseActivationError1 {
            get {
                return ResourceManager.GetString("LicenseActivationError1", resourceCulture);
            }
        }
        
        public static string LicenseActivationError11 {
            get {
                return ResourceManager.GetString("LicenseActivationError11", resourceCulture);
            }
        }
        
        public static string LicenseActivationError113 {
            get {
                return ResourceManager.GetString("LicenseActivationError113", resourceCulture);
            }
        }
        
        public static string LicenseActivationError114 {
            get {
                return ResourceManager.GetString("LicenseActivationError114", resourceCulture);
            }
        }
        
        public static string LicenseActivationError12 {
            get {
                return ResourceManager.GetString("LicenseActivationError12", resourceCulture);
            }
        }
        
        public static string LicenseActivationError13 {
            get {
                return ResourceManager.GetString("LicenseActivationError13", resourceCulture);
            }
        }
        
        public static string LicenseActivationError15 {
            get {
                return ResourceManager.GetString("LicenseActivationError15", resourceCulture);
            }
        }
        
        public static string LicenseActivationError2 {
            get {
                return ResourceManager.GetString("LicenseActivationError2", resourceCulture);
            }
        }
        
        public static string LicenseActivationError7 {
            get {
                return ResourceManager.GetString("LicenseActivationError7", resourceCulture);
            }
        }
        
        public static string LicenseActivationError8 {
            get {
                return ResourceManager.GetString("LicenseActivationError8", resourceCulture);
            }
        }
        
        public static string LicenseActivationError9 {
            get {
                return ResourceManager.GetString("LicenseActivationError9", resourceCulture);
            }
        }
        
        public static string LicenseActivationInvalidConnection {
            get {
                return ResourceManager.GetString("LicenseActivationInvalidConnection", resourceCulture);
            }
        }
        
        public static string LicenseActivationSuccess {
            get {
                return ResourceManager.GetString("LicenseActivationSuccess", resourceCulture);
            }
        }
        
        public static string LicenseActivationTryLater {
            get {
                return ResourceManager.GetString("LicenseActivationTryLater", resourceCulture);
            }
        }
        
        public static string LicenseActivationUnknownError {
            get {
                return ResourceManager.GetString("LicenseActivationUnknownError", resourceCulture);
            }
        }
        
        public static string LicenseExpired {
            get {
                return ResourceManager.GetString("LicenseExpired", resourceCulture);
            }
        }
        
        public static string LicenseExpiredBuyNow {
            get {
                return ResourceManager.GetString("LicenseExpiredBuyNow", resourceCulture);
            }
        }
        
        public static string LicenseExpiredInfoList1 {
            get {
                return ResourceManager.GetString("LicenseExpiredInfoList1", resourceCulture);
            }
        }
        
        public static string LicenseExpiredInfoList2 {
            get {
                return ResourceManager.GetString("LicenseExpiredInfoList2", resourceCulture);
            }
        }
        
        public static string LicenseExpiredInfoList3 {
            get {
                return ResourceManager.GetString("LicenseExpiredInfoList3", resourceCulture);
            }
        }
        
        public static string LicenseExpiredInfoList4 {
            get {
                return ResourceManager.GetString("LicenseExpiredInfoList4", resourceCulture);
            }
        }
        
        public static string LicenseExpiredInfoList5 {
            get {
                return ResourceManager.GetString("LicenseExpiredInfoList5", resourceCulture);
            }
        }
        
        public static string LicenseExpiredInfoList6 {
            get {
                return ResourceManager.GetString("LicenseExpiredInfoList6", resourceCulture);
            }
        }
        
        public static string LicenseExpiredInfoText {
            get {
                return ResourceManager.GetString("LicenseExpiredInfoText", resourceCulture);
            }
        }
        
        public static string LicenseExpiredIssuesSolved {
            get {
                return ResourceManager.GetString("LicenseExpiredIssuesSolved", resourceCulture);
            }
        }
        
        public static string LicenseExpiredJunkDeleted {
            get {
                return ResourceManager.GetString("LicenseExpiredJunkDeleted", resourceCulture);
            }
        }
        
        public static string LicenseExpiredLicenseEnded {
            get {
                return ResourceManager.GetString("LicenseExpiredLicenseEnded", resourceCulture);
            }
        }
        
        public static string LicenseExpiredLogoTitle {
            get {
                return ResourceManager.GetString("LicenseExpiredLogoTitle", resourceCulture);
            }
        }
        
        public static string LicenseExpiredPaidText {
            get {
                return ResourceManager.GetString("LicenseExpiredPaidText", resourceCulture);
            }
        }
        
        public static string LicenseExpiredPaidTitle {
            get {
                return ResourceManager.GetString("LicenseExpiredPaidTitle", resourceCulture);
            }
        }
        
        public static string LicenseExpiredRegistrySolved {
            get {
                return ResourceManager.GetString("LicenseExpiredRegistrySolved", resourceCulture);
            }
        }
        
        public static string LicenseExpiredStartupWarning {
            get {
                return ResourceManager.GetString("LicenseExpiredStartupWarning", resourceCulture);
            }
        }
        
        public static string LicenseExpiredTrialEnded {
            get {
                return ResourceManager.GetString("LicenseExpiredTrialEnded", resourceCulture);
            }
        }
        
        public static string LicenseExpiredTrialText {
            get {
                return ResourceManager.GetString("LicenseExpiredTrialText", resourceCulture);
            }
        }
        
        public static string LicenseExpiredTrialTitle {
            get {
                return ResourceManager.GetString("LicenseExpiredTrialTitle", resourceCulture);
            }
        }
        
        public static string LicenseExpiresIn {
            get {
                return ResourceManager.GetString("LicenseExpiresIn", resourceCulture);
            }
        }
        
        public static string LicenseJunkCleaned {
            get {
                return ResourceManager.GetString("LicenseJunkCleaned", resourceCulture);
            }
        }
        
        public static string LicenseJunkFound {
            get {
                return ResourceManager.GetString("LicenseJunkFound", resourceCulture);
            }
        }
        
        public static string LicenseJunkFoundUnused {
            get {
                return ResourceManager.GetString("LicenseJunkFoundUnused", resourceCulture);
            }
        }
        
        public static string Limited {
            get {
                return ResourceManager.GetString("Limited", resourceCulture);
            }
        }
        
        public static string LoadingCookies {
            get {
                return ResourceManager.GetString("LoadingCookies", resourceCulture);
            }
        }
        
        public static string LowMemoryError {
            get {
                return ResourceManager.GetString("LowMemoryError", resourceCulture);
            }
        }
        
        public static string MaintenanceCleanAll {
            get {
                return ResourceManager.GetString("MaintenanceCleanAll", resourceCulture);
            }
        }
        
        public static string MaintenanceCleanSafe {
            get {
                return ResourceManager.GetString("MaintenanceCleanSafe", resourceCulture);
            }
        }
        
        public static string MaintenanceCleanSelected {
            get {
                return ResourceManager.GetString("MaintenanceCleanSelected", resourceCulture);
            }
        }
        
        public static string MaintenancePromptMe {
            get {
                return ResourceManager.GetString("MaintenancePromptMe", resourceCulture);
            }
        }
        
        public static string MainWindowCloseConfirm {
            get {
                return ResourceManager.GetString("MainWindowCloseConfirm", resourceCulture);
            }
        }
        
        public static string MainWindowCloseWarning {
            get {
                return ResourceManager.GetString("MainWindowCloseWarning", resourceCulture);
            }
        }
        
        public static string ManageExtensionsTools {
            get {
                return ResourceManager.GetString("ManageExtensionsTools", resourceCulture);
            }
        }
        
        public static string ManageSoftwareTools {
            get {
                return ResourceManager.GetString("ManageSoftwareTools", resourceCulture);
            }
        }
        
        public static string Manual {
            get {
                return ResourceManager.GetString("Manual", resourceCulture);
            }
        }
        
        public static string MBRBackupOrRestore {
            get {
                return ResourceManager.GetString("MBRBackupOrRestore", resourceCulture);
            }
        }
        
        public static string MBRBackupOrRestoreOpen {
            get {
                return ResourceManager.GetString("MBRBackupOrRestoreOpen", resourceCulture);
            }
        }
        
        public static string MBRBackupOrRestoreText {
            get {
                return ResourceManager.GetString("MBRBackupOrRestoreText", resourceCulture);
            }
        }
        
        public static string MenuAdvancedCleaner {
            get {
                return ResourceManager.GetString("MenuAdvancedCleaner", resourceCulture);
            }
        }
        
        public static string MenuBackupRecoveryTools {
            get {
                return ResourceManager.GetString("MenuBackupRecoveryTools", resourceCulture);
            }
        }
        
        public static string MenuBootOptimizer {
            get {
                return ResourceManager.GetString("MenuBootOptimizer", resourceCulture);
            }
        }
        
        public static string MenuCommunitySupport {
            get {
                return ResourceManager.GetString("MenuCommunitySupport", resourceCulture);
            }
        }
        
        public static string MenuDiskTools {
            get {
                return ResourceManager.GetString("MenuDiskTools", resourceCulture);
            }
        }
    }
}
