/*
 * Backs the one-click-fix results overview screen. OnShowView subscribes to ResultItemsService's
 * backend data event and asks for a summary. The handler folds the per-backend summaries into four
 * fixed scanner tiles, decides whether optimization is possible and, outside full mode, fills the
 * pro cleaning potential text. The commands switch the main window's content view and send
 * messenger messages. A messenger message arms a one-shot flag, so the next summary also sends a
 * finished-scan event on a background task. OnShowView and OnHideView must be paired, because each
 * show adds a subscription and only a hide removes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.OneClickFix;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Microsoft.Practices.Unity;
using System.Windows;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class OneClickFixResultsOverviewViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Backing field for OptimizationPossible, which is also the can-execute condition of
        /// StartOptimize.
        /// </summary>
        bool _optimizationPossible;
        /// <summary>
        /// The four tiles are built once in the constructor and never added or removed; the summary
        /// handler addresses them by position 0 to 3, so their order must match the constructor's
        /// list.
        /// </summary>
        readonly System.Collections.ObjectModel.ObservableCollection<OneClickFixResultsItem> _scanners;
        /// <summary>
        /// One-shot flag set by OnScannerResultsSendOptimizedEventMessage and cleared by the
        /// summary handler just before it starts the background send.
        /// </summary>
        private bool _sendOptimizedMixpanelEvent;

        /// <summary>
        ///     Start Optimize
        /// </summary>
        public ICommand StartOptimize => GetCommand("StartOptimize", () =>
        {
            // When the memory check fails, the warning is shown and the command returns before any
            // click event, navigation or clean message.
            if (!MemoryUsage.Available(MemoryUsage.OneHundredFiftyMegabyte))
            {
                MemoryUsage.ShowLowMemoryWarning(Container, "optimize");
                return;
            }

			// Sent only after the memory check has passed, so declined attempts are not tracked as
			// clicks.
			MixpanelHelper.SendClickEvent(MixpanelService, "one click fix optimize");


			// prepare updateProgress view
			var updateProgressView = (OneClickFixOptimizingViewModel)Container.Resolve<object>("OneClickFixOptimizingViewModel");
            // The optimizing view model is told this screen's view name before the main window
            // switches to it.
            updateProgressView.PreviousView = "OneClickFixResultsOverview";
            ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("OneClickFixOptimizing", PanelAnimationInfo.Animation.Wipe, PanelAnimationInfo.Direction.Right, .5);

            // start optimization
            Messenger.Default.Send(new ScannerResultsCleanMessage());
        }, () => OptimizationPossible);

        /// <summary>
        ///     Go to Results table.
        /// </summary>
        public ICommand ResultsCommand => GetCommand("ResultsCommand", ShowScannerResults);

        /// <summary>
        ///     Skip Optimize and go back to OneClickFixOverview
        /// </summary>
        public ICommand SkipOptimize => GetCommand("SkipOptimize", () =>
        {
            ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("OneClickFixOverview", PanelAnimationInfo.Animation.Wipe, PanelAnimationInfo.Direction.Left, false);
            // Skipping also sends ScannerResultsCleanMessage, right after switching back to the
            // OneClickFixOverview view.
            Messenger.Default.Send(new ScannerResultsCleanMessage());
        });

        /// <summary>
        ///     Click pro badge
        /// </summary>
        public ICommand ProBadgeCommand => GetCommand("ProBadgeCommand", () =>
        {
            // The upgrade click is tracked first, then ShowUpgradeNowMessage carries
            // OneClickFixOverview as its origin.
            MixpanelHelper.SendUpgradeClickEvent(MixpanelService, "OneClickFixOverview");
            Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.OneClickFixOverview});
        });


        /// <summary>
        ///     Query Statistics Service
        /// </summary>
        [Dependency]
        public IStatisticsServiceClient StatisticsService { get; set; }

        /// <summary>
        ///     Query Result Items Service
        /// </summary>
        [Dependency]
        public IResultItemsServiceClient ResultItemsService { get; set; }

        /// <summary>
        /// Used by the commands, OnShowView and the background finished-scan event.
        /// </summary>
        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

	    /// <summary>
	    /// Queried again every time OneClickFixFullMode is read; the result is not cached.
	    /// </summary>
	    [Dependency]
	    public ILicenseServiceClient LicenseService { get; set; }

	    /// <summary>
		///     Update of Backend Data available
		/// </summary>
		public bool OptimizationPossible
        {
            get { return _optimizationPossible; }
            // Every assignment raises the change notification and refreshes StartOptimize's
            // can-execute state, even when the value is unchanged.
            set
            {
                _optimizationPossible = value;
                Update(nameof(OptimizationPossible));
                UpdateCommand("StartOptimize");
            }
        }

        /// <summary>
        ///     Localization
        /// </summary>
        public object Texts => Container.Resolve<Resources.Text.Localization>();

        /// <summary>
        ///     Scanners
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<OneClickFixResultsItem> Scanners => _scanners;

        /// <summary>
        ///     Result shows pro mode
        /// </summary>
        public bool OneClickFixFullMode => LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.OneClickFixFullMode }).Available == LicenseFeatureAvailable.Available;

        /// <summary>
        ///     More Cleaning Possible Title
        /// </summary>
        public string ProCleaningPotentialTitle { get; set; } = string.Empty;

        /// <summary>
        ///     More Cleaning Possible Subtitle1
        /// </summary>
        public string ProCleaningPotentialSubtitle1 { get; set; }

        /// <summary>
        ///     More Cleaning Possible Subtitle2
        /// </summary>
        public string ProCleaningPotentialSubtitle2 { get; set; }

        /// <summary>
        /// Registers for the optimized-event message and builds the four tiles.
        /// Application.Current.FindResource is used, so a running WPF application with these image
        /// resources is required; FindResource throws when a key is not found.
        /// </summary>
        public OneClickFixResultsOverviewViewModel()
        {
            // climb on board the messaging train
            Messenger.Default.Register<ScannerResultsSendOptimizedEventMessage>(this, OnScannerResultsSendOptimizedEventMessage);

            // create items list
            _scanners = new System.Collections.ObjectModel.ObservableCollection<OneClickFixResultsItem>
            {
                new OneClickFixResultsItem
                {
                    // Each tile has its own hand-tuned paddings for the label, badge and tooltip.
                    Image = Application.Current.FindResource("imgJunkFilesSmall"),
                    ImageText = Resources.Text.Localization.OneClickFixScanningJunkFiles,
                    PaddingImageText =  new Thickness(45, 0, 0, 0),
                    PaddingBadge = new Thickness(-9, 0, 0, 0),
                    PaddingTooltip = new Thickness(0, 0, 0, 0),
                },
                new OneClickFixResultsItem
                {
                    Image = Application.Current.FindResource("imgMoreSpaceSmall"),
                    ImageText = Resources.Text.Localization.OneClickFixScanningMoreSpace,
                    PaddingImageText =  new Thickness(30, 0, 0, 0),
                     PaddingBadge = new Thickness(0, 0, -12, 0),
                    PaddingTooltip = new Thickness(13, 0, 0, 0),
                },
                new OneClickFixResultsItem
                {
                    Image = Application.Current.FindResource("imgPcIssuesSmall"),
                    ImageText = Resources.Text.Localization.OneClickFixScanningPcIssues,
                    PaddingImageText =  new Thickness(28, 0, 0, 0),
                     PaddingBadge = new Thickness(-2, 0, 0, 0),
                    PaddingTooltip = new Thickness(1, 0, 0, 0),
                },
                new OneClickFixResultsItem
                {
                    Image = Application.Current.FindResource("imgBootOptimizationSmall"),
                    ImageText = Resources.Text.Localization.OneClickFixScanningBootOptimization,
                    PaddingImageText =  new Thickness(40, 0, 0, 0),
                    PaddingBadge = new Thickness(-11, 0, 0, 0),
                    PaddingTooltip = new Thickness(1, 0, 0, 0),                    
                }
            };
        }

        /// <summary>
        /// Resolves the main window view model by name and switches its content to the detailed
        /// results table, wiping to the right.
        /// </summary>
        private void ShowScannerResults()
        {
            var model = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
            model.SetContentView("OneClickFixResults", PanelAnimationInfo.Animation.Wipe, PanelAnimationInfo.Direction.Right, .5);
        }

        /// <summary>
        /// Subscribes before requesting the summary so the handler is attached when the data event
        /// is raised. Always returns true.
        /// </summary>
        public bool OnShowView()
        {
			MixpanelHelper.SendShowScreenEvent(MixpanelService, "one click fix results overview");

			// query actual results
			ResultItemsService.OnQueryBackendData += ResultItemsServiceOnOnQueryBackendData;
            // In full mode no extra category is requested; otherwise STR_CAT_APPLICATION_JUNK is
            // requested as an extra summary, and the handler turns its size into the pro cleaning
            // potential text.
            ResultItemsService.QueryBackendSummary(new BackendSummaryArgs { CategoryAsExtraSummary = OneClickFixFullMode ? string.Empty : "STR_CAT_APPLICATION_JUNK" });

            return true;
        }

        /// <summary>
        /// Aggregates one summary per backend into tile badges, counts and the optimization flag,
        /// then optionally sends the finished-scan event.
        /// </summary>
        private void ResultItemsServiceOnOnQueryBackendData(object sender, CleanerBackendSummary cleanerBackendSummary)
        {
            long junkFileSize = 0;
            long junkSelectedSize = 0;
            long junkItems = 0;
            long junkSelectedItems = 0;
            long corruptRegistryEntries = 0;
            long corruptRegistryEntrySelected = 0;
            long startupPrograms = 0;
            long startupProgramSelected = 0;
            long applicationJunkFileSize = 0;

            // With no summaries, the tiles, OptimizationPossible and the one-shot flag all stay
            // unchanged.
            if (cleanerBackendSummary.BackendSummaries == null)
            {
                return;
            }

            foreach (var backendSummary in cleanerBackendSummary.BackendSummaries)
            {
                // Junk, Recycle and Privacy are summed together into the same junk totals, so
                // tiles 0 and 1 show their combined values.
                if (backendSummary.Backend == "Junk" || backendSummary.Backend == "Recycle")
                {
                    junkFileSize += backendSummary.TotalFileSize;
                    junkSelectedSize += backendSummary.SelectedFileSize;
                    junkItems += backendSummary.Count;
                    junkSelectedItems += backendSummary.Checked;
                }
                else if (backendSummary.Backend == "Registry")
                {
                    // Registry and Startup are assigned, not added; if several entries share one
                    // of these backend names, the last one wins.
                    corruptRegistryEntries = backendSummary.Count;
                    corruptRegistryEntrySelected = backendSummary.Checked;
                }
                else if (backendSummary.Backend == "Privacy")
                {
                    junkFileSize += backendSummary.TotalFileSize;
                    junkSelectedSize += backendSummary.SelectedFileSize;
                    junkItems += backendSummary.Count;
                    junkSelectedItems += backendSummary.Checked;
                }
                else if (backendSummary.Backend == "Startup")
                {
                    startupPrograms = backendSummary.Count;
                    startupProgramSelected = backendSummary.Checked;
                }
                else if (backendSummary.Backend == "STR_CAT_APPLICATION_JUNK")
                {
                    // Application junk feeds only the pro cleaning text, never the tiles or
                    // OptimizationPossible.
                    applicationJunkFileSize = backendSummary.TotalFileSize;
                }
            }

            var fileSizeConv = new FileSizeConverter();

            // Tile 0 shows the junk item count; tile 1 shows the size of that same junk, so both
            // carry identical counts.
            _scanners[0].BadgeText = junkItems.ToString();
            _scanners[0].TotalItems = junkItems;
            _scanners[0].SelectedItems = junkSelectedItems;

            // Sizes are formatted by FileSizeConverter with the invariant culture; the as-cast
            // gives null if the converter returns a non-string.
            _scanners[1].BadgeText = fileSizeConv.Convert(junkFileSize, null, null, System.Globalization.CultureInfo.InvariantCulture) as string;
            _scanners[1].TotalItems = junkItems;
            _scanners[1].SelectedItems = junkSelectedItems;
            // The format string receives the selected size as argument 0 and the total size as
            // argument 1.
            _scanners[1].ToolTip = string.Format(Resources.Text.Localization.OneClickFixSelectedSize, fileSizeConv.Convert(junkSelectedSize, null, null, System.Globalization.CultureInfo.InvariantCulture), fileSizeConv.Convert(junkFileSize, null, null, System.Globalization.CultureInfo.InvariantCulture));

            _scanners[2].BadgeText = corruptRegistryEntries.ToString();
            _scanners[2].TotalItems = corruptRegistryEntries;
            _scanners[2].SelectedItems = corruptRegistryEntrySelected;

            _scanners[3].BadgeText = startupPrograms.ToString();
            _scanners[3].TotalItems = startupPrograms;
            _scanners[3].SelectedItems = startupProgramSelected;

            // Pro cleaning text is only refreshed outside full mode, which matches the extra
            // category that OnShowView requests.
            if (!this.OneClickFixFullMode)
            {
                UpdateProCleaningPotentialText(applicationJunkFileSize);
            }

            // Optimization depends on selected items, not found ones. For example, 12 junk items
            // found with 0 checked, and no checked registry or startup entries, gives false and
            // disables StartOptimize.
            OptimizationPossible = corruptRegistryEntrySelected > 0 || startupProgramSelected > 0 || junkSelectedItems > 0;

            // send mixpanel event
            if (this._sendOptimizedMixpanelEvent)
            {
                // The flag is cleared before the task is started, so a later summary does not send
                // the event a second time.
                this._sendOptimizedMixpanelEvent = false;
                // The event is built and sent on a separate task, off the handler's thread.
                TaskFactory.Start("SendOptimizedMixpanelEvent", () => SendOptimizedMixpanelEvent(cleanerBackendSummary));
            }
        }

        public void OnHideView()
        {
            // Without this, each later OnShowView would add another handler, and every summary
            // would be processed once for each subscription.
            ResultItemsService.OnQueryBackendData -= ResultItemsServiceOnOnQueryBackendData;
        }

        private void UpdateProCleaningPotentialText(long proFileSize)
        {
            // 104857600 bytes is 100 × 1024 × 1024. Below it, fixed texts are used; at or above
            // it, the title is the formatted size. For example, 150 MiB of application junk takes
            // the else branch.
            if (proFileSize < 104857600L)
            {
                this.ProCleaningPotentialTitle = Resources.Text.Localization.OneClickFixScanningMoreCleaning5;
                this.ProCleaningPotentialSubtitle1 = Resources.Text.Localization.OneClickFixScanningMoreCleaning3;
                this.ProCleaningPotentialSubtitle2 = Resources.Text.Localization.OneClickFixScanningMoreCleaning4;
            }
            else
            {
                this.ProCleaningPotentialTitle = new FileSizeConverter().Convert(proFileSize, null, null, System.Globalization.CultureInfo.InvariantCulture) as string;
                this.ProCleaningPotentialSubtitle1 = Resources.Text.Localization.OneClickFixScanningMoreCleaning1;
                this.ProCleaningPotentialSubtitle2 = Resources.Text.Localization.OneClickFixScanningMoreCleaning2;
            }

            // These are auto-properties that do not notify by themselves, so the change events are
            // raised here, after all three values are set.
            Update(nameof(this.ProCleaningPotentialTitle));
            Update(nameof(this.ProCleaningPotentialSubtitle1));
            Update(nameof(this.ProCleaningPotentialSubtitle2));

            // The resolved instance is discarded; the call is made only for its effect of
            // resolving this view model before the message is sent.
            this.Container.Resolve<object>("OneClickFixDoneViewModel");
            // Passes the raw byte size along with the ApplicationJunkAnalysed mode.
            Messenger.Default.Send(new OneClickFixDoneModeMessage()
            {
                 Mode = OneClickFixDoneMode.ApplicationJunkAnalysed,
                 PotentialCleaningSize = proFileSize
            });
        }

        private void OnScannerResultsSendOptimizedEventMessage(ScannerResultsSendOptimizedEventMessage msg)
        {
            // Only messages from the one-click-fix source arm the flag; other sources are ignored.
            if (msg.Source == OptimizedEventMessageSource.FromOneClickFix)
            {
                this._sendOptimizedMixpanelEvent = true;
            }
        }

        /// <summary>
        /// Runs on the background task started by the summary handler. The summaries are already
        /// known to be non-null there, because the handler returns early on null.
        /// </summary>
        private void SendOptimizedMixpanelEvent(CleanerBackendSummary summary)
        {
            long junkCount = 0;
            long registryCount = 0;
            long privacyCount = 0;
            long checkedCount = 0;
            long totalCount = 0;
            long totalFileSize = 0;
            long checkedFileSize = 0;
            long startupProgramsCount = 0;

            foreach (var backendSummary in summary.BackendSummaries)
            {
                // The checked totals start from every backend's full Count and TotalFileSize, not
                // from Checked or SelectedFileSize; only application junk is later subtracted. For
                // example, Junk with Count 10 and application junk with Count 4 give a total of 14
                // and a checked count of 10.
                totalCount += backendSummary.Count;
                checkedCount += backendSummary.Count;
                totalFileSize += backendSummary.TotalFileSize;
                checkedFileSize += backendSummary.TotalFileSize;

                if (backendSummary.Backend == "Junk" || backendSummary.Backend == "Recycle")
                {
                    junkCount += backendSummary.Count;
                }
                else if (backendSummary.Backend == "Registry")
                {
                    registryCount += backendSummary.Count;
                }
                else if (backendSummary.Backend == "Privacy")
                {
                    privacyCount += backendSummary.Count;
                }
                else if (backendSummary.Backend == "Startup")
                {
                    startupProgramsCount += backendSummary.Count;
                }
                else if (backendSummary.Backend == "STR_CAT_APPLICATION_JUNK")
                {
                    checkedCount -= backendSummary.Count;
                    checkedFileSize -= backendSummary.TotalFileSize;
                }
            }

            // Sizes are reported in whole MiB by integer division. For example, 5,000,000 bytes /
            // 1024 / 1024 gives 4, because 4.77 is truncated.
            Dictionary<MixpanelEventKey, string> evnentDict = new Dictionary<MixpanelEventKey, string>()
            {
                { MixpanelEventKey.mode, "Quick Optimizer" },
                { MixpanelEventKey.junk_files_found, junkCount.ToString() },
                { MixpanelEventKey.registry_items_found, registryCount.ToString() },
                { MixpanelEventKey.privacy_traces_found, privacyCount.ToString() },
                { MixpanelEventKey.total_items_found, totalCount.ToString() },
                { MixpanelEventKey.checked_items_found, checkedCount.ToString() },
                { MixpanelEventKey.total_space_found, (totalFileSize / 1024 / 1024).ToString() },
                { MixpanelEventKey.checked_space_found, (checkedFileSize / 1024 / 1024).ToString() },
                { MixpanelEventKey.startup_programs_found, startupProgramsCount.ToString() }
            };

            // All values are sent as strings under the quick_optimizer_finished_scan event name.
            MixpanelService.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.quick_optimizer_finished_scan, evnentDict));
        }
    }
}
