/*
 * Drives the boot optimizer start page: it reads recent boot durations from the boot time service
 * and turns them into point collections for a grid, a smoothed history curve and axis labels.
 * After each history rebuild it raises change notifications for every public property, so the
 * bound view redraws. UpdateView is the refresh entry point, run when the tab is shown or when
 * window message 1027 arrives. It checks the license, starts a polling task while the system still
 * reports it is starting up, and rebuilds the history. The analyze command shows a progress
 * overlay and runs the scan on a background task; when the scan service raises its finished event,
 * the parent page switches to the results page or back to the start page. Messenger registrations
 * made in OnContainerSet route settings, license and optimization-finished broadcasts to this
 * class, and a startup check resumes the progress display if an optimization is already under way.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
    using Dalrotia.SystemSpeedup.UI.Common;
    using Dalrotia.SystemSpeedup.UI.Resources.Text;
    using Microsoft.Practices.Unity;
    // Both Log/LogModule and Localization are imported twice (the project's global aliases lose to the usings here).
    using Log = Dalrotia.Optimizer.Common.Tools.Log;
    using LogModule = Dalrotia.Optimizer.Common.Tools.LogModule;
    using Localization = Dalrotia.SystemSpeedup.UI.Resources.Text.Localization;

    /// <summary>
    /// Represents a view model for boot optimizer start page.
    /// </summary>
    public class BootOptimizerStartPageViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Rows and Columns set the grid size in cells. With YStep 50 the grid is 100 units tall,
        /// and with the starting _xStep of 100 it is 900 units wide.
        /// </summary>
        private const uint Rows = 2;
        private const uint Columns = 9;
        /// <summary>
        /// Horizontal spacing between history points. UpdateHistory widens it to YStep times the
        /// max/min ratio when that ratio exceeds 2, which is why it is not const.
        /// </summary>
        private double _xStep = 100;
        private const double YStep = 50;
        /// <summary>
        /// Label used by all three time axis texts when there is no history.
        /// </summary>
        private const string ZeroTime = "0 s";

        /// <summary>
        /// Vertical padding in seconds added above the largest and below the smallest duration on
        /// the graph. Only UpdateHistory changes it, and only when the smallest duration is above
        /// zero.
        /// </summary>
        private uint _graphYOffset = 1;
        private PointCollection _bootHistoryBezier;
        private PointCollection _bootHistoryUnknown;
        private readonly PointCollection _grid;
        private PointCollection _historyScale;
        /// <summary>
        /// Index into _bootHistory of the last optimized boot, or -1 when none is known. It limits
        /// the items used by BootMaxTime and BootMinTime.
        /// </summary>
        private int _lastOptimizedIndex = -1;

        /// <summary>
        /// Boot durations with their display labels, replaced by a new collection on each
        /// UpdateHistory. The first item is read as the latest boot.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, uint>> _bootHistory;
        private bool _featureEnabled;
        /// <summary>
        /// Holds the polling task's source while that task runs, so OnHideView can stop it; the
        /// task clears it again when it ends.
        /// </summary>
        private CancellationTokenSource _updateStartingUpCancellationTokenSource;

        private bool _improved;
        private bool _isStartingUp;
        private bool _promoAfterScanPopupDlgVisible;

        /// <summary>
        /// Returns a command that starts boot optimizer analysis.
        /// </summary>
        public ICommand AnalyzeCommand
        {
            get
            {
                // Without the boot optimizer license feature the command only requests the upgrade
                // offer and never starts a scan. _featureEnabled is refreshed by UpdateView and by
                // license refresh messages.
                return GetCommand("AnalyzeCommand", () =>
                {
                    if (!_featureEnabled)
                    {
                        Messenger.Default.Send(
                            new ShowUpgradeNowMessage
                            {
                                Origin = ShowUpgradeNowMessageOrigin.BootOptimizer
                            });

                        return;
                    }

                    // The progress overlay is shown first on the calling thread. The tracking
                    // event and the scan itself then run on a background task, so the command
                    // returns at once.
                    Messenger.Default.Send(
                        new BootOptimizerProgressShowMessage
                        {
                            Title = Localization.Analyzing,
                            Description = string.Empty,
                            Progress = 0f,
                            Mode = BootOptimizerProgressShowMessageMode.Simple,
                            ShowCancel = true,
                            CanBeCancelled = true
                        });

                    Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory.Start(
                      "Start boot optimizer analysis",
                      () =>
                      {
                          MixpanelHelper.SendClickEvent(MixpanelService, "boot time scan");
                          StartAnalyze();
                      });
                });
            }
        }

        /// <summary>
        ///  Returns a command for moving to 'Settings' tab.
        /// </summary>
        public ICommand GoToSettings
        {
            get
            {
                return GetCommand("GoToSettings", () =>
                {
                    // Switches the main window to the Settings tab and then selects the boot
                    // optimizer page inside the settings view model. Both view models are looked
                    // up in the container by their type name.
                    MainWindowViewModel wm = Container.Resolve<object>(typeof(MainWindowViewModel).Name) as MainWindowViewModel;
                    wm.SetActiveTab(MainPages.Settings);

                    SettingsViewModel sm = Container.Resolve<object>(typeof(SettingsViewModel).Name) as SettingsViewModel;
                    sm.SetActiveTab(SettingsPages.BootOptimizer);
                });
            }
        }

        /// <summary>
        /// Returns a command that manages the pro feature advertisement dialog
        /// </summary>
        public ICommand ProBadgeCommand
        {
            get
            {
                return GetCommand(
                    "ProBadgeCommand",
                    () =>
                    {
                        // Always requests the upgrade offer, whatever the license state.
                        Messenger.Default.Send(
                             new ShowUpgradeNowMessage
                             {
                                 Origin = ShowUpgradeNowMessageOrigin.BootOptimizer
                             });
                    });
            }
        }

        /// <summary>
        /// Returns a command that opens URL.
        /// </summary>
        public ICommand OpenPromoAfterOptimizationURL
        {
            get
            {
                return GetCommand("OpenPromoAfterOptimizationURL", () =>
                {
                    Log.Verbose(LogModule.UI, "<Scanning> Received OpenPromoAfterOptimizationURL command");
                    // Passing false records that the promo was followed rather than skipped; the
                    // popup is hidden afterwards.
                    HandlePromoAfterOptimizationPopupResult(false);
                });
            }
        }

        /// <summary>
        /// Returns a command to skip the promo after optimizing.
        /// </summary>
        public ICommand SkipPromoAfterOptimization
        {
            get
            {
                return GetCommand("SkipPromoAfterOptimization", () =>
                {
                    Log.Verbose(LogModule.UI, "<Scanning> Received SkipPromoAfterOptimization command");
                    // Passing true records that the promo was skipped; the popup is hidden
                    // afterwards.
                    HandlePromoAfterOptimizationPopupResult(true);
                });
            }
        }

        [Dependency]
        public IBootTimeServiceClient BootTime { get; set; }

        [Dependency]
        public IBootScanServiceClient BootScan { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // These registrations route settings refreshes, window messages and optimization
            // results to this instance.
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
            Messenger.Default.Register<WindowMessage>(this, WindowMessage);
            Messenger.Default.Register<BootOptimizerOptimizationFinishedMessage>(this, OnOptimizationFinishedMessage);

            //Create other sub viewmodels
            Container.Resolve<object>(typeof(BootOptimizerProgressViewModel).Name);
            Container.Resolve<object>(typeof(BootOptimizerResultsViewModel).Name);

            // The status check calls the boot apply service, so it runs off the UI thread. The sub
            // view models above are resolved before it starts, so they already exist when it sends
            // its messages.
            Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory.Start("BootOptimizerInitialStatusCheck", () =>
                {
                    var bootApplyService = Container.Resolve<IBootApplyServiceClient>();

                    var response = bootApplyService.GetStatus();

                    // Only an optimization that is running, calculating its result or waiting for
                    // a restart is resumed; any other stage leaves the start page as it is.
                    if (response.Stage == BootOptimizationStage.Running || response.Stage == BootOptimizationStage.CalculatingResult ||
                        response.Stage == BootOptimizationStage.RestartRequired)
                    {
                        var dispatcher = Container.Resolve<System.Windows.Threading.Dispatcher>();
                        // The messages are sent synchronously on the UI dispatcher. The progress
                        // update with Smooth false goes first, so the bar jumps to the stored
                        // progress before the resume message delivers the stage.
                        dispatcher.Invoke(() =>
                        {
                            Messenger.Default.Send(new BootOptimizerProgressUpdateMessage
                            {
                                Progress = response.Progress,
                                Smooth = false
                            });

                            Messenger.Default.Send(new BootOptimizerOptimizationResumeMessage
                            {
                                Stage = response.Stage
                            });
                        });
                    }
                });
        }

        /// <summary>
        /// Executed when view becomes visible (Changed to current tab).
        /// </summary>
        /// <returns>Whether the update should be executed even if the view becomes visible.</returns>
        public bool OnShowView()
        {
            // Refreshes the license flag, the starting-up state and the history each time the tab
            // is shown.
            UpdateView();
            return true;
        }

        /// <summary>
        /// Stops update task when view is hidden to avoid unnecessary backend requests.
        /// </summary>
        public void OnHideView()
        {
            // Cancelling wakes the polling task's one-second wait at once, so it exits without
            // another service call.
            if (_updateStartingUpCancellationTokenSource != null)
            {
                _updateStartingUpCancellationTokenSource.Cancel(false);
            }
        }

        public BootOptimizerStartPageViewModel()
        {
            // The grid is built once from the constants and the starting _xStep of 100. Later
            // changes to _xStep made by UpdateHistory do not rebuild it.
            _grid = new PointCollection(
                GetPolylineGrid(Rows, Columns, _xStep, YStep, new Point(0, 0)));
        }

        #region Calulcation of Graph

        /// <summary>
        /// Builds one continuous polyline that draws the whole grid in a single stroke. With 2
        /// rows, 9 columns, xStep 100 and yStep 50 from (0,0), it first zigzags down and up along
        /// verticals at x 0 to 900. It then draws horizontals at y 0, 50 and 100 back and forth,
        /// and ends with 25-unit tick marks to the right of x 900 at each row line.
        /// </summary>
        private PointCollection GetPolylineGrid(uint rows, uint columns, double xStep, double yStep, Point beginPoint)
        {
            var pc = new PointCollection();

            pc.Add(beginPoint);

            var point = beginPoint;
            // plus flips between 1 and -1 after each line, so consecutive lines run in opposite
            // directions and each begins where the previous one ended.
            var plus = 1;


            Point newPoint;

            for (var j = 0; j < columns; j++)
            {
                newPoint = new Point(point.X, point.Y + (rows * yStep * plus));
                pc.Add(newPoint);

                point = newPoint;

                newPoint = new Point(point.X + xStep, point.Y);
                pc.Add(newPoint);

                point = newPoint;

                plus *= -1;
            }

            // With 9 columns plus is -1 here, so the closing vertical at x 900 runs from y 100
            // back up to y 0.
            newPoint = new Point(point.X, point.Y + (rows * yStep * plus));
            pc.Add(newPoint);

            point = newPoint;

            for (var i = 0; i < rows; i++)
            {
                // Each horizontal spans columns*xStep, running left or right according to plus,
                // and then drops one row.
                newPoint = new Point(point.X + (columns * xStep * plus), point.Y);
                pc.Add(newPoint);

                point = newPoint;

                newPoint = new Point(point.X, point.Y + yStep);
                pc.Add(newPoint);

                point = newPoint;

                plus *= -1;
            }

            newPoint = new Point(point.X + (columns * xStep * plus), point.Y);
            pc.Add(newPoint);

            point = newPoint;

            // With the defaults the horizontals end at (0,100). These two steps move the pen to
            // (0,0) and then along the top to (900,0), where the tick marks start.
            if ((int)point.Y != 0)
            {
                point.Y = 0;
                pc.Add(point);
            }

            if ((int)point.X == 0)
            {
                point.X += columns * xStep;
                pc.Add(point);
            }

            // Each pass draws a tick out to xStep/4 past the right edge and back, then steps down
            // one row. With the defaults the ticks sit at y 0, 50 and 100, and the last one is
            // added after the loop.
            for (var i = 0; i < rows; i++)
            {
                pc.Add(new Point(point.X + (xStep / 4), point.Y));
                pc.Add(point);
                pc.Add(new Point(point.X, point.Y + yStep));

                point.Y += yStep;
            }

            pc.Add(new Point(point.X + (xStep / 4), point.Y));
            pc.Add(point);

            return pc;
        }

        /// <summary>
        /// Maps the history to graph coordinates with the oldest boot on the left. X is (i + 10 -
        /// Count) * xStep, so the newest boot always lands at 9 * xStep on the right grid edge, and
        /// shorter histories start further right. Y is max + _graphYOffset - time, so longer boots
        /// sit higher because WPF Y grows downward. For example, times 30, 40, 35 (newest first)
        /// with max 40 and offset 5 give (7*xStep, 10), (8*xStep, 5) and (9*xStep, 15).
        /// </summary>
        private PointCollection GetPointsFromHistory(double xStep)
        {
            var pc = new PointCollection();

            uint max = GetHistoryMaxTime();

            for (var i = 0; i < _bootHistory.Count; i++)
            {
                //Order is reversed
                var time = _bootHistory.ElementAt(_bootHistory.Count - i - 1).Value;
                pc.Add(new Point((i + 10 - _bootHistory.Count) * xStep,
                    (max + _graphYOffset) - time));
            }

            return pc;
        }

        /// <summary>
        /// Duration of the first (latest) item, or 0 when the history is null or empty; a stored
        /// duration of 0 reads the same.
        /// </summary>
        private uint HistoryLastValue
        {
            get
            {
                return _bootHistory == null || _bootHistory.Count <= 0 ? 0 : _bootHistory.First().Value;
            }
        }

        /// <summary>
        /// Returns durations in collection order. With untilOptimized and a known optimized index,
        /// only the items up to and including that index are kept, so index 2 gives the first
        /// three. A null history yields an empty list.
        /// </summary>
        private List<uint> GetHistoryValues(bool untilOptimized)
        {
            List<uint> result = new List<uint>();

            if (_bootHistory == null)
                return result;

            int count = _bootHistory.Count;

            if (untilOptimized && _lastOptimizedIndex >= 0)
            {
                count = _lastOptimizedIndex + 1;
            }

            int countProcessed = 0;

            foreach (var item in _bootHistory)
            {
                result.Add(item.Value);
                if (++countProcessed >= count)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Max throws on an empty list, so the catch turns a null or empty history into 0;
        /// GetHistoryMinTime works the same way.
        /// </summary>
        private uint GetHistoryMaxTime(bool untilOptimized = false)
        {
            try
            {
                return GetHistoryValues(untilOptimized).Max();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private uint GetHistoryMinTime(bool untilOptimized = false)
        {
            try
            {
                return GetHistoryValues(untilOptimized).Min();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        #endregion Calulcation of Graph

        #region Public ViewModels

        /// <summary>
        /// Resolved from the container on every read.
        /// </summary>
        public object Texts { get { return Container.Resolve<Localization>(); } }

        /// <summary>
        /// Start point of the boot history diagram is the
        /// left most point of the boot history bezier.
        /// </summary>
        public Point HistoryStartPoint
        {
            // Reads _bootHistoryBezier, so it needs UpdateHistory to have run first; with no curve
            // points it returns (0,0).
            get
            {
                if (_bootHistoryBezier.Count > 0)
                {
                    return _bootHistoryBezier[0];
                }

                return new Point(0, 0);
            }
        }

        /// <summary>
        /// End point of the boot history diagram is the
        /// right most point of the boot history bezier.
        /// </summary>
        public Point HistoryEndPoint
        {
            get
            {
                if (_bootHistoryBezier.Count > 0)
                {
                    var lastItem = _bootHistoryBezier[_bootHistoryBezier.Count - 1];
                    return new Point(lastItem.X, lastItem.Y);
                }

                return new Point(0, 0);
            }
        }

        /// <summary>
        /// End point of the boot history diagram is the
        /// right most point of the boot history bezier.
        /// This is used to pass to control binding.
        /// </summary>
        public PointCollection HistoryEndPoint2
        {
            // Wraps the end point in a one-element collection for bindings that take point
            // collections, and returns an empty collection when the curve has no points.
            get
            {
                if (_bootHistoryBezier.Count <= 0)
                {
                    return new PointCollection();
                }

                return new PointCollection { HistoryEndPoint };
            }
        }

        public string HistoryLastValueText
        {
            get
            {
                // "?" stands for no known last boot, that is, a HistoryLastValue of 0.
                return HistoryLastValue == 0 ? "?" : HistoryLastValue.ToString();
            }
        }

        /// <summary>
        /// Set from the duration at the last optimization index in UpdateHistory. It keeps its
        /// value when the service reports no valid index.
        /// </summary>
        public uint LastOptimizedTime { get; set; }

        public PointCollection BootHistoryBezier { get { return _bootHistoryBezier; } }

        public PointCollection BootHistoryUnknown { get { return _bootHistoryUnknown; } }

        public PointCollection Grid { get { return _grid; } }

        public PointCollection HistoryScale { get { return _historyScale; } }

        public ObservableCollection<KeyValuePair<string, uint>> BootHistory
        {
            get { return _bootHistory; }
        }

        public uint BootMaxTime
        {
            // With history present, only items up to the last optimized index are used when that
            // index is known. With no items, the max defaults to 60 and the min to 0.
            get { return _bootHistory.Count <= 0 ? 60 : GetHistoryMaxTime(true); }
        }

        public uint BootMinTime
        {
            get { return _bootHistory.Count <= 0 ? 0 : GetHistoryMinTime(true); }
        }

        public string BootMaxTimeText
        {
            get
            {
                // The axis labels follow the padded graph range: top is max plus _graphYOffset,
                // middle is the integer midpoint of min and max, and bottom is min minus the
                // offset. With min 20, max 60 and offset 8 they read 68 s, 40 s and 12 s.
                return _bootHistory.Count <= 0 ? BootOptimizerStartPageViewModel.ZeroTime : (GetHistoryMaxTime() + _graphYOffset) + " s";
            }
        }

        public string BootAverageTimeText
        {
            get
            {
                return _bootHistory.Count <= 0 ? BootOptimizerStartPageViewModel.ZeroTime : GetHistoryMinTime() + ((GetHistoryMaxTime() - GetHistoryMinTime()) / 2) + " s";
            }
        }

        public string BootMinTimeText
        {
            get
            {
                // The unsigned subtraction only runs when the minimum exceeds the offset;
                // otherwise the label falls back to "0 s".
                return _bootHistory.Count <= 0 || GetHistoryMinTime() <= _graphYOffset ?
                    BootOptimizerStartPageViewModel.ZeroTime :
                    (GetHistoryMinTime() - _graphYOffset) + " s";
            }
        }

        public bool ValueExists { get { return _bootHistory.Count > 0; } }

        public bool BootTimeIsAbsent
        {
            // True when no latest duration is known and no optimization has just succeeded.
            get { return HistoryLastValue == 0 && !_improved; }
        }

        /// <summary>
        /// Returns true if PromoAfterOptimization dialog window visible.
        /// </summary>
        public bool PromoAfterOptimizationPopupDlgVisible
        {
            get
            {
                return this._promoAfterScanPopupDlgVisible;
            }

            set
            {
                this._promoAfterScanPopupDlgVisible = value;
                Update("PromoAfterOptimizationPopupDlgVisible");
            }
        }

        public bool Improved
        {
            get
            {
                return _improved;
            }

            set
            {
                _improved = value;
                // Setting Improved only notifies DiagramDescription, where it takes top priority.
                Update("DiagramDescription");
            }
        }

        public bool IsStartingUp
        {
            get
            {
                return _isStartingUp;
            }

            set
            {
                _isStartingUp = value;
                Update("IsStartingUp");
                Update("DiagramDescription");
            }
        }

        public string DiagramDescription
        {
            get
            {
                // Checks run in priority order: a just-finished optimization, then measuring
                // during startup, then a missing last value (shown as the after-restart text on a
                // fresh install). Otherwise there is no text.
                if (_improved)
                {
                    return Localization.BootTimeOptimized;
                }
                else if (IsStartingUp)
                {
                    return Localization.BootTimeIsMeasuring;
                }
                else if (HistoryLastValue == 0) //This is the case when optimization was done, but bootTime service failed to measure the boot time.
                {
                    if (IsFreshInstalled())
                    {
                        return Localization.BootTimeAfterRestart;
                    }

                    return Localization.BootTimeIsAbsent;
                }

                return string.Empty;
            }
        }

        public bool CreateRestorePoint
        {
            get
            {
                // Read from settings on every get rather than cached. A missing value defaults to
                // "1", so restore points are on by default.
                var response = SettingsService.GetValue(new SettingsGetArgs
                {
                    Section = "BootOptimizer",
                    Key = "CreateRestorePoint",
                    Default = "1"
                });

                return response.Value == "1";
            }
            set
            {
                SettingsService.SetValue(new SettingsSetArgs
                {
                    Section = "BootOptimizer",
                    Key = "CreateRestorePoint",
                    Value = value ? "1" : "0"
                });
                Update("CreateRestorePoint");
                // This broadcast also reaches RefreshSettings in this class, which raises
                // CreateRestorePoint a second time.
                Messenger.Default.Send(new RefreshSettingsMessage(RefreshSettingsMessageName.BootOptimizer));                
            }
        }

        public bool FeatureEnabled
        {
            get
            {
                return _featureEnabled;
            }
        }

        public int BaseWidth { get { return 0; } }

        #endregion Public ViewModels

        #region Private implementation

        /// <summary>
        /// Updates the view.
        /// </summary>
        private void UpdateView()
        {
            // The license flag is stored before UpdateHistory notifies every property, so
            // FeatureEnabled is published with its new value.
            _featureEnabled = LicenseService.GetFeature(new LicenseFeatureArgs() { Feature = LicenseFeature.BootOptimizer }).Available == LicenseFeatureAvailable.Yes;
            UpdateStartingUp();
            UpdateHistory();
        }

        private bool IsFreshInstalled()
        {
            // Only a stored "1" counts as a fresh install; a missing value defaults to "0".
            var response = SettingsService.GetValue(new SettingsGetArgs
            {
                Section = "General",
                Key = "FirstInstall",
                Default = "0"
            });

            return response.Value == "1";
        }

        private void UpdateHistory()
        {
            // A new collection is created on each refresh, and bindings pick up the new instance
            // through the notifications at the end.
            _bootHistory = new ObservableCollection<KeyValuePair<string, uint>>();

            var response = BootTime.GetHistory(new BootTimeGetHistoryArgs
            {
                NumOfLastItems = 10
            });

            if (response.Items != null)
            {
                // An index outside Items is ignored, which leaves _lastOptimizedIndex and
                // LastOptimizedTime as they were.
                if (response.LastOptimizationIndex >= 0 && response.LastOptimizationIndex < response.Items.Count)
                {
                    _lastOptimizedIndex = response.LastOptimizationIndex;
                    LastOptimizedTime = Convert.ToUInt32(response.Items[_lastOptimizedIndex].Duration);
                }

                foreach (var v in response.Items)
                {
                    var date = v.Date;
                    var text = string.Empty;
                    // Boots from other days get a localized day-month label and today's boots get
                    // the Today text; both are followed by a line break and a 24-hour time.
                    if (date.Date != DateTime.Today)
                    {
                        text = date.ToString(Localization.DayMonthDateFormatString);
                    }
                    else
                    {
                        text = Localization.Today;
                    }

                    text = text + "\r\n" + date.ToString("HH:mm");
                    _bootHistory.Add(new KeyValuePair<string, uint>(text, Convert.ToUInt32(v.Duration)));
                }
            }

            // Offset and spacing are derived only when the smallest duration is above zero.
            // Otherwise _graphYOffset and _xStep keep their current values and scaleMinMax stays
            // 2.
            uint historyMin = GetHistoryMinTime();
            uint historyMax = GetHistoryMaxTime();
            uint scaleMinMax = 2;

            if (historyMin > 0)
            {
                // A range under 25 s gets a fixed padding of 5, while wider ranges get a fifth of
                // the range; for example, min 20 and max 60 give 8.
                if (historyMax - historyMin < 25)
                {
                    _graphYOffset = 5;
                }
                else
                {
                    _graphYOffset = (historyMax - historyMin) / 5;
                }

                // Integer division: min 20 and max 60 give 3, so _xStep becomes 150. A ratio of 2
                // or less leaves _xStep unchanged.
                scaleMinMax = historyMax / historyMin;
                if (scaleMinMax > 2)
                {
                    _xStep = YStep * scaleMinMax;
                }
                else
                {
                    scaleMinMax = 2;
                }
            }

            // Curve Y values run from the offset up to max minus min plus the offset, so the scale
            // height adds two offsets. The width covers the grid plus its quarter-step tick
            // overhang, minus a margin. With _xStep 150 and ratio 3 the width is 1350 + 37.5 - 4.5
            // = 1383.
            _historyScale = new PointCollection
            {
                new Point(0, 0),
                new Point(
                    ((Columns * _xStep) + (_xStep / 4)) - (scaleMinMax * 1.5), // subtracting 1.5 to make the history end point be displayed before arrow.
                    historyMax - historyMin + (2 * _graphYOffset))
            };

            // The curve passes the plotted points through the shared Bezier helper, using the
            // _xStep just derived.
            _bootHistoryBezier = new PointCollection(
                BezierCurve.Bezier.GetBezier(GetPointsFromHistory(_xStep)));

            _bootHistoryUnknown = new PointCollection();
            // When the minimum is above zero this holds one point on the left edge at the height
            // of the curve's first point; otherwise it stays empty.
            if (historyMin > 0)
            {
                _bootHistoryUnknown.Add(new Point(0, _bootHistoryBezier[0].Y));
            }

            // Update all public property bindings since the UI depends on
            // the result of the analysis.
            PropertyInfo[] properties = this.GetType().GetProperties();
            // GetProperties returns the public properties, so every binding is raised. That
            // includes CreateRestorePoint, which reads the setting again.
            foreach (PropertyInfo info in properties)
            {
                Update(info.Name);
            }
        }

        private void StartAnalyze()
        {
            // The synchronous dispatcher call clears Improved on the UI thread before the scan
            // begins, so the description stops reporting an optimized state.
            Container.Resolve<System.Windows.Threading.Dispatcher>()
                .Invoke(() => Improved = false);

            // The handler is attached before Analyze is called; OnAnalyzeFinished detaches it
            // again.
            BootScan.OnFinished += OnAnalyzeFinished;
            BootScan.Analyze(new BootScanAnalyzeArgs { SessionId = Process.GetCurrentProcess().SessionId });
        }

        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            //Need to check this here, because the earlier check may contain outdated information
            if (msg.Name == RefreshSettingsMessageName.BootOptimizer)
            {
                Update("CreateRestorePoint");
            }

            if (msg.Name == RefreshSettingsMessageName.License)
            {
                // A license refresh re-queries the feature in the same way as UpdateView and
                // notifies only FeatureEnabled.
                _featureEnabled = LicenseService.GetFeature(new LicenseFeatureArgs() { Feature = LicenseFeature.BootOptimizer }).Available == LicenseFeatureAvailable.Yes;
                Update("FeatureEnabled");
            }
        }

        private void OnAnalyzeFinished(bool cancelled)
        {
            // These messages are sent from whatever thread raises the finished event. The progress
            // stop always carries Cancelled false, whatever the scan outcome.
            Messenger.Default.Send(new BootOptimizerResultsUpdateFoundMessage());
            Messenger.Default.Send(new BootOptimizerProgressStopMessage { Cancelled = false });

            Container.Resolve<System.Windows.Threading.Dispatcher>()
                .Invoke(() =>
                {
                    // Update the view depending on the result of the scan.
                    Update("OptimizeExplanationText");

                    // StartAnalyze attaches the handler on every run, so detaching here keeps one
                    // subscription per analysis.
                    BootScan.OnFinished -= OnAnalyzeFinished;

                    // A completed scan opens the results page and a cancelled one returns to the
                    // start page; nothing happens if the parent view model is not found.
                    if (!cancelled)
                    {
                        BootOptimizerViewModel bootOptimizerViewModel = Container.Resolve<object>(typeof(BootOptimizerViewModel).Name) as BootOptimizerViewModel;
                        if (bootOptimizerViewModel != null)
                        {
                            bootOptimizerViewModel.SetActivePage("BootOptimizerResults");
                        }
                    }
                    else
                    {
                        BootOptimizerViewModel bootOptimizerViewModel = Container.Resolve<object>(typeof(BootOptimizerViewModel).Name) as BootOptimizerViewModel;
                        if (bootOptimizerViewModel != null)
                        {
                            bootOptimizerViewModel.SetActivePage("BootOptimizerStartPage");
                        }
                    }
                });
        }

        private void WindowMessage(WindowMessage msg)
        {
            // Message 1027 triggers the same full refresh as showing the tab.
            if (msg.Message == 1027)
            {
                UpdateView();
            }
        }

        private void OnOptimizationFinishedMessage(BootOptimizerOptimizationFinishedMessage msg)
        {
            // Counts as improved only when the optimization succeeded without cancellation, and
            // only then is the promo check run.
            Improved = msg.Optimized && !msg.Cancelled;

            if (Improved)
            {
                ShowPromoAfterOptimizationPopup();
            }
        }

        private void UpdateStartingUp()
        {
            // Assigned through the property so IsStartingUp and DiagramDescription are notified.
            IsStartingUp = BootTime.GetSystemState().State == BootTimeSystemState.StartingUp;

            // if we are within the first 'few' seconds of running the UI, then it is likely that
            // "isStartingUp" will still be true at the time when the UI is loaded. We want to
            // update this eventually, so we create a task to wait until the system reports that it
            // is no longer starting up.
            if (IsStartingUp)
            {
                // Each task captures its own source, so its loop and final cleanup act on that
                // source even after the field is replaced.
                var cancellationTokenSource = new CancellationTokenSource();
                _updateStartingUpCancellationTokenSource = cancellationTokenSource;

                Core.Common.Library.TaskFactory.Start("UpdateStartingUpTask", () =>
                {
                    // This task will wait until the the boot time system reports that it is no longer
                    // starting up and will then update the state of "isStartingUp".
                    while (!cancellationTokenSource.IsCancellationRequested)
                    {
                        // WaitOne returns after one second or early on cancellation; the check
                        // that follows avoids a service call after cancellation.
                        cancellationTokenSource.Token.WaitHandle.WaitOne(1000);
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            break;
                        }

                        if (BootTime.GetSystemState().State != BootTimeSystemState.StartingUp)
                        {
                            // The state change is made on the UI dispatcher, and the loop ends
                            // once startup is over.
                            Container.Resolve<System.Windows.Threading.Dispatcher>()
                                .Invoke(() => IsStartingUp = false);
                            break;
                        }
                    }

                    // Clears the field only if it still holds this task's source, so a source
                    // stored by a later UpdateStartingUp call is not wiped.
                    Interlocked.CompareExchange(ref _updateStartingUpCancellationTokenSource, null, cancellationTokenSource);
                });
            }
        }

        private void ShowPromoAfterOptimizationPopup()
        {
            // The shared promo helper decides whether the popup appears, and it becomes visible
            // only when the helper returns true.
            if (ViewModels.Promos.PromoAfterOptimization.ShowPromoAfterOptimizationPopup(Container))
            {
                PromoAfterOptimizationPopupDlgVisible = true;
            }
        }

        private void HandlePromoAfterOptimizationPopupResult(bool skipped)
        {
            // The helper records the result first; hiding through the setter already notifies, so
            // the following Update raises the same notification again.
            ViewModels.Promos.PromoAfterOptimization.
                HandlePromoAfterOptimizationPopupResult(Container, skipped);

            PromoAfterOptimizationPopupDlgVisible = false;
            Update("PromoAfterOptimizationPopupDlgVisible");
        }

        #endregion Private implementation
    }
}
