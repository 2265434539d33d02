namespace Dalrotia.SystemSpeedup.UI.Resources.Text {
    using System;
    
    
    public partial class Localization {
        
        /// <summary>
        ///   Looks up a localized string similar to Restore.
        /// </summary>
        public static string SystemRestoreToolRestore {
            get {
                return ResourceManager.GetString("SystemRestoreToolRestore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This would restore the computer settings to a previous point in time, eg. yesterday..
        /// </summary>
        public static string SystemRestoreToolRestoreMessage {
            get {
                return ResourceManager.GetString("SystemRestoreToolRestoreMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System restore tool.
        /// </summary>
        public static string SystemRestoreToolTitle {
            get {
                return ResourceManager.GetString("SystemRestoreToolTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undo changes.
        /// </summary>
        public static string SystemRestoreToolUndo {
            get {
                return ResourceManager.GetString("SystemRestoreToolUndo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        public static string SystemRestoreToolUnknown {
            get {
                return ResourceManager.GetString("SystemRestoreToolUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System Startup Time.
        /// </summary>
        public static string SystemStartupTime {
            get {
                return ResourceManager.GetString("SystemStartupTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System Tools Dashboard.
        /// </summary>
        public static string SystemToolsDashboard {
            get {
                return ResourceManager.GetString("SystemToolsDashboard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage startup programs, services, remove software, speed up Windows startup, remove junk files, restore point, manage disks and much more.
        /// </summary>
        public static string SystemToolsDescription {
            get {
                return ResourceManager.GetString("SystemToolsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Temporary.
        /// </summary>
        public static string Temporary {
            get {
                return ResourceManager.GetString("Temporary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All selected areas of your system were optimized.
        /// </summary>
        public static string TextOptimizationFinished {
            get {
                return ResourceManager.GetString("TextOptimizationFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not all selected areas of your system were optimized..
        /// </summary>
        public static string TextOptimizationFinishedNotAllOptimized {
            get {
                return ResourceManager.GetString("TextOptimizationFinishedNotAllOptimized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nothing was optimized on your system..
        /// </summary>
        public static string TextOptimizationFinishedNothingOptimized {
            get {
                return ResourceManager.GetString("TextOptimizationFinishedNothingOptimized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The scan has finished..
        /// </summary>
        public static string TextScanFinished {
            get {
                return ResourceManager.GetString("TextScanFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creating restore point before applying changes....
        /// </summary>
        public static string TextWhileCreatingRestorePoint {
            get {
                return ResourceManager.GetString("TextWhileCreatingRestorePoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optimizing...
        /// </summary>
        public static string TextWhileOptimizing {
            get {
                return ResourceManager.GetString("TextWhileOptimizing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scanning....
        /// </summary>
        public static string TextWhileScanning {
            get {
                return ResourceManager.GetString("TextWhileScanning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Th.
        /// </summary>
        public static string ThursdayShort {
            get {
                return ResourceManager.GetString("ThursdayShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Left:.
        /// </summary>
        public static string TimeLeft {
            get {
                return ResourceManager.GetString("TimeLeft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Today.
        /// </summary>
        public static string Today {
            get {
                return ResourceManager.GetString("Today", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toggle checks.
        /// </summary>
        public static string ToggleChecks {
            get {
                return ResourceManager.GetString("ToggleChecks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files.
        /// </summary>
        public static string ToolFiles {
            get {
                return ResourceManager.GetString("ToolFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tools.
        /// </summary>
        public static string Tools {
            get {
                return ResourceManager.GetString("Tools", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Free up disk space and remove privacy risks.
        /// </summary>
        public static string ToolsDescription {
            get {
                return ResourceManager.GetString("ToolsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tool status.
        /// </summary>
        public static string ToolStatus {
            get {
                return ResourceManager.GetString("ToolStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Option size.
        /// </summary>
        public static string TotalSizeDescr {
            get {
                return ResourceManager.GetString("TotalSizeDescr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Dalrotia GameBooster.
        /// </summary>
        public static string TrayIconGameBoosterMenuOpen {
            get {
                return ResourceManager.GetString("TrayIconGameBoosterMenuOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide notification area icon.
        /// </summary>
        public static string TrayIconHide {
            get {
                return ResourceManager.GetString("TrayIconHide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transform your PC into a rocket without worrying about overheating or security!.
        /// </summary>
        public static string TrayIconHint {
            get {
                return ResourceManager.GetString("TrayIconHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Dalrotia System Speedup.
        /// </summary>
        public static string TrayIconMenuOpen {
            get {
                return ResourceManager.GetString("TrayIconMenuOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Dalrotia Privacy Optimizer.
        /// </summary>
        public static string TrayIconPrivacyOptimizerMenuOpen {
            get {
                return ResourceManager.GetString("TrayIconPrivacyOptimizerMenuOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maybe later.
        /// </summary>
        public static string Trial2FreeLater {
            get {
                return ResourceManager.GetString("Trial2FreeLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activate your trial of Dalrotia PC Optimization Pro and keep your PC in top condition.
        /// </summary>
        public static string Trial2FreeSubtitle {
            get {
                return ResourceManager.GetString("Trial2FreeSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Try Dalrotia PC Optimization Pro free!.
        /// </summary>
        public static string Trial2FreeTitle {
            get {
                return ResourceManager.GetString("Trial2FreeTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Privacy Optimizer: protects your privacy and removes data collectors..
        /// </summary>
        public static string Trial2FreeWindowBenefit1 {
            get {
                return ResourceManager.GetString("Trial2FreeWindowBenefit1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstaller: removes all remains from programs you&apos;ve uninstalled.
        /// </summary>
        public static string Trial2FreeWindowBenefit2 {
            get {
                return ResourceManager.GetString("Trial2FreeWindowBenefit2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Game Booster: speeds up your games and enables a smooth gaming experience. Game Booster includes Overclock Monitor Extension.
        /// </summary>
        public static string Trial2FreeWindowBenefit3 {
            get {
                return ResourceManager.GetString("Trial2FreeWindowBenefit3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start optimizing: speeds up programs and boosts PC performance with a few simple clicks.
        /// </summary>
        public static string Trial2FreeWindowBenefit4 {
            get {
                return ResourceManager.GetString("Trial2FreeWindowBenefit4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activate trial.
        /// </summary>
        public static string Trial2FreeWindowStartButton {
            get {
                return ResourceManager.GetString("Trial2FreeWindowStartButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The system could not be checked for performance issues. Please check your internet connection and click Refresh or try again later..
        /// </summary>
        public static string TryAgainLater {
            get {
                return ResourceManager.GetString("TryAgainLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tu.
        /// </summary>
        public static string TuesdayShort {
            get {
                return ResourceManager.GetString("TuesdayShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// </summary>
        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uncheck All.
        /// </summary>
        public static string UncheckAllInGroup {
            get {
                return ResourceManager.GetString("UncheckAllInGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undo Changes.
        /// </summary>
        public static string UndoChanges {
            get {
                return ResourceManager.GetString("UndoChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The registry has been modified. Do you want to keep the changes?.
        /// </summary>
        public static string UndoRegistryTitle {
            get {
                return ResourceManager.GetString("UndoRegistryTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstaller.
        /// </summary>
        public static string Uninstaller {
            get {
                return ResourceManager.GetString("Uninstaller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All software.
        /// </summary>
        public static string UninstallerAllSoftware {
            get {
                return ResourceManager.GetString("UninstallerAllSoftware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to by name.
        /// </summary>
        public static string UninstallerAlphabetically {
            get {
                return ResourceManager.GetString("UninstallerAlphabetically", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Applications.
        /// </summary>
        public static string UninstallerApplications {
            get {
                return ResourceManager.GetString("UninstallerApplications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancelling {0}..
        /// </summary>
        public static string UninstallerCancelling {
            get {
                return ResourceManager.GetString("UninstallerCancelling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Review all the items you are going to uninstall and click Uninstall to continue. Dalrotia Uninstaller is active and ensures a complete removal of each selected item..
        /// </summary>
        public static string UninstallerDescr {
            get {
                return ResourceManager.GetString("UninstallerDescr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstallation failed.
        /// </summary>
        public static string UninstallerDoneHeaderFail {
            get {
                return ResourceManager.GetString("UninstallerDoneHeaderFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstallation partially completed.
        /// </summary>
        public static string UninstallerDoneHeaderPartial {
            get {
                return ResourceManager.GetString("UninstallerDoneHeaderPartial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstallation successful.
        /// </summary>
        public static string UninstallerDoneHeaderSuccess {
            get {
                return ResourceManager.GetString("UninstallerDoneHeaderSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;b&gt;{0} of {1} items were successfully uninstalled&lt;/b&gt;.
        /// </summary>
        public static string UninstallerDoneSubtitle {
            get {
                return ResourceManager.GetString("UninstallerDoneSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The uninstallation of some programs was not possible. Try again searching for some options like Repair or Modify using the context menu and check if the option is recommended. You can also try to reboot your system and repeat this action..
        /// </summary>
        public static string UninstallerFail {
            get {
                return ResourceManager.GetString("UninstallerFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 30 programs by size.
        /// </summary>
        public static string UninstallerLargePrograms {
            get {
                return ResourceManager.GetString("UninstallerLargePrograms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modify.
        /// </summary>
        public static string UninstallerModify {
            get {
                return ResourceManager.GetString("UninstallerModify", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modify programs.
        /// </summary>
        public static string UninstallerModifyConfirmHeader {
            get {
                return ResourceManager.GetString("UninstallerModifyConfirmHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modification failed.
        /// </summary>
        public static string UninstallerModifyDoneHeaderFail {
            get {
                return ResourceManager.GetString("UninstallerModifyDoneHeaderFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modification partially completed.
        /// </summary>
        public static string UninstallerModifyDoneHeaderPartial {
            get {
                return ResourceManager.GetString("UninstallerModifyDoneHeaderPartial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modification successful.
        /// </summary>
        public static string UninstallerModifyDoneHeaderSuccess {
            get {
                return ResourceManager.GetString("UninstallerModifyDoneHeaderSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modifying {0}..
        /// </summary>
        public static string UninstallerModifying {
            get {
                return ResourceManager.GetString("UninstallerModifying", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        public static string UninstallerOpen {
            get {
                return ResourceManager.GetString("UninstallerOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open in registry.
        /// </summary>
        public static string UninstallerOpenInRegistry {
            get {
                return ResourceManager.GetString("UninstallerOpenInRegistry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open install location.
        /// </summary>
        public static string UninstallerOpenInstallLocation {
            get {
                return ResourceManager.GetString("UninstallerOpenInstallLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} of {1}.
        /// </summary>
        public static string UninstallerProgressFormatString {
            get {
                return ResourceManager.GetString("UninstallerProgressFormatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recently installed.
        /// </summary>
        public static string UninstallerRecentlyInstalled {
            get {
                return ResourceManager.GetString("UninstallerRecentlyInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repair.
        /// </summary>
        public static string UninstallerRepair {
            get {
                return ResourceManager.GetString("UninstallerRepair", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repair programs.
        /// </summary>
        public static string UninstallerRepairConfirmHeader {
            get {
                return ResourceManager.GetString("UninstallerRepairConfirmHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repair failed.
        /// </summary>
        public static string UninstallerRepairDoneHeaderFail {
            get {
                return ResourceManager.GetString("UninstallerRepairDoneHeaderFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repair partially completed.
        /// </summary>
        public static string UninstallerRepairDoneHeaderPartial {
            get {
                return ResourceManager.GetString("UninstallerRepairDoneHeaderPartial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repair successful.
        /// </summary>
        public static string UninstallerRepairDoneHeaderSuccess {
            get {
                return ResourceManager.GetString("UninstallerRepairDoneHeaderSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repairing {0}..
        /// </summary>
        public static string UninstallerRepairing {
            get {
                return ResourceManager.GetString("UninstallerRepairing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your list has been reset..
        /// </summary>
        public static string UninstallerResetSelection {
            get {
                return ResourceManager.GetString("UninstallerResetSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully completed. All selected items have been removed..
        /// </summary>
        public static string UninstallerSuccess {
            get {
                return ResourceManager.GetString("UninstallerSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System components.
        /// </summary>
        public static string UninstallerSystemComponents {
            get {
                return ResourceManager.GetString("UninstallerSystemComponents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;b&gt;Windows telemetry apps.&lt;/b&gt;&lt;br&gt; These tools send usage data to the developer company..
        /// </summary>
        public static string UninstallerTelemetryApps {
            get {
                return ResourceManager.GetString("UninstallerTelemetryApps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Review all the items you are going to uninstall and click Uninstall to continue. Dalrotia Uninstaller will guarantee the complete removal of each item..
        /// </summary>
        public static string UninstallerText {
            get {
                return ResourceManager.GetString("UninstallerText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} has more tools{1}.
        /// </summary>
        public static string UninstallerToolsTitle {
            get {
                return ResourceManager.GetString("UninstallerToolsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstall.
        /// </summary>
        public static string UninstallerUninstall {
            get {
                return ResourceManager.GetString("UninstallerUninstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstall programs.
        /// </summary>
        public static string UninstallerUninstallConfirmHeader {
            get {
                return ResourceManager.GetString("UninstallerUninstallConfirmHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstalling {0}..
        /// </summary>
        public static string UninstallerUninstalling {
            get {
                return ResourceManager.GetString("UninstallerUninstalling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows Store Apps.
        /// </summary>
        public static string UninstallerWindowsStoreApps {
            get {
                return ResourceManager.GetString("UninstallerWindowsStoreApps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows Updates.
        /// </summary>
        public static string UninstallerWindowsUpdates {
            get {
                return ResourceManager.GetString("UninstallerWindowsUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creation not guaranteed..
        /// </summary>
        public static string UnreliableRestorePointCreationInformation {
            get {
                return ResourceManager.GetString("UnreliableRestorePointCreationInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;{0}&apos; contains options marked as unsafe. Choosing to optimize unsafe parts may improve your system&apos;s performance, but could also remove features you are using and introduce security issues.
        ///Dalrotia System Speedup does not guarantee compensation in case of unwanted effects.
        ///Are you sure you want to choose unsafe parts for optimization?.
        /// </summary>
        public static string UnsafeSubcategoriesWarning {
            get {
                return ResourceManager.GetString("UnsafeSubcategoriesWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uncheck All.
        /// </summary>
        public static string UnselectAll {
            get {
                return ResourceManager.GetString("UnselectAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update.
        /// </summary>
        public static string UpdateDownloadAndInstall {
            get {
                return ResourceManager.GetString("UpdateDownloadAndInstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error while downloading or installing the update..
        /// </summary>
        public static string UpdateDownloadInstallError {
            get {
                return ResourceManager.GetString("UpdateDownloadInstallError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update was downloaded and it will be installed. Dalrotia System Speedup will restart automatically..
        /// </summary>
        public static string UpdateDownloadInstallStarted {
            get {
                return ResourceManager.GetString("UpdateDownloadInstallStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No updates.
        /// </summary>
        public static string UpdateNoAvailable {
            get {
                return ResourceManager.GetString("UpdateNoAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updating performance status..
        /// </summary>
        public static string UpdatingScores {
            get {
                return ResourceManager.GetString("UpdatingScores", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &quot;Upgrade now.
        /// </summary>
        public static string UpgradeNowV1Free {
            get {
                return ResourceManager.GetString("UpgradeNowV1Free", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Full access to all Privacy Optimizer features.
        /// </summary>
        public static string UpgradeNowV1FreeFeature1 {
            get {
                return ResourceManager.GetString("UpgradeNowV1FreeFeature1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Full access to all Game Booster features.
        /// </summary>
        public static string UpgradeNowV1FreeFeature2 {
            get {
                return ResourceManager.GetString("UpgradeNowV1FreeFeature2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Full access to all Uninstaller features.
        /// </summary>
        public static string UpgradeNowV1FreeFeature3 {
            get {
                return ResourceManager.GetString("UpgradeNowV1FreeFeature3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatically removes telemetry services and files..
        /// </summary>
        public static string UpgradeNowV1ProFeature1 {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProFeature1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You will be the only one accessing your own system information..
        /// </summary>
        public static string UpgradeNowV1ProFeature1Bonus {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProFeature1Bonus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forget about ads appearing on your lock screen..
        /// </summary>
        public static string UpgradeNowV1ProFeature2 {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProFeature2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You may need to unlock your computer to receive calls or emails from family and friends..
        /// </summary>
        public static string UpgradeNowV1ProFeature2Bonus {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProFeature2Bonus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prevents data compromise during illegal logins..
        /// </summary>
        public static string UpgradeNowV1ProFeature3 {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProFeature3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In this example, we suppose someone is trying to login as you. After 10 attempts - you guessed the password - you would be able to access your PC and personal files..
        /// </summary>
        public static string UpgradeNowV1ProFeature3Bonus {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProFeature3Bonus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Includes Automatic updates to prevent outdated drivers..
        /// </summary>
        public static string UpgradeNowV1ProLine1 {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProLine1", resourceCulture);
            }
        }
        
        public static string UpgradeNowV1ProLine1Margin {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProLine1Margin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 80px.
        /// </summary>
        public static string UpgradeNowV1ProLine1Size {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProLine1Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Includes Advanced versions of Privacy Optimizer and Game Booster..
        /// </summary>
        public static string UpgradeNowV1ProLine2 {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProLine2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 130px.
        /// </summary>
        public static string UpgradeNowV1ProLine2Margin {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProLine2Margin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 94px.
        /// </summary>
        public static string UpgradeNowV1ProLine2Size {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProLine2Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Full versions of these tools: Uninstaller, Extension Cleaner &amp; Browser Plug-ins Manager..
        /// </summary>
        public static string UpgradeNowV1ProLine3 {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProLine3", resourceCulture);
            }
        }
        
        public static string UpgradeNowV1ProLine3Margin {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProLine3Margin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 60px.
        /// </summary>
        public static string UpgradeNowV1ProLine3Size {
            get {
                return ResourceManager.GetString("UpgradeNowV1ProLine3Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade now to Pro version.
        /// </summary>
        public static string UpgradeNowV1Title {
            get {
                return ResourceManager.GetString("UpgradeNowV1Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &quot;Upgrade version.
        /// </summary>
        public static string UpgradeNowV2Feature1 {
            get {
                return ResourceManager.GetString("UpgradeNowV2Feature1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get ready to enjoy smooth and fast-loading games and transform your PC into a high-performing gaming device!.
        /// </summary>
        public static string UpgradeNowV2Feature2 {
            get {
                return ResourceManager.GetString("UpgradeNowV2Feature2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove low-quality code that affects your PC performance, once installed..
        /// </summary>
        public static string UpgradeNowV2Feature3 {
            get {
                return ResourceManager.GetString("UpgradeNowV2Feature3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detect browsers software installed and help you uninstall it properly. Including malicious software..
        /// </summary>
        public static string UpgradeNowV2Feature4 {
            get {
                return ResourceManager.GetString("UpgradeNowV2Feature4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Block Windows Privacy settings that allow data collection by Microsoft. Your Browsing history is uniquely accessible only for you. Once blocked, the statistics and status will be verified, taking into consideration your gaming launguage settings..
        /// </summary>
        public static string UpgradeNowV2Feature5 {
            get {
                return ResourceManager.GetString("UpgradeNowV2Feature5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync with Dalrotia System Speedup!.
        /// </summary>
        public static string UpgradeNowV2Headline {
            get {
                return ResourceManager.GetString("UpgradeNowV2Headline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade.
        /// </summary>
        public static string UpgradeNowV2Title {
            get {
                return ResourceManager.GetString("UpgradeNowV2Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove bloatware from your computer..
        /// </summary>
        public static string UpgradeNowV3Feature1 {
            get {
                return ResourceManager.GetString("UpgradeNowV3Feature1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Excessive small programs which neither improves nor increases your PC&apos;s stability..
        /// </summary>
        public static string UpgradeNowV3Feature2 {
            get {
                return ResourceManager.GetString("UpgradeNowV3Feature2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstall unused plug-ins and extensions..
        /// </summary>
        public static string UpgradeNowV3Feature3 {
            get {
                return ResourceManager.GetString("UpgradeNowV3Feature3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimize Windows Store data collection..
        /// </summary>
        public static string UpgradeNowV3Feature4 {
            get {
                return ResourceManager.GetString("UpgradeNowV3Feature4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed up your system start-up time..
        /// </summary>
        public static string UpgradeNowV3Feature5 {
            get {
                return ResourceManager.GetString("UpgradeNowV3Feature5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade for more optimized features!.
        /// </summary>
        public static string UpgradeNowV3SubTitle {
            get {
                return ResourceManager.GetString("UpgradeNowV3SubTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control re-installing telemetry files.
        /// </summary>
        public static string UpgradeNowV3Title {
            get {
                return ResourceManager.GetString("UpgradeNowV3Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clean up PC Junk and block old data collection..
        /// </summary>
        public static string UpgradeNowV4Feature1 {
            get {
                return ResourceManager.GetString("UpgradeNowV4Feature1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Request your profile information e-mail: the data Microsoft has being sharing..
        /// </summary>
        public static string UpgradeNowV4Feature2 {
            get {
                return ResourceManager.GetString("UpgradeNowV4Feature2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock your PC: prevents attempts to tamper with your identity..
        /// </summary>
        public static string UpgradeNowV4Feature3 {
            get {
                return ResourceManager.GetString("UpgradeNowV4Feature3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Today only: enjoy 3 months for the price of 1..
        /// </summary>
        public static string UpgradeNowV4Feature4 {
            get {
                return ResourceManager.GetString("UpgradeNowV4Feature4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed up your games with Game Booster..
        /// </summary>
        public static string UpgradeNowV4Feature5 {
            get {
                return ResourceManager.GetString("UpgradeNowV4Feature5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade to Dalrotia System Speedup Pro.
        /// </summary>
        public static string UpgradeNowV4Title {
            get {
                return ResourceManager.GetString("UpgradeNowV4Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade.
        /// </summary>
        public static string UpgradeToPro {
            get {
                return ResourceManager.GetString("UpgradeToPro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maybe Later.
        /// </summary>
        public static string UpgradeToProLater {
            get {
                return ResourceManager.GetString("UpgradeToProLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Up to = 90%.
        /// </summary>
        public static string UpTo90Percent {
            get {
                return ResourceManager.GetString("UpTo90Percent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to used out of.
        /// </summary>
        public static string UsedOutOf {
            get {
                return ResourceManager.GetString("UsedOutOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not available.
        /// </summary>
        public static string ValueNotAvailable {
            get {
                return ResourceManager.GetString("ValueNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Version {0} is newly installed. View changes.
        /// </summary>
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View changes.
        /// </summary>
        public static string ViewChanges {
            get {
                return ResourceManager.GetString("ViewChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Volume.
        /// </summary>
        public static string Volume {
            get {
                return ResourceManager.GetString("Volume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Try pressing Ctrl+Alt+Del and start Task Manager. Terminate a deadlocked process or press CTRL+Alt+Delete and restart your system..
        /// </summary>
        public static string WaitingTip01 {
            get {
                return ResourceManager.GetString("WaitingTip01", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To speed up your downloads, copy a 2 GB file onto your system. Download again according to a speed test saved.
        ///For more accurate results, shut down all other connections before launching your speed test. If you perform download speed test only, you will only get half the download speed..
        /// </summary>
        public static string WaitingTip02 {
            get {
                return ResourceManager.GetString("WaitingTip02", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Watching movies on your desktop during work, will take over your PC&apos;s resources so refreshing the browser page or updating your Nvidia Card driver may take considerable time..
        /// </summary>
        public static string WaitingTip03 {
            get {
                return ResourceManager.GetString("WaitingTip03", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Avoid constant use of intense programs like Adobe Photoshop, Illustrator and others to ensure no problems will occure. In case there is, reinstall these programs..
        /// </summary>
        public static string WaitingTip04 {
            get {
                return ResourceManager.GetString("WaitingTip04", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A loading circle, moving animation or an abrupt halt of an assembling program, could mean your RAM memory is reserved for other intense tasks..
        /// </summary>
        public static string WaitingTip05 {
            get {
                return ResourceManager.GetString("WaitingTip05", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aggressive advertisements may gain access to your PC with the purpose to mislead you into doing actions as a &apos;click&apos;. This method is a type of malware called &apos;Clickjacking&apos;..
        /// </summary>
        public static string WaitingTip06 {
            get {
                return ResourceManager.GetString("WaitingTip06", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Defragmenting regularly keeps your system balanced. This helps accessing separated data faster and makes your computer run smoother..
        /// </summary>
        public static string WaitingTip07 {
            get {
                return ResourceManager.GetString("WaitingTip07", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Driverless devices for your System Drive may damage or impact your PC performance. Make sure the device is properly connected to your System Drive..
        /// </summary>
        public static string WaitingTip08 {
            get {
                return ResourceManager.GetString("WaitingTip08", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Avoid using unreliable sources to download or play your games. These sites sometimes concentrate harmful software or exploits nested on their system..
        /// </summary>
        public static string WaitingTip09 {
            get {
                return ResourceManager.GetString("WaitingTip09", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Having several programs loading simultaneously may slow your PC performance a lot. Make sure to only do what&apos;s really necessary..
        /// </summary>
        public static string WaitingTip10 {
            get {
                return ResourceManager.GetString("WaitingTip10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Always connect your computer to an uninterruptible power supply to avoid unexpected shutdowns during high tension loads..
        /// </summary>
        public static string WaitingTip11 {
            get {
                return ResourceManager.GetString("WaitingTip11", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Turning on too many programs loose on the desktop for use when required may be undermining your computer&apos;s performance..
        /// </summary>
        public static string WaitingTip12 {
            get {
                return ResourceManager.GetString("WaitingTip12", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Frequent downloading and deleting of your memory files will somehow layer your system capability..
        /// </summary>
        public static string WaitingTip13 {
            get {
                return ResourceManager.GetString("WaitingTip13", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to It is important to check for operating system updates and install them whenever they become available, as this will affect your operating system’s performance. Remember never to use your computer while installing updates..
        /// </summary>
        public static string WaitingTip14 {
            get {
                return ResourceManager.GetString("WaitingTip14", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Monitor your System RAM usage, it may depict that your PC needs additional RAM to support its system capabilities..
        /// </summary>
        public static string WaitingTip15 {
            get {
                return ResourceManager.GetString("WaitingTip15", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Empty Recycle Bin regularly. These files are occupying space on your disk and you can free up space making your computer run faster..
        /// </summary>
        public static string WaitingTip16 {
            get {
                return ResourceManager.GetString("WaitingTip16", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PC junk disturbs the system and our speedup process is a great option to boost your pc speed up..
        /// </summary>
        public static string WaitingTip17 {
            get {
                return ResourceManager.GetString("WaitingTip17", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Using more than one video streaming platform at the same time consumes considerable amount of CPU usage..
        /// </summary>
        public static string WaitingTip18 {
            get {
                return ResourceManager.GetString("WaitingTip18", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Eliminating the unnecessary frame rate using applications will be affecting your gaming experience mainly Video Games..
        /// </summary>
        public static string WaitingTip19 {
            get {
                return ResourceManager.GetString("WaitingTip19", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimize your computer&apos;s stress. Check your CPU usage regularly and monitor the temperature, fan speed and clock speed, when it&apos;s gaming or being used to view movies, especially while it&apos;s fully loaded..
        /// </summary>
        public static string WaitingTip20 {
            get {
                return ResourceManager.GetString("WaitingTip20", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High temperature or clogged dust on the fan often overheats CPU. Make sure to keep the the housing dust free..
        /// </summary>
        public static string WaitingTip21 {
            get {
                return ResourceManager.GetString("WaitingTip21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not use your computer during first system start-up after one imposes a change or restart..
        /// </summary>
        public static string WaitingTip22 {
            get {
                return ResourceManager.GetString("WaitingTip22", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unit installation disks are often unnecessary. Store them in folders and maintain a portable version on a USB memory, for emergency or low disk space..
        /// </summary>
        public static string WaitingTip23 {
            get {
                return ResourceManager.GetString("WaitingTip23", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimize visual effects to accelerate the speed of Windows. This optimization boosts the pc performance and makes the screen sharper..
        /// </summary>
        public static string WaitingTip24 {
            get {
                return ResourceManager.GetString("WaitingTip24", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compressing meaningless files may also be causing a decrease in your pc performance. Check your disk for junk and use an archiver for additional security..
        /// </summary>
        public static string WaitingTip25 {
            get {
                return ResourceManager.GetString("WaitingTip25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Free up disk space on documents fragmenting disk. A way to bypass this is by encrypting your files on the disk..
        /// </summary>
        public static string WaitingTip26 {
            get {
                return ResourceManager.GetString("WaitingTip26", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep track on your startup programs. Disable those programs dealing with electromagnetic waves like Wi-Fi services since they unnecessarily consumes memory..
        /// </summary>
        public static string WaitingTip27 {
            get {
                return ResourceManager.GetString("WaitingTip27", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check all your Windows Services and do not disable any without checking possible impacts on PC system taking into account each function of each service..
        /// </summary>
        public static string WaitingTip28 {
            get {
                return ResourceManager.GetString("WaitingTip28", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use a Virtual Disk instead of installing new software to the computer..
        /// </summary>
        public static string WaitingTip29 {
            get {
                return ResourceManager.GetString("WaitingTip29", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Regular updates can also compromise pc performance. Most of the programs require dancing with specific versions and updating can break them..
        /// </summary>
        public static string WaitingTip30 {
            get {
                return ResourceManager.GetString("WaitingTip30", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Avoid multiple task load on your pc at the same time. Try spreading work load until it&apos;s at least 60% loaded..
        /// </summary>
        public static string WaitingTip31 {
            get {
                return ResourceManager.GetString("WaitingTip31", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Avoid gaming and intense tasks for the day. Your RAM needs to stay cool for better system performance..
        /// </summary>
        public static string WaitingTip32 {
            get {
                return ResourceManager.GetString("WaitingTip32", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Power management slows down pc performance. Customize your preferences on Control Panel, according the software or games you play opting for more performance..
        /// </summary>
        public static string WaitingTip33 {
            get {
                return ResourceManager.GetString("WaitingTip33", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Press CTRL+ALT+DELETE and switch it to Ascending Order until you find out which program is consuming the memory and use the End Process key..
        /// </summary>
        public static string WaitingTip34 {
            get {
                return ResourceManager.GetString("WaitingTip34", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Avoiding restarting your PC constantly - unnecessary feature configuration changes force your computer to restart, wasting time and crippling the PC performance..
        /// </summary>
        public static string WaitingTip35 {
            get {
                return ResourceManager.GetString("WaitingTip35", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maintain your system out of your elders reach: horizontal position minimizes heat effect and makes functions straighter during data performance..
        /// </summary>
        public static string WaitingTip36 {
            get {
                return ResourceManager.GetString("WaitingTip36", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In most cases, the use of a Virtual Machine is decent to prevent physical drive damage..
        /// </summary>
        public static string WaitingTip37 {
            get {
                return ResourceManager.GetString("WaitingTip37", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable your PC LOGON notifications raising abilities or use the auto-Login mechanism..
        /// </summary>
        public static string WaitingTip38 {
            get {
                return ResourceManager.GetString("WaitingTip38", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multi-tasking is not always the best choice. It depends on your job and what feels more productive and valuable for what you are working on..
        /// </summary>
        public static string WaitingTip39 {
            get {
                return ResourceManager.GetString("WaitingTip39", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Over time, unnecessary files accumulate and computer performance suffers, check your folders regularly..
        /// </summary>
        public static string WaitingTip40 {
            get {
                return ResourceManager.GetString("WaitingTip40", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Checking, accessing or opening folders for several times allocates system resources so make sure to just do necessary consumptions. Look for alternative tasks to do in between..
        /// </summary>
        public static string WaitingTip41 {
            get {
                return ResourceManager.GetString("WaitingTip41", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}uk?q={1}.
        /// </summary>
        public static string WebSearchURL {
            get {
                return ResourceManager.GetString("WebSearchURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to We.
        /// </summary>
        public static string WednesdayShort {
            get {
                return ResourceManager.GetString("WednesdayShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Weekly.
        /// </summary>
        public static string Weekly {
            get {
                return ResourceManager.GetString("Weekly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your Sound Schemes are disabled or set to No Sounds. Switch to the Sounds tab on your Sound settings (Control Panel), and turn off your Sound Scheme. Don’t want Windows Start Tone? Clear the Play Windows Start-up Sound checkbox..
        /// </summary>
        public static string WindowsModeDescr {
            get {
                return ResourceManager.GetString("WindowsModeDescr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sound scheme is disabled or set to &quot;No Sounds&quot;.
        /// </summary>
        public static string WindowsModeShortDescr {
            get {
                return ResourceManager.GetString("WindowsModeShortDescr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sound schemes.
        /// </summary>
        public static string WindowsModeTitle {
            get {
                return ResourceManager.GetString("WindowsModeTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows power mode.
        /// </summary>
        public static string WindowsPowerMode {
            get {
                return ResourceManager.GetString("WindowsPowerMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dalrotia System Speedup.
        /// </summary>
        public static string WindowTitle {
            get {
                return ResourceManager.GetString("WindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dalrotia System Speedup - Free version.
        /// </summary>
        public static string WindowTitleFree {
            get {
                return ResourceManager.GetString("WindowTitleFree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dalrotia System Speedup - License expired.
        /// </summary>
        public static string WindowTitleLicenseExpired {
            get {
                return ResourceManager.GetString("WindowTitleLicenseExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dalrotia System Speedup - License expires in {0} day(s).
        /// </summary>
        public static string WindowTitleLicenseExpires {
            get {
                return ResourceManager.GetString("WindowTitleLicenseExpires", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dalrotia System Speedup - Pro version.
        /// </summary>
        public static string WindowTitlePro {
            get {
                return ResourceManager.GetString("WindowTitlePro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dalrotia System Speedup - Trial version.
        /// </summary>
        public static string WindowTitleTrial {
            get {
                return ResourceManager.GetString("WindowTitleTrial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dalrotia System Speedup - Trial expired.
        /// </summary>
        public static string WindowTitleTrialExpired {
            get {
                return ResourceManager.GetString("WindowTitleTrialExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dalrotia System Speedup - Trial expires in {0} day(s).
        /// </summary>
        public static string WindowTitleTrialExpires {
            get {
                return ResourceManager.GetString("WindowTitleTrialExpires", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wipe.
        /// </summary>
        public static string Wipe {
            get {
                return ResourceManager.GetString("Wipe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wiper.
        /// </summary>
        public static string Wiper {
            get {
                return ResourceManager.GetString("Wiper", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wiper details.
        /// </summary>
        public static string WiperOpen {
            get {
                return ResourceManager.GetString("WiperOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Securely deletes your personal data once and for all!.
        /// </summary>
        public static string WiperText {
            get {
                return ResourceManager.GetString("WiperText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your disks.
        /// </summary>
        public static string YourDisksTitle {
            get {
                return ResourceManager.GetString("YourDisksTitle", resourceCulture);
            }
        }
    }
}
