/*
 * View model for an overview page that shows a greeting, a prompt and three benefit charts.
 * OnShowView reads the last files-and-caches repair time from the statistics service, which sets
 * TimeToClean and HasData, and then calls UpdateCharts. UpdateCharts asks the same service for
 * each benefit's history, then assigns the points to BenefitsItems on the dispatcher. The commands
 * switch the main window's content or tab. A DeviceInGoodShapeMessage from the messenger sets
 * IsOptimized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using Dalrotia.Optimizer.UI.ViewModels.OneClickFix;
using Microsoft.Practices.Unity;


namespace Dalrotia.Optimizer.UI.ViewModels
{
	public class OneClickFixOverviewViewModel : ViewModel2, IViewModelEvents
	{
		/// <summary>
		/// Random.Next excludes its upper bound, so with a value of 2, Next(1, 2) only ever returns
		/// 1 and the lookup key is "OverviewQuery1".
		/// </summary>
		private const int NUMBER_OF_QUERIES = 2;
		/// <summary>
		/// Passed as MaxItemsCount on every GetBenefits call, which caps the history requested for
		/// each chart.
		/// </summary>
		private const int CHART_MAX_ITEMS_COUNT = 6;

		private readonly Random _rnd = new Random();

		private bool _isOptimized;
		private bool _timeToClean;
		private bool _hasData;

		public Dictionary<UserBenefit, BenefitsItem> BenefitsItems { get; private set; }

		public object Texts
		{
			get
			{
				// Resolves the Localization instance from the container on every read, rather than
				// holding it in a field.
				return Container.Resolve<Localization>();
			}
		}

		public bool IsOptimized
		{
			get
			{
				return _isOptimized;
			}
			set
			{
				_isOptimized = value;
				Update("IsOptimized");
			}
		}

		/// <summary>
		/// The greeting and query text are computed from this flag, so the setter also raises
		/// change notifications for OverviewGreeting and OverviewQuery.
		/// </summary>
		public bool TimeToClean
		{
			get
			{
				return _timeToClean;
			}
			set
			{
				_timeToClean = value;
                Update("TimeToClean");
                Update("OverviewGreeting");
                Update("OverviewQuery");
			}
		}

		public bool HasData
		{
			get
			{
				return _hasData;
			}
			set
			{
				_hasData = value;
				Update("HasData");
			}
		}

		public ICommand StartScan
		{
			get
			{
				// Looks up the main window view model by its registered name and slides the
				// scanning view in from the top.
				return GetCommand("StartScan", () =>
				{
					var mainWindow = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
					mainWindow.SetContentView("OneClickFixScanning", PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.FromTop);
				});
			}
		}

		public ICommand OpenStartupBoost
		{
			get
			{
				return GetCommand("OpenStartupBoost", () =>
				{
					var mainWindow = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
					mainWindow.SetActiveTab(MainPages.StartMenu);
				});
			}
		}

		public string OverviewGreeting
		{
			get
			{
				return TimeToClean
					? Localization.OverviewTimeToClean
					: Localization.OverviewGreeting1;
			}
		}

		/// <summary>
		/// When TimeToClean is set, the fixed explanation text is returned. Otherwise the text
		/// comes from a numbered resource key, and a missing resource gives an empty string instead
		/// of null.
		/// </summary>
		public string OverviewQuery
		{
			get
			{
				if (TimeToClean)
				{
					return Localization.OverviewTimeToCleanExplanation;
				}

                // get random index
                var num = _rnd.Next(1, NUMBER_OF_QUERIES);

                // construct key
                var key = "OverviewQuery" + num;

                // get value
                var text = Localization.ResourceManager.GetString(key, Localization.Culture);

                // get from random query
                return string.IsNullOrEmpty(text) ? string.Empty : text;
			}
		}

		[Dependency]
		public IStatisticsServiceClient StatisticsService { get; set; }

		[Dependency]
		public IMixpanelServiceClient MixpanelService { get; set; }

		/// <summary>
		/// The view model registers itself with the shared messenger at construction. Nothing in
		/// this class unregisters it.
		/// </summary>
		public OneClickFixOverviewViewModel()
		{
            Messenger.Default.Register<DeviceInGoodShapeMessage>(this, OnDeviceInGoodShape);

            // Builds a format with the value on the first line and the date on the second, using
            // the system short date pattern. For example, the pattern M/d/yyyy gives
            // "{0}\r\n{1:M/d/yyyy}".
            var padding = string.Concat("{0}\r\n{1:", GlobalFunctions.GetSystemCulture().DateTimeFormat.ShortDatePattern, "}");
            // UpdateCharts indexes this dictionary with every UserBenefit value, so each enum
            // value needs an entry here. Without one, that lookup throws.
            BenefitsItems = new Dictionary<UserBenefit, BenefitsItem>
            {
                {
                    UserBenefit.FreedupSpaceMb, new BenefitsItem
                    {
                        BenefitType = UserBenefit.FreedupSpaceMb,
                        NoDataTitle = Localization.BenefitsNoSpaceFreedup,
                        Title = Localization.BenefitsFreedupSpace,
                        Subtitle = Localization.BenefitsPeriodOfTime,
                        LineColor = "#ffa942",
                        PointInfoFormat = padding,
                        NoDataCommand = StartScan,
                    }
                },
                {
                    UserBenefit.BootTimeMs, new BenefitsItem
                    {
                        BenefitType = UserBenefit.BootTimeMs,
                        NoDataTitle = Localization.BenefitsNoBootTimeSaved,
                        Title = Localization.BenefitsBootTimeSaved,
                        Subtitle = Localization.BenefitsPeriodOfTime,
                        LineColor = "#2ea2f8",
                        Margin = "6 0",
                        PointInfoFormat = padding,
                        NoDataCommand = OpenStartupBoost,
                    }
                },
                {
                    UserBenefit.IssuesFixed, new BenefitsItem
                    {
                        BenefitType = UserBenefit.IssuesFixed,
                        NoDataTitle = Localization.BenefitsNoIssuesFixed,
                        Title = Localization.BenefitsIssuesFixed,
                        Subtitle = Localization.BenefitsPeriodOfTime,
                        LineColor= "#e379ff",
                        PointInfoFormat = padding,
                        NoDataCommand = StartScan,
                    }
                },
            };
		}

		/// <summary>
		/// Only ever sets the flag to true. No code in this class clears it.
		/// </summary>
		private void OnDeviceInGoodShape(DeviceInGoodShapeMessage obj)
		{
			IsOptimized = true;
		}

		private void UpdateCharts()
		{
			// Benefits are queried one at a time in enum order. If any response is not Success,
			// the whole update stops. The charts and HasData then keep their earlier values.
			TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
			{
                var statistics = new List<List<Tuple<long, DateTime>>>();
                foreach (UserBenefit value in Enum.GetValues(typeof(UserBenefit)))
                {
                    var response = StatisticsService.GetBenefits(new StatisticsGetBenefitsArgs
                    {
                        UserBenefit = value,
                        MaxItemsCount = CHART_MAX_ITEMS_COUNT,
                    });
                    if (response.Response != EResponse.Success)
                    {
                        return;
                    }

                    var stats = response.Items.Select(item => new Tuple<long, DateTime>(item.Value, item.Date)).ToList();
                    statistics.Add(stats);
                }

				// The points are assigned through the dispatcher, because BenefitsItems and
				// HasData feed the UI.
				var dispatcher = Container.Resolve<System.Windows.Threading.Dispatcher>();
                dispatcher.Invoke(() =>
                {
                    // The statistics list was filled in the same enum order, so the running index
                    // s matches each list to its benefit.
                    int s = 0;
                    foreach (UserBenefit value in Enum.GetValues(typeof(UserBenefit)))
                    {
                        BenefitsItems[value].Points = statistics[s++];
                    }

                    // if at least one of the charts has data
                    // enable the charts panel
                    HasData = BenefitsItems.Any(b => b.Value.Points.Count > 0);
                });
			},
			null);
		}

		#region IViewModelEvents implementation

		public bool OnShowView()
		{
			var response = StatisticsService.GetCleaner(new StatisticsGetCleanerArgs
			{
				Name = CleanerName.FilesAndCaches.ToString(),
				Filter = StatisticsFilter.RelevantFlag,
			});

			// The flag is true when the last repair is more than five days old. A repair six days
			// ago sets it; a repair four days ago clears it.
			TimeToClean = response.LastRepairTimestamp + TimeSpan.FromDays(5) < DateTime.Now;

            // has data if the user has done a repair within the last year
            HasData = response.LastRepairTimestamp > DateTime.Now - TimeSpan.FromDays(365);

			// HasData is first set from the repair timestamp. It can later be replaced by the
			// chart-based value once UpdateCharts assigns the points.
			UpdateCharts();

			return true;
		}

		/// <summary>
		/// Nothing is undone when the view hides, so the messenger registration and any chart
		/// update already running stay in place.
		/// </summary>
		public void OnHideView()
		{
		}

		#endregion IViewModelEvents implementation
	}
}
