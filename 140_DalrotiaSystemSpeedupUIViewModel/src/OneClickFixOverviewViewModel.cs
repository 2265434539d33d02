/*
 * Backs the one-click-fix overview screen: commands that start a scan or open other tabs, a
 * greeting and hint chosen from cleaning history, and three benefit charts filled from the
 * statistics service. When the view is shown, OnShowView reads the temp cleaner's last repair time
 * to set TimeToClean and HasData. It then calls UpdateCharts, which gathers one series per benefit
 * inside a TaskFactory job and applies them through the dispatcher. Messenger notifications set
 * IsOptimized and re-raise the license flag. Setters raise change notifications for the text
 * properties that depend on them, so bindings recompute those texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Services.Interface.Arguments;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using Dalrotia.SystemSpeedup.UI.Common.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.OneClickFix;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class OneClickFixOverviewViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Unity injects these service clients as properties after construction, so the constructor
        /// must not use them; they are read only from command bodies, getters and OnShowView.
        /// </summary>
        [Dependency]
        public IStatisticsServiceClient StatisticsService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        [Dependency]
        public IAarrrEventServiceClient AarrrEventService { get; set; }

        /// <summary>
        /// Upper bound for the random query index picked in OverviewQuery.
        /// </summary>
        private const int NUMBER_OF_QUERIES = 2;
        /// <summary>
        /// Maximum number of points requested per benefit series in UpdateCharts.
        /// </summary>
        private const int CHART_MAX_ITEMS_COUNT = 6;

        public ICommand StartScan
        {
            get
            {
                return GetCommand("StartScan", () =>
                {
                    // Below 150 MB of available memory the scan is refused: the warning is shown
                    // instead, and no analytics events or navigation happen.
                    if (!MemoryUsage.Available(MemoryUsage.OneHundredFiftyMegabyte))
                    {
                        MemoryUsage.ShowLowMemoryWarning(Container, "scan");
                        return;
                    }

                    // Analytics events are sent before navigating, so they fire only for scans
                    // that pass the memory check.
                    MixpanelHelper.SendClickEvent(MixpanelService, "one click fix scan");
                    AarrrEventService.FeatureUsed(new FeatureUsedArgs { FeatureName = "QuickScan" });
                    ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("OneClickFixScanning",
                        PanelAnimationInfo.Animation.MoveFrom, PanelAnimationInfo.Direction.Right, 0.5);
                });
            }
        }

        public ICommand OpenStartupBoost
        {
            // Switches the main window to the startup boost tab; it is also the empty-state action
            // of the boot-time chart.
            get { return GetCommand("OpenStartupBoost", () => { ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetActiveTab(MainPages.MenuStartupBoost); }); }
        }

        public ICommand EnableFullPotentialCommand
        {
            get
            {
                return GetCommand("EnableFullPotentialCommand", () =>
                {
                    // Opens the upgrade page, tagged with a click label and the fix-overview
                    // origin.
                    Container.Resolve<Free2PaidHelper>().ShowPage("one click fix enable full potential", ShowUpgradeNowMessageOrigin.FixOverview);
                });
            }
        }

        public ICommand OpenFileSearch
        {
            get {
                return GetCommand("OpenFileSearch", () => {
                    ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetActiveTab(MainPages.MenuFileSearch);
                });
            }
        }

        /// <summary>
        /// Keyed by benefit kind; UpdateCharts indexes it with every UserBenefit value, so each
        /// enum value needs an entry here or the lookup throws.
        /// </summary>
        public Dictionary<UserBenefit, BenefitsItem> BenefitsItems { get; private set; }

        public object Texts
        {
            // Resolved from the container on each read, giving bindings access to the localized
            // text resources.
            get { return Container.Resolve<Localization>(); }
        }

        /// <summary>
        /// Reused by every OverviewQuery read.
        /// </summary>
        private readonly Random _rnd = new Random();

        public OneClickFixOverviewViewModel()
        {
            // Good-shape messages set IsOptimized, and settings refreshes may re-raise the
            // license-dependent flag.
            Messenger.Default.Register<DeviceInGoodShapeMessage>(this, OnDeviceInGoodShape);
            Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettings);

            // Composite format with the value on one line and the date, in the system short date
            // pattern, on the next; with pattern M/d/yyyy the date part becomes {1:M/d/yyyy}.
            var dateFormat = "{0}\r\n{1:" + GlobalFunctions.GetSystemCulture().DateTimeFormat.ShortDatePattern + "}";
            // Reading StartScan and OpenStartupBoost here sets each chart's empty-state action:
            // disk space and issues fixed start a scan, and boot time opens the startup boost tab.
            BenefitsItems = new Dictionary<UserBenefit, BenefitsItem>
            {
                {
                    UserBenefit.DiskSpaceFreedUp, new BenefitsItem
                    {
                        BenefitType = (int)UserBenefit.DiskSpaceFreedUp,
                        NoDataTitle = Localization.BenefitsNoSpaceFreedup,
                        Title = Localization.BenefitsFreedupSpace,
                        Subtitle = Localization.BenefitsPeriodOfTime,
                        LineColor = "#ffa942",
                        PointInfoFormat = dateFormat,
                        NoDataCommand = StartScan
                    }
                },
                {
                    UserBenefit.SeconfOfBootTimeSaved, new BenefitsItem
                    {
                        BenefitType = (int)UserBenefit.SeconfOfBootTimeSaved,
                        NoDataTitle = Localization.BenefitsNoBootTimeSaved,
                        Title = Localization.BenefitsBootTimeSaved,
                        Subtitle = Localization.BenefitsPeriodOfTime,
                        LineColor = "#2ea2f8",
                        Margin = "6 0",
                        PointInfoFormat = dateFormat,
                        NoDataCommand = OpenStartupBoost
                    }
                },
                {
                    UserBenefit.IssuesFixed, new BenefitsItem
                    {
                        BenefitType = (int)UserBenefit.IssuesFixed,
                        NoDataTitle = Localization.BenefitsNoIssuesFixed,
                        Title = Localization.BenefitsIssuesFixed,
                        Subtitle = Localization.BenefitsPeriodOfTime,
                        LineColor = "#e379ff",
                        PointInfoFormat = dateFormat,
                        NoDataCommand = StartScan
                    }
                },
            };
        }

        private void OnDeviceInGoodShape(DeviceInGoodShapeMessage obj)
        {
            // The setter also refreshes OverviewGreeting, which then shows the good-state text
            // whatever HasData is.
            IsOptimized = true;
        }

        private void UpdateCharts()
        {
            // Series are gathered inside this job and applied only in the dispatcher call below,
            // which is where Points and HasData are set.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                var statistics = new List<List<Tuple<long, DateTime>>>();
                foreach (UserBenefit userBenefit in Enum.GetValues(typeof (UserBenefit)))
                {
                    var benefitStatistics = StatisticsService.GetBenefits(new StatisticsGetBenefitsArgs {UserBenefit = userBenefit, MaxItemsCount = CHART_MAX_ITEMS_COUNT});
                    // One failed query aborts the whole refresh: no series are applied, and Points
                    // and HasData keep their previous values.
                    if (benefitStatistics.Response != EResponse.Succeeded)
                    {
                        return;
                    }

                    // Each entry becomes a (value, date) pair, the form stored in Points.
                    var items = benefitStatistics.Items.Select(item => new Tuple<long, DateTime>(item.Value, item.Date)).ToList();
                    statistics.Add(items);
                }

                Container.Resolve<Dispatcher>().Invoke((Action) (() =>
                {
                    // Both loops walk Enum.GetValues in the same order, so statistics[i] belongs
                    // to the benefit at position i; the list is complete here because any failure
                    // returned earlier.
                    var i = 0;
                    foreach (UserBenefit userBenefit in Enum.GetValues(typeof (UserBenefit)))
                    {
                        BenefitsItems[userBenefit].Points = statistics[i++];
                    }

                    // HasData becomes true when at least one chart got a point, even if OnShowView
                    // set it false from the cleaner timestamp.
                    HasData = BenefitsItems.Any(b => b.Value.Points.Count > 0);
                }));
            });
        }

        private void OnRefreshSettings(RefreshSettingsMessage msg)
        {
            // Only license refreshes matter; raising the change makes bindings re-read
            // FullOptimizeFeatureEnabled, which queries the license service again.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                Update("FullOptimizeFeatureEnabled");
            }
        }

        private bool _isOptimized;

        public bool IsOptimized
        {
            get { return _isOptimized; }
            // Notifications are raised on every assignment, even of an unchanged value;
            // OverviewGreeting is included because it reads this flag.
            set
            {
                _isOptimized = value;
                Update("IsOptimized");
                Update("OverviewGreeting");
            }
        }
        
        private bool _timeToClean;

        public bool TimeToClean
        {
            get { return _timeToClean; }
            // OverviewQuery is notified too, since it returns the explanation text whenever this
            // flag is true.
            set
            {
                _timeToClean = value;
                Update("TimeToClean");
                Update("OverviewGreeting");
                Update("OverviewQuery");
            }
        }

        private bool _hasData;
        public bool HasData
        {
            get { return _hasData; }
            set
            {
                _hasData = value;
                Update("HasData");
                Update("OverviewGreeting");
            }
        }

        /// <summary>
        /// IsOptimized wins in both branches, and TimeToClean matters only with data: HasData true,
        /// IsOptimized false and TimeToClean true gives the time-to-clean text, while HasData false
        /// and IsOptimized false gives the how-much-we-can-clean text.
        /// </summary>
        public string OverviewGreeting
        {
            get
            {
                if (HasData)
                {
                    if (IsOptimized)
                    {
                        return Localization.OverviewGoodState;
                    }
                    return TimeToClean ? Localization.OverviewTimeToClean : Localization.OverviewGreeting1;
                }

                if (IsOptimized)
                {
                    return Localization.OverviewGoodState;
                }
                return Localization.OverviewHowMuchWeCanClean;
            }
        }

        public string OverviewQuery
        {
            get
            {
                if (TimeToClean)
                {
                    return Localization.OverviewTimeToCleanExplanation;
                }

                var index = _rnd.Next(1, NUMBER_OF_QUERIES);
                // The resource key is built from the index, e.g. index 1 reads OverviewQuery1; a
                // missing resource yields an empty string instead of null.
                var key = "OverviewQuery" + index;
                var result = Localization.ResourceManager.GetString(key, Localization.Culture);
                return result ?? string.Empty;
            }
        }

        public bool FullOptimizeFeatureEnabled
        {
            get
            {
                // Queried on each read, not cached; only the Enabled state counts as available.
                return LicenseService.GetFeature(new LicenseFeatureArgs {Feature = LicenseFeature.FullOptimize}).Available == LicenseFeatureAvailable.Enabled;
            }
        }

        public bool OnShowView()
        {
            // The temp cleaner's last repair time drives both flags below.
            var lastCleanTimestamp = StatisticsService.GetCleaner(new StatisticsGetCleanerArgs { Name = CleanerName.TEMP.ToString(), Filter = StatisticsFilter.Cleaner}).LastRepairTimestamp;

            // Five-day threshold: a clean seven days ago gives TimeToClean true, one two days ago
            // gives false; HasData needs a clean within the last 365 days.
            TimeToClean = (lastCleanTimestamp + TimeSpan.FromDays(5) < DateTime.Now);
            HasData = (lastCleanTimestamp > DateTime.Now - TimeSpan.FromDays(365));

            // Charts are refreshed on every show and may then override the HasData value set
            // above.
            UpdateCharts();
            return true;
        }

        public void OnHideView()
        {
        }

    }
}
