/*
 * Runs the one-click-fix analysis scan on the shared progress-handling base and routes to a
 * results page when it ends. Each status update forwards the overall progress and notes whether
 * any scanner reported a nonzero value. It also feeds the cleaner scanner's value into
 * ProgressSize for the one-time size text. On completion, moved to the UI dispatcher, the results
 * overview is opened if anything was found. Otherwise a device-in-good-shape message is sent for
 * an uncancelled run, and the view returns to the fix overview.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Common.Messaging;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.ViewModels.Utilities;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.OneClickFix
{
    /// <summary>
    /// OneClickFixerView ViewModel.
    /// </summary>
    public class OneClickFixScanningViewModel :
        ProgressHandlingViewModelBase<IMasterScannerServiceClient, MasterServiceStartScanArgs, MasterScannerStatistics>, IViewModelEvents
    {
        /// <summary>
        /// Written by OnProgress on the polling task and read in OnFinished; this class only ever
        /// sets it to true.
        /// </summary>
        private bool _foundSomething;

        protected override MasterServiceStartScanArgs GetStartArgs()
        {
            MasterServiceStartScanArgs args = new MasterServiceStartScanArgs();
            args.SessionId = Process.GetCurrentProcess().SessionId;
            args.Mode = MasterScannerMode.AnalyzeModeSimple;
            return args;
        }

        /// <summary>
        /// The base calls this from its polling task, with cancelled true for a CancelSuccess reply
        /// or when polling was stopped. Found results take precedence: a cancelled scan that had
        /// already found something still opens the results overview.
        /// </summary>
        protected override void OnFinished(bool cancelled)
        {
            Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke((Action)(() =>
            {
                Log.Verbose(Dalrotia.Optimizer.Common.Tools.LogModule.ModuleCleaner, "<OneClickFixCleaner> Scan finished, showing results");
                if (_foundSomething)
                {
                    //show the optimize view
                    object oneClickFixResultsOverview = Container.Resolve<object>("OneClickFixResultsOverview");
                    Messenger.Default.Send(new ScannerResultsResetScrollPositionMessage());
                    MainWindowViewModel mainWindowVm = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
                    mainWindowVm.SetContentView("OneClickFixResultsOverview", PanelAnimationInfo.Animation.Horizontal, PanelAnimationInfo.Direction.Next, 0.5, 0, 0.5, true);
                }
                else
                {
                    // A scan that was cancelled before finding anything does not report good
                    // shape; it just returns to the overview.
                    if (!cancelled)
                    {
                        //show the system in good shape panel as the scan finished without finding any unsolved issues
                        Messenger.Default.Send<DeviceInGoodShapeMessage>(new DeviceInGoodShapeMessage());
                    }
                    MainWindowViewModel mainWindowVm = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
                    mainWindowVm.SetContentView("OneClickFixOverview", PanelAnimationInfo.Animation.Horizontal, PanelAnimationInfo.Direction.Next, 0.5, 0, 0.5, false, false);
                }
            }));
        }

        protected override void OnProgress(MasterScannerStatistics stats)
        {
            // Example: values 0, 0, 3 set the flag; all zeros, or an empty list, leave it
            // unchanged.
            if (stats.Statistics.Any(statistic => statistic.Value > 0))
                _foundSomething = true;
            Progress = stats.Progress;

            // If no Cleaner entry exists, ProgressSize keeps its value; otherwise the first
            // Cleaner entry's value is passed on.
            if (stats.Statistics.FirstOrDefault(item => item.Scanner.Equals(MasterServiceScanner.Cleaner)) != null)
                ProgressSize = stats.Statistics.First(item => item.Scanner.Equals(MasterServiceScanner.Cleaner)).Value;
        }

        protected override string GetStatusText()
        {
            return Localization.CleanerScanning;
        }

        protected override string GetProgressSizeText()
        {
            return Localization.CleanerScanningStatusTip;
        }
    }
}
