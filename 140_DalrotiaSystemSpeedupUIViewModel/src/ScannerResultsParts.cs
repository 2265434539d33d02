// What the one-click-fix results page (ScannerResultsViewModel) uses and no first-commit file declares; written from its callers.
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>A result category's counts (Selected of All), its details command and its risk icon.</summary>
    public partial class CategoryItem
    {
        public long Selected { get; set; }
        public long All { get; set; }
        public bool SelectedEqualsAll { get { return Selected == All; } }
        public ICommand EditCommand { get; set; }
        public string CheckedWarning { get; set; }
        public string IconGlyph { get; set; }
        public string IconHint { get; set; }
        public string IconColor { get; set; }

        /// <summary>Refreshes every binding of the row.</summary>
        public void Update()
        {
            Update(string.Empty);
        }
    }

    /// <summary>The one-click-fix pages' frame: Dashboard, Scanning, ScannerResults, CategoryResults, Optimization.</summary>
    public class DeviceOptimizerViewModel : ProxyViewModel
    {
        public DeviceOptimizerViewModel() { Name = "DeviceOptimizer"; }

        protected override void InitializeView()
        {
            if (ActivePage == null) SetActivePage("Dashboard");
        }

        protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
        {
            direction = PanelAnimationInfo.Direction.Horizontal;
            animation = PanelAnimationInfo.Animation.MoveIn;
        }
    }

    /// <summary>
    /// The part of the scan page the results page drives: while a select-all waits for the expert
    /// mode decision, the expert mode row stops refreshing its extra size.
    /// </summary>
    public class ScanningViewModel : ViewModel2
    {
        public bool ExpertModeUpdatePaused { get; private set; }

        public void PauseExpertModeUpdate(bool pause)
        {
            ExpertModeUpdatePaused = pause;
            Update("ExpertModeUpdatePaused");
        }
    }

    public static class ScannerServiceClientExtensions
    {
        /// <summary>
        /// The results page asks for statistics with its expert-mode filters; a client that carries
        /// the host's filtered call (IScannerServiceCommunication) gets them, the pipe proxies
        /// (127, no filtered call) answer with the host's own totals.
        /// </summary>
        public static ScannerStatisticsResponse GetStatistics(this IScannerServiceClient service, ScannerGetStatisticsArgs args)
        {
            var filtered = service as IScannerServiceCommunication;
            return filtered != null ? filtered.GetStatistics(args) : service.GetStatistics();
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    internal partial class ScoreControlInfo
    {
        /// <summary>The dashboard's score tiles, in the order of its score list.</summary>
        public static class Columns
        {
            public const int Disk = 0;
            public const int Performance = 1;
            public const int Privacy = 2;
        }
    }

    public static class StatisticsServiceClientExtensions
    {
        /// <summary>
        /// The host's scores (IStatisticsService); a client without that call (the 127 pipe proxy)
        /// answers Error, so the dashboard keeps its default scores.
        /// </summary>
        public static StatisticsGetScoresResponse GetScores(this IStatisticsServiceClient service)
        {
            var host = service as IStatisticsService;
            return host != null ? host.GetScores() : new StatisticsGetScoresResponse { Response = EResponse.Error };
        }

        /// <summary>Whether the last scan ran in expert mode; Error (not expert) from a client without the call.</summary>
        public static DefaultResponse IsExpertMode(this IStatisticsServiceClient service)
        {
            var host = service as IStatisticsService;
            return host != null ? host.IsExpertMode() : new DefaultResponse { Response = EResponse.Error };
        }
    }
}
