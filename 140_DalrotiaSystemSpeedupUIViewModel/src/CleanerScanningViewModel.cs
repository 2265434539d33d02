/*
 * Runs the advanced cleaner's scan screen: it supplies the scan start arguments, maps progress
 * statistics onto the view's progress values and picks the next page when the scan ends. The start
 * arguments carry the current process's session id and the Cleaner scanner mode. On finish, a
 * cancellation is logged and reported, then navigation runs through the container's Dispatcher. A
 * completed scan either shows the results page or goes straight to optimizing, depending on the
 * license and settings.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class CleanerScanningViewModel : ProgressHandlingViewModelBase<IMasterScannerServiceClient, MasterServiceStartScanArgs, MasterScannerStatistics>, IViewModelEvents
    {
        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }
        protected override MasterServiceStartScanArgs GetStartArgs()
        {
            return new MasterServiceStartScanArgs { SessionId = Process.GetCurrentProcess().SessionId, Mode = GetScannerMode() }; 
        }

        protected override void OnFinished(bool cancelled)
        {
            if (cancelled)
            {
                Log.Verbose(LogModule.AdvancedCleaner, "<AdvancedCleaner> Scan cancelled");
                MixpanelHelper.SendClickEvent(MixpanelService, "advanced cleaner scan cancel");
            }

            var dispatcher = Container.Resolve<Dispatcher>();
            // Invoke blocks until ShowNextPage has run on the dispatcher's thread, so the view
            // switch happens on the thread that owns the UI.
            dispatcher.Invoke(new Action(() => { ShowNextPage(cancelled); }));
        }


        protected override void OnProgress(MasterScannerStatistics stats)
        {
            Progress = stats.Progress;

            // registry statistics
            if (stats.Statistics.FirstOrDefault(item => item.Scanner.Equals(MasterServiceScanner.Registry)) != null)
            {
                ProgressSize = stats.Statistics.First(item => item.Scanner.Equals(MasterServiceScanner.Registry)).Value;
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

        protected override MasterScannerMode GetScannerMode()
        {
            return MasterScannerMode.Cleaner;
        }

        private void ShowNextPage(bool cancelling)
        {
            var container = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
            Container.Resolve<object>("AdvancedCleanerResultsViewModel");

            // The optimized message is sent only for a completed scan.
            if (!cancelling)
            {
                Messenger.Default.Send(new ScannerResultsSendOptimizedEventMessage { Source = OptimizedEventMessageSource.AdvancedCleaner });
            }

            // A cancelled scan always lands on the results page, whatever OptimizeAfterScan
            // returns. Otherwise the results are shown unless automatic optimizing applies.
            if (!OptimizeAfterScan() || cancelling)
            {
                Log.Verbose(LogModule.AdvancedCleaner, "<AdvancedCleaner> Scan finished, showing results");
                Messenger.Default.Send(new ScannerResultsResetScrollPositionMessage());
                container.SetContentView("AdvancedCleanerResults", animation: PanelAnimationInfo.Animation.Fade, direction: PanelAnimationInfo.Direction.Right);
            }
            else
            {
                Log.Verbose(LogModule.AdvancedCleaner, "<AdvancedCleaner> Scan finished, automatically optimizing");
                container.SetContentView("CleanerOptimizing", animation: PanelAnimationInfo.Animation.Fade, direction: PanelAnimationInfo.Direction.Right);
            }
        }
        private bool OptimizeAfterScan()
        {
            // Both conditions must hold: the SecureDataClear feature reports Available as 0, and
            // the Scanner/RepairAfterScan setting is "1". A missing setting defaults to "0", so by
            // default the results page is shown.
            return LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.SecureDataClear }).Available == 0
                && SettingsService.GetValue(new SettingsGetArgs { Section = "Scanner", Key = "RepairAfterScan", Default = "0" }).Value == "1";
        }
    }
}
