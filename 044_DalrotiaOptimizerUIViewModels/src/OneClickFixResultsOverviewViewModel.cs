/*
 * Shows the results of a one-click scan grouped into four fixed items, and lets the user start
 * optimizing, open the detailed results, or skip. OnShowView subscribes to
 * ResultItemsService.OnQueryBackendData and requests a summary. The handler folds the per-backend
 * counts and sizes into the four Scanners items and sets OptimizationPossible, which drives
 * whether StartOptimize can execute. OnHideView removes the handler, so show and hide must be
 * called in pairs or handlers pile up. Both Start and Skip send ScannerResultsCleanMessage after
 * switching views.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Input;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Styles.Standard;
using Dalrotia.Optimizer.UI.ViewModels.ViewModels.OneClickFix;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.UI.Resources.Text;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    [SmartTrim]
    [UsedImplicitly]
    public class OneClickFixResultsOverviewViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Stays false until a summary arrives with at least one checked entry, so StartOptimize is
        /// disabled before that.
        /// </summary>
        bool _optimizationPossible;
        /// <summary>
        /// Holds exactly four items whose positions matter: the summary handler writes to indexes 0
        /// to 3 directly.
        /// </summary>
        readonly ObservableCollection<OneClickFixResultsItem> _scanners;

        #region Commands

        public ICommand StartOptimize
        {
            get 
            { 
                // The second delegate passed below is the can-execute check, tied to
                // OptimizationPossible.
                return GetCommand("StartOptimize", () =>
                                          {
                                              OneClickFixOptimizingViewModel oneClickFixOptimizingViewModel = (OneClickFixOptimizingViewModel)Container.Resolve<object>("OneClickFixOptimizingViewModel");
                                              // PreviousView is set on the resolved optimizing
                                              // view model before the content switch.
                                              oneClickFixOptimizingViewModel.PreviousView = "OneClickFixResultsOverview";

                                              MainWindowViewModel mwvm = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                                              mwvm.SetContentView("OneClickFixOptimizing", PanelAnimationInfo.Animation.Alpha, PanelAnimationInfo.Direction.Right, 0.5, 0, 0.5, true, true, true);
                                              Messenger.Default.Send(new ScannerResultsCleanMessage());
                                          }
                    , () => OptimizationPossible
                    ); 
            }
        }

        public ICommand ResultsCommand
        {
            get { return GetCommand("ResultsCommand", ShowScannerResults); }
        }

        public ICommand SkipOptimize
        {
            get
            {
                return GetCommand("SkipOptimize", () =>
                                          {
                                              MainWindowViewModel mwvm = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                                              // Skip returns to OneClickFixOverview with a
                                              // leftward transition, the opposite direction of the
                                              // Start and Results switches.
                                              mwvm.SetContentView("OneClickFixOverview", PanelAnimationInfo.Animation.Alpha, PanelAnimationInfo.Direction.Left, false);
                                              Messenger.Default.Send(new ScannerResultsCleanMessage());
                                          }
                    );
            }
        }

        #endregion

        [Dependency]
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        // ReSharper disable MemberCanBePrivate.Global
        public IStatisticsServiceClient StatisticsService { get; set; }

        [Dependency]
        public IResultItemsServiceClient ResultItemsService { get; set; }
        // ReSharper restore MemberCanBePrivate.Global
        // ReSharper restore UnusedAutoPropertyAccessor.Global

        #region Databinding

        public bool OptimizationPossible
        {
            get { return _optimizationPossible; }
            set
            {
                _optimizationPossible = value;
                Update("OptimizationPossible");
                // Re-evaluates StartOptimize so its enabled state follows the new value.
                UpdateCommand("StartOptimize");
            }
        }

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        public ObservableCollection<OneClickFixResultsItem> Scanners
        {
            get { return _scanners; }
        }

        #endregion

        public OneClickFixResultsOverviewViewModel()
        {
            // Index order: 0 junk files, 1 more space, 2 PC issues, 3 boot optimization. The
            // summary handler depends on this order.
            _scanners = new ObservableCollection<OneClickFixResultsItem>
                            {
                                new OneClickFixResultsItem
                                    {
                                        // FindResource throws if a resource key is missing, so
                                        // each image key must exist in the application resources.
                                        Image = Application.Current.FindResource("imgJunkFilesSmall"),
                                        ImageText = Localization.OneClickFixScanningJunkFiles,
                                        PaddingImageText = new Thickness(45, 0, 0, 0),
                                        PaddingBadge = new Thickness(-9, 0, 0, 0),
                                        PaddingTooltip = new Thickness(0, 0, 0, 0)
                                    },
                                new OneClickFixResultsItem
                                    {
                                        Image = Application.Current.FindResource("imgMoreSpaceSmall"),
                                        ImageText = Localization.OneClickFixScanningMoreSpace,
                                        PaddingImageText = new Thickness(30, 0, 0, 0),
                                        PaddingBadge = new Thickness(0, 0, -12, 0),
                                        PaddingTooltip = new Thickness(13, 0, 0, 0)
                                    },
                                new OneClickFixResultsItem
                                    {
                                        Image = Application.Current.FindResource("imgPcIssuesSmall"),
                                        ImageText = Localization.OneClickFixScanningPcIssues,
                                        PaddingImageText = new Thickness(28, 0, 0, 0),
                                        PaddingBadge = new Thickness(-2, 0, 0, 0),
                                        PaddingTooltip = new Thickness(1, 0, 0, 0)
                                    },
                                new OneClickFixResultsItem
                                    {
                                        Image = Application.Current.FindResource("imgBootOptimizationSmall"),
                                        ImageText = Localization.OneClickFixScanningBootOptimization,
                                        PaddingImageText = new Thickness(40, 0, 0, 0),
                                        PaddingBadge = new Thickness(-11, 0, 0, 0),
                                        PaddingTooltip = new Thickness(1, 0, 0, 0)
                                    }
                            };
        }

        private void ShowScannerResults()
        {
            MainWindowViewModel mwvm = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
            mwvm.SetContentView("OneClickFixResults", PanelAnimationInfo.Animation.Alpha, PanelAnimationInfo.Direction.Right, 0.5, 0, 0.5, true, true, true); 
        }

        public bool OnShowView()
        {
            // The handler is attached before the query is made, so a result raised during
            // QueryBackendSummary is not missed.
            ResultItemsService.OnQueryBackendData += ResultItemsServiceOnOnQueryBackendData;

            ResultItemsService.QueryBackendSummary();

            return true;
        }

        private void ResultItemsServiceOnOnQueryBackendData(object sender, CleanerBackendSummary cleanerBackendSummary)
        {
            // Junk, Recycle and Privacy feed the shared file totals; Registry and Startup each
            // have their own pair.
            long totalFileSize = 0;
            long selectedFileSize = 0;
            long count = 0;
            long selected = 0;
            long countReg = 0;
            long selectedReg = 0;
            long countStart = 0;
            long selectedStart = 0;

            // A null list leaves all items and OptimizationPossible as they were.
            if (cleanerBackendSummary.BackendSummaries == null)
                return;

            foreach (BackendSummary summary in cleanerBackendSummary.BackendSummaries)
            {
                // Junk, Recycle and Privacy are added together. Registry and Startup values are
                // assigned, not added, so if a backend appears twice only its last entry counts.
                // Any other backend name is ignored.
                if (summary.Backend == "Junk" || summary.Backend == "Recycle")
                {
                    totalFileSize += summary.TotalFileSize;
                    selectedFileSize += summary.SelectedFileSize;
                    count = count + summary.Count;
                    selected = selected + summary.Checked;
                }
                else if (summary.Backend == "Registry")
                {
                    countReg = summary.Count;
                    selectedReg = summary.Checked;
                }
                else if (summary.Backend == "Privacy")
                {
                    totalFileSize += summary.TotalFileSize;
                    selectedFileSize += summary.SelectedFileSize;
                    count = count + summary.Count;
                    selected = selected + summary.Checked;
                }
                else if (summary.Backend == "Startup")
                {
                    countStart = summary.Count;
                    selectedStart = summary.Checked;
                }
            }
            var fileSizeConverter = new FileSizeConverter();
            // Item 0 shows the selected size as formatted text, and its tooltip shows selected
            // versus total size. For example, 3 checked files totalling 2048 bytes out of 10240
            // give a badge and tooltip built from those two sizes.
            _scanners[0].BadgeText = fileSizeConverter.Convert(selectedFileSize, null, null, CultureInfo.InvariantCulture) as string;
            _scanners[0].TotalItems = count;
            _scanners[0].SelectedItems = selected;
            _scanners[0].ToolTip = string.Format(Localization.OneClickFixSelectedSize, 
                fileSizeConverter.Convert(selectedFileSize, null, null, CultureInfo.InvariantCulture), 
                fileSizeConverter.Convert(totalFileSize, null, null, CultureInfo.InvariantCulture));
            // Item 1 reuses the same file-group totals as item 0 but shows the checked count as a
            // plain number.
            _scanners[1].BadgeText = selected.ToString();
            _scanners[1].TotalItems = count;
            _scanners[1].SelectedItems = selected;
            _scanners[2].BadgeText = selectedReg.ToString();
            _scanners[2].TotalItems = countReg;
            _scanners[2].SelectedItems = selectedReg;
            _scanners[3].BadgeText = selectedStart.ToString();
            _scanners[3].TotalItems = countStart;
            _scanners[3].SelectedItems = selectedStart;

            // Any checked entry in any group enables optimizing. For example, Registry checked 0,
            // Startup checked 3 and file groups 0 gives true.
            OptimizationPossible = selectedReg > 0 || selectedStart > 0 || selected > 0; 
        }

        public void OnHideView()
        {
            // Without this removal, each later OnShowView would add another handler, and one
            // summary would be processed several times.
            ResultItemsService.OnQueryBackendData -= ResultItemsServiceOnOnQueryBackendData;
        }
    }
}
