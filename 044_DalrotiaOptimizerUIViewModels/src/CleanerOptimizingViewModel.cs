/*
 * Runs the cleaner's repair pass on the shared progress-handling base. Start arguments ask for
 * simple repair mode in the current Windows session. Statistics updates feed Progress and the
 * processed size, and completion picks the next page. On completion, which is moved onto the UI
 * dispatcher, the done page is shown. The exception is an uncancelled run with the
 * shutdown-after-repair option both licensed and enabled: then the option is cleared and the utils
 * service is asked to close Windows. The license feature is checked before the stored
 * "Scanner"/"ShutdownAfterRepair" setting is read.
 */
using System;
using System.Diagnostics;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class CleanerOptimizingViewModel : ProgressHandlingViewModelBase<IMasterCleanerServiceClient, MasterServiceStartCleanArgs, MasterCleanerStatistics>, IViewModelEvents
    {

        #region interface

        #region properties

        #region services

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }
        #endregion
        #endregion

        #endregion

        #region private

        /// <summary>
        /// Supplies the arguments the base passes to MasterService.Start; the session id is the
        /// Windows session of the current process.
        /// </summary>
        protected override MasterServiceStartCleanArgs GetStartArgs()
        {
            MasterServiceStartCleanArgs args = new MasterServiceStartCleanArgs();
            args.SessionId = Process.GetCurrentProcess().SessionId;
            args.Mode = MasterScannerMode.RepairModeSimple;
            return args;
        }

        /// <summary>
        /// The base calls this from its background polling task, so the page switch is pushed onto
        /// the container's UI dispatcher. Invoke blocks the polling thread until ShowNextPage
        /// returns.
        /// </summary>
        protected override void OnFinished(bool cancelled)
        {
            Container.Resolve<Dispatcher>().Invoke((System.Action)(() =>
            {
                ShowNextPage(cancelled);
            }));
        }

        /// <summary>
        /// The base ProgressSize setter ignores values that are not larger than the current size,
        /// and the first positive value triggers the one-time size text.
        /// </summary>
        protected override void OnProgress(MasterCleanerStatistics stats)
        {
            Progress = stats.Progress;
            ProgressSize = stats.Size;
        }

        protected override string GetStatusText()
        {
            return Localization.CleanerOptimizing;
        }

        protected override string GetProgressSizeText()
        {
            return Localization.CleanerOptimizingStatusTip;
        }

        private void ShowNextPage(bool cancelled)
        {
            MainWindowViewModel mainWindowVm = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;

            // Truth table: cancelled=true always shows the done page. cancelled=false shows the
            // done page unless ShutdownAfterRepair returns true, in which case Windows is closed.
            if (!ShutdownAfterRepair() ||
                cancelled)
            {
                // if the work is done cancelled the done screen is shown even if the shutdown after 
                // cleanup flag is set. This is for the case that the user is unsure if he wants to 
                // repair everything. But if the user actually repairs, the setting should apply.
                
                Log.Verbose(Dalrotia.Optimizer.Common.Tools.LogModule.ModuleCleaner, "<AdvancedCleaner> Clean finished, showing done");
                mainWindowVm.SetContentView("AdvancedCleanerDone", PanelAnimationInfo.Animation.Horizontal, PanelAnimationInfo.Direction.Next, 0.5, 0 , 0.5, true);
            }
            else
            {
                // The option is reset to "0" before CloseWindows is requested.
                ResetShutdownAfterRepair();

                Log.Verbose(Dalrotia.Optimizer.Common.Tools.LogModule.ModuleCleaner, "<AdvancedCleaner> Clean finished, automatically power off");
                UtilsService.CloseWindows();
            }
        }

        /// <summary>
        /// Returns true only when the license reply is exactly Yes and the stored value is exactly
        /// "1". A missing value falls back to the default "0", so it yields false, as does any
        /// other string.
        /// </summary>
        private bool ShutdownAfterRepair()
        {
            if (LicenseService.GetFeature(new LicenseFeatureArgs()
            {
                Feature = LicenseFeature.ShutdownAfterRepair
            }).Available != LicenseFeatureAvailable.Yes)
                return false;

            return SettingsService.GetValue(new SettingsGetArgs()
            {
                Section = "Scanner",
                Key = "ShutdownAfterRepair",
                Default = "0"
            }).Value == "1";
        }

        private void ResetShutdownAfterRepair()
        {
            // reset the shutdown after cleanup option as it might otherwise interfere at some other point in time
            // while the shutdown flag was only intended for the previously set cleanup.
            SettingsService.SetValue(new SettingsSetArgs()
            {
                Section = "Scanner",
                Key = "ShutdownAfterRepair",
                Value = "0"
            });
        }
        #endregion
    }
}
