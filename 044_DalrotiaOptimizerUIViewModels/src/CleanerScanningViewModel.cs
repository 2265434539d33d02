/*
 * Drives the scan-only progress page of the advanced cleaner on top of a shared progress base
 * class. It supplies the start arguments, the progress mapping, the texts and the step taken at
 * the end. Progress updates take the overall progress and the size reported for the
 * AdvancedCleaner scanner. When the scan finishes, the next page is chosen on the dispatcher: the
 * results page, or the optimizing page when automatic repair is licensed, switched on and the scan
 * was not cancelled.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
	public class CleanerScanningViewModel : ProgressHandlingViewModelBase<IMasterScannerServiceClient, MasterServiceStartScanArgs, MasterScannerStatistics>, IViewModelEvents
	{
        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        protected override MasterServiceStartScanArgs GetStartArgs()
        {
            var args = new MasterServiceStartScanArgs();
            // Ties the scan to the Windows session of the running UI process, and ScanOnly limits
            // this run to scanning.
            args.SessionId = Process.GetCurrentProcess().SessionId;
            args.Mode = MasterScannerMode.ScanOnly;
            return args;
        }

        protected override void OnFinished(bool cancelled)
        {
            // Invoke runs ShowNextPage synchronously on the container's Dispatcher, so the view
            // switch happens on that dispatcher's thread and the call returns only after it has
            // completed.
            Container.Resolve<Dispatcher>().Invoke(() => ShowNextPage(cancelled));
        }

        protected override void OnProgress(MasterScannerStatistics stats)
        {
            Progress = stats.Progress;
            // When the statistics hold no AdvancedCleaner entry, ProgressSize keeps its previous
            // value while Progress still moves.
            if (stats.Statistics.FirstOrDefault(item => item.Scanner.Equals(MasterServiceScanner.AdvancedCleaner)) != null)
            {
                ProgressSize = stats.Statistics.First(item => item.Scanner.Equals(MasterServiceScanner.AdvancedCleaner)).Value;
            }
        }

        protected override string GetStatusText()
        {
            return Localization.CleanerScanning;
        }

        protected override string GetProgressSizeText()
        {
            return Localization.CleanerScanningStatusTip;
        }

        private void ShowNextPage(bool cancelling)
        {
            var mainViewModel = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
            // OptimizeAfterScan is evaluated before the cancel flag, so the license and settings
            // lookups run even for a cancelled scan; a cancel still always leads to the results
            // page.
            if (!OptimizeAfterScan() || cancelling)
            {
                Log.Verbose(LogModule.GUI, "<AdvancedCleaner> Scan finished, showing results");
                // The resolved instance is not used. Resolving it and resetting the scroll
                // position both happen before the results view is shown.
                Container.Resolve<object>("AdvancedCleanerResultsViewModel");
                Messenger.Default.Send(new ScannerResultsResetScrollPositionMessage());
                mainViewModel.SetContentView("AdvancedCleanerResults",
                                             PanelAnimationInfo.Animation.Slide,
                                             PanelAnimationInfo.Direction.Right,
                                             0.5, 0, 0.5,
                                             true, true, true);
            }
            else
            {
                Log.Verbose(LogModule.GUI, "<AdvancedCleaner> Scan finished, automatically optimizing");
                mainViewModel.SetContentView("CleanerOptimizing",
                                             PanelAnimationInfo.Animation.Slide,
                                             PanelAnimationInfo.Direction.Right,
                                             0.5, 0, 0.5,
                                             true, true, true);
            }
        }

        /// <summary>
        /// Same gate as AdvancedCleanerViewModel.RepairAfterScan: without the auto-repair license
        /// the stored setting is never read, and with it only a stored "1" turns on automatic
        /// optimizing.
        /// </summary>
        private bool OptimizeAfterScan()
        {
            var licenseResponse = LicenseService.GetFeature(new LicenseFeatureArgs {Feature = LicenseFeature.CleanerAutoRepairFeature});
            if (licenseResponse.Available != LicenseFeatureAvailable.Yes)
            {
                return false;
            }
            
            var response = SettingsService.GetValue(new SettingsGetArgs
            {
                Section = "Scanner",
                Key = "RepairAfterScan",
                Default = "0"
            });
            return response.Value == "1";
        }
    }
}
