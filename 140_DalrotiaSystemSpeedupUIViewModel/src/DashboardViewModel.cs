/*
 * Runs the dashboard screen, which shows three scores (disk, performance, privacy), holds the
 * scanner option checkboxes and starts scans or shows scan results by messaging other view models.
 * OnContainerSet must run first: it builds the score entries, subscribes to scanner state events
 * and to messenger messages, and caches whether the system disk is an SSD. Scores go from the
 * statistics service into _scores and then into the bound score entries through LoadScores.
 * Scanner-finished events and UpdateUIScoresMessage pass through UpdateUIScores, which only acts
 * while the view is shown. Options read and write the settings service's "Scanner" section, and
 * unlicensed options read false and open the upgrade prompt when set.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Dashboard view model
    /// </summary>
    public class DashboardViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Subtitles shown after each score; LoadScores picks the expert one when the statistics
        /// service reports expert mode.
        /// </summary>
        private const string ScoresDefaultSubtitle = "/100";
        private const string ScoresExpertSubtitle = "/110";
        /// <summary>
        /// Same text ScoreToString returns for -1, so LoadScores can tell that an entry still shows
        /// no score and may be overwritten.
        /// </summary>
        private const string ScoresDefaultValue = "?";

        /// <summary>
        /// Built by CreateScoreDiagrams in Disk, Performance, Privacy order; LoadScores pairs entry
        /// i with _scores[i] by position.
        /// </summary>
        private ObservableCollection<ScoreControlInfo> _scoresControlInfos;
        /// <summary>
        /// Null until InitializeScanner runs, which makes the resolving and event hookup happen
        /// only on the first call.
        /// </summary>
        private List<IScannerServiceClient> _scanners;
        /// <summary>
        /// Incremented by OnShowView and decremented by OnHideView; UpdateUIScores only reloads
        /// while it is above zero.
        /// </summary>
        private int _viewCount;
        /// <summary>
        /// One slot per score column, indexed by the Columns value cast to int; -1 means no valid
        /// score yet.
        /// </summary>
        private readonly List<int> _scores = new List<int> { -1, -1, -1 };
        /// <summary>
        /// While true, LoadScores always pushes a UI refresh and may start the background poll; the
        /// license refresh sets it back to true.
        /// </summary>
        private bool _firstLoadScores = true;
        /// <summary>
        /// Set once in OnContainerSet; when true the defrag analysis option is forced off and shown
        /// disabled.
        /// </summary>
        private bool _systemDriveIsSsd;
        private bool _scanPopupIsOpened;

        #region Texts
        /// <summary>
        /// Display texts
        /// </summary>
        public object Texts
        {
            get
            {
                // Resolved from the container on every read.
                return Container.Resolve<Localization>();
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Command for getting the scan results
        /// </summary>
        public ICommand ScanResultsCommand
        {
            get
            {
                // Asks for the last scan results on a background task, then switches the device
                // optimizer to its "Scanning" page; the switch is skipped if the resolved object
                // is not a DeviceOptimizerViewModel.
                return GetCommand("GetScanResults", () =>
                    {
                        Log.Verbose(LogModule.SsuiDashboard, "<Dashboard> Starting scan");

                        GetScanResults();
                        var deviceOptVM = Container.Resolve<object>("DeviceOptimizerViewModel") as DeviceOptimizerViewModel;
                        if (deviceOptVM != null)
                            deviceOptVM.SetActivePage("Scanning");

                    });
            }
        }

        /// <summary>
        /// Command for start scan operation
        /// </summary>
        public ICommand StartScan
        {
            get
            {
                return GetCommand("StartScan", () =>
                {
                    // A running optimization takes priority: the optimizer page is shown and no
                    // scan is started.
                    if (IsOptimizationRunning())
                    {
                        var deviceOptVM = Container.Resolve<object>("DeviceOptimizerViewModel") as DeviceOptimizerViewModel;
                        if (deviceOptVM != null)
                            deviceOptVM.SetActivePage("Optimization");
                    }
                    else
                    {
                        Log.Verbose(LogModule.SsuiDashboard, "<Dashboard> Starting scan");
                        // false means no forced scan; StartRescan passes true.
                        SendScanCommand(false);

                        var deviceOptVM = Container.Resolve<object>("DeviceOptimizerViewModel") as DeviceOptimizerViewModel;
                        if (deviceOptVM != null)
                            deviceOptVM.SetActivePage("Scanning");
                    }
                });
            }
        }

        /// <summary>
        /// Command for reanalysze/rescan operation
        /// </summary>
        public ICommand StartRescan
        {
            get
            {
                return GetCommand("StartRescan", () =>
                {
                    if (IsOptimizationRunning())
                    {
                        var deviceOptVM = Container.Resolve<object>("DeviceOptimizerViewModel") as DeviceOptimizerViewModel;
                        if (deviceOptVM != null)
                            deviceOptVM.SetActivePage("Optimization");
                    }
                    else
                    {
                        Log.Verbose(LogModule.SsuiDashboard, "<Dashboard> Starting rescan");
                        // true asks for a forced scan, unlike StartScan.
                        SendScanCommand(true);

                        var deviceOptVM = Container.Resolve<object>("DeviceOptimizerViewModel") as DeviceOptimizerViewModel;
                        if (deviceOptVM != null)
                            deviceOptVM.SetActivePage("Scanning");
                    }
                });
            }
        }



        /// <summary>
        /// Command for opening the advanced settings
        /// </summary>
        public ICommand GoToSettings
        {
            get
            {
                return GetCommand("GoToSettings", () =>
                        {
                            // These are direct casts, so an object of another type throws
                            // InvalidCastException here instead of being skipped. The main tab is
                            // switched before the settings sub-tab.
                            var mainWndModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                            mainWndModel.SetActiveTab(MainPages.Settings);
                            var settingsModel = (SettingsViewModel)Container.Resolve<object>("SettingsViewModel");
                            settingsModel.SetActiveTab(SettingsPages.DeviceOptimizer);
                        });
            }
        }

        /// <summary>
        /// Open the upgrade now dialog
        /// </summary>
        public ICommand ProBadgeCommand
        {
            get
            {
                return GetCommand("ProBadgeCommand", () =>
                {
                    // Closes the scan popup before the upgrade dialog is requested.
                    ScanPopupIsOpened = false;
                    Messenger.Default.Send(
                        new ShowUpgradeNowMessage
                        {
                            Origin = ShowUpgradeNowMessageOrigin.DashBoard
                        });
                });
            }
        }
        #endregion

        #region Dependencies
        /// <summary>
        /// Statistics service dependency
        /// </summary>
        [Dependency]
        public IStatisticsServiceClient StatisticsService { get; set; }

        /// <summary>
        /// Settings service dependency
        /// </summary>
        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        /// <summary>
        /// Mixpanel service dependency
        /// </summary>
        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        /// <summary>
        /// Exclusion service dependency
        /// </summary>
        [Dependency]
        public IExclusionListServiceClient ExclusionListService { get; set; }

        /// <summary>
        /// License service dependency
        /// </summary>
        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        /// <summary>
        /// Utilities service dependency
        /// </summary>
        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        #endregion


        #region ScoreExists
        /// <summary>
        /// Flag indicating if there are any valid scores
        /// </summary>
        public bool ScoreExists
        {
            get
            {
                // Any non-negative slot counts, so one valid score out of three is enough.
                return _scores.Any((score) => score >= 0);
            }
        }
        #endregion


        /// <summary>
        /// Values are stored as "1" or "0" under section "Scanner", and the default is sent in the
        /// same encoding; any stored value other than "1" reads as false.
        /// </summary>
        private bool GetSetting(string name, bool defaultValue)
        {
            var getValueResponse = SettingsService.GetValue(
                new SettingsGetArgs
                {
                    Section = "Scanner",
                    Key = name,
                    Default = defaultValue ? "1" : "0"
                });
            return getValueResponse.Value == "1";
        }

        /// <summary>
        /// The key name doubles as the property name raised by Update, so it must match a property.
        /// The broadcast message also comes back to OnRefreshSettingsMessage here, which raises the
        /// four scanner options again.
        /// </summary>
        private void SetSetting(string name, bool value)
        {
            SettingsService.SetValue(
                new SettingsSetArgs
                {
                    Section = "Scanner",
                    Key = name,
                    Value = (value) ? "1" : "0"
                });

            Update(name);

            SendSettingsChangedMessage();
        }

        #region DefragAnalyzeWhenScan
        /// <summary>
        /// Gets or sets a value indicating whether the Scanner should also run a defragmentation analysis
        /// </summary>
        public bool DefragAnalyzeWhenScan
        {
            get
            {
                // On an SSD this always reads false whatever is stored; the stored value itself is
                // left unchanged.
                return !_systemDriveIsSsd && GetSetting("DefragAnalyzeWhenScan", false);
            }
            set
            {
                SetSetting("DefragAnalyzeWhenScan", value);
            }
        }
        #endregion

        #region DefragAnalyzeAccessible
        /// <summary>
        /// Is DefragAnalyzeWhenScan checkbox accessible?
        /// </summary>
        public bool DefragAnalyzeAccessible
        {
            get
            {
                return !_systemDriveIsSsd;
            }
        }
        #endregion

        #region DefragAnalyzeFontColor
        /// <summary>
        /// Font color of check box text
        /// </summary>
        public object DefragAnalyzeFontColor
        {
            get
            {
                // FindResource throws if either brush key is missing from the application
                // resources.
                return _systemDriveIsSsd ? (SolidColorBrush)Application.Current.FindResource("FontGreyTextDisabled") : (SolidColorBrush)Application.Current.FindResource("FontGreyText");
            }
        }
        #endregion

        #region DefragAnalyzeWhenScanText
        /// <summary>
        /// Gets define defrag analyze text
        /// </summary>
        public string DefragAnalyzeWhenScanText
        {
            get
            {
                return _systemDriveIsSsd ? Localization.DefragAnalyzeWhenScanSsd : Localization.DefragAnalyzeWhenScan;
            }
        }
        #endregion

        #region RepairAfterScan
        /// <summary>
        /// Gets or sets a value indicating whether the Scanner should also repair the issues found
        /// </summary>
        public bool RepairAfterScan
        {
            get
            {
                // The license is checked first, so an unlicensed user reads false even if "1" is
                // stored.
                if (!RepairAfterScanFeatureEnabled) return false;

                return GetSetting("RepairAfterScan", false);
            }

            set
            {    
                    // Without the license the new value is dropped. Raising the change makes the
                    // bound checkbox read false again, then ProBadgeCommand closes the scan popup
                    // and asks for the upgrade dialog.
                    if (!RepairAfterScanFeatureEnabled)
                    {
                        Update("RepairAfterScan");
                        if(ProBadgeCommand.CanExecute(null))
                        {
                            ProBadgeCommand.Execute(null);
                        }
                    }
                    else
                    {
                        SetSetting("RepairAfterScan", value);
                    }
            }
        }
        #endregion

        #region CreateRestorePoint
        /// <summary>
        /// Gets or Sets that we should make a restore point before the repairations start
        /// </summary>
        public bool CreateRestorePoint
        {
            get
            {
                // The only scanner option here whose default is true.
                return GetSetting("CreateRestorePoint", true);
            }

            set
            {
                SetSetting("CreateRestorePoint", value);
            }
        }
        #endregion

        #region ShutdownAfterRepair
        /// <summary>
        /// Gets or Sets that the PC should shutdown after all the repairations are applied
        /// </summary>
        public bool ShutdownAfterRepair
        {
            get
            {
                // Same license gate as RepairAfterScan: stored value ignored without the feature.
                if (!ShutdownAfterRepairFeatureEnabled) return false;

                return GetSetting("ShutdownAfterRepair", false);
            }

            set
            {
                // Unlicensed: value dropped, checkbox reverted by the change notification, upgrade
                // dialog requested.
                if (!ShutdownAfterRepairFeatureEnabled)
                {
                    Update("ShutdownAfterRepair");
                    if (ProBadgeCommand.CanExecute(null))
                    {
                        ProBadgeCommand.Execute(null);
                    }
                }
                else
                {
                    SetSetting("ShutdownAfterRepair", value);
                }
            }
        }
        #endregion

        #region AdvancedSettings
        /// <summary>
        /// Gets or sets a value indicating if advanced settings option is checked
        /// View uses this value to hide un-needed UI
        /// </summary>
        public bool AdvancedSettings
        {
            get
            {
                // Read-only; this class has no setter for it.
                return GetSetting("AdvancedSettings", false);
            }
        }
        #endregion

        /// <summary>
        /// Flags the feature as available or not, from the license service
        /// </summary>
        public bool ShutdownAfterRepairFeatureEnabled
        {
            get
            {
                // Each read queries the license service; nothing is cached.
                return LicenseService.GetFeature(
                         new LicenseFeatureArgs
                         {
                             Feature = LicenseFeature.DeviceOptimizerShutdownAfterRepair
                         }
                    ).Available == LicenseFeatureAvailable.Available;
            }
        }

        /// <summary>
        /// Flags the feature as available or not, from the license service
        /// </summary>
        public bool RepairAfterScanFeatureEnabled
        {
            get
            {
                return LicenseService.GetFeature(
                         new LicenseFeatureArgs
                         {
                             Feature = LicenseFeature.DeviceOptimizerRepairAfterScan
                         }
                    ).Available == LicenseFeatureAvailable.Available;
            }
        }

        #region ScanPopupIsOpened
        /// <summary>
        /// Gets or sets a value indicates if the scan popups is opened
        /// </summary>
        public bool ScanPopupIsOpened
        {
            get
            {
                return _scanPopupIsOpened;
            }

            set
            {
                // Setting the same value raises no change notification.
                if (value == _scanPopupIsOpened) return;

                _scanPopupIsOpened = value;
                Update("ScanPopupIsOpened");
            }
        }
        #endregion

        #region Scores

        /// <summary>
        /// The DashboardViewModel board scores
        /// </summary>
        public object Scores
        {
            get
            {
                return _scoresControlInfos;
            }
        }

        #endregion

        #region Messages
        private void CreateScoreDiagrams()
        {
            // Order must stay Disk, Performance, Privacy so that list positions match the _scores
            // indexes and the scanner list in LoadScores. Each entry starts with "?" over "/100"
            // and not calculating.
            _scoresControlInfos = new ObservableCollection<ScoreControlInfo>
            {
                new ScoreControlInfo
                {
                    Image = "\xE010", 
                    Name = Localization.Disk, 
                    Score = ScoresDefaultValue, 
                    ScoreSubtitle = ScoresDefaultSubtitle, 
                    Column = ScoreControlInfo.Columns.Disk, 
                    Calculating = false, 
                    ScoreCalculatingTitle = Localization.ScoresCalculating,
                    AutomationID = "DiskScore"
                },
                new ScoreControlInfo
                {
                    Image = "\xE011",
                    Name = Localization.Performance, 
                    Score = ScoresDefaultValue, 
                    ScoreSubtitle = ScoresDefaultSubtitle, 
                    Column = ScoreControlInfo.Columns.Performance, 
                    Calculating = false, 
                    ScoreCalculatingTitle = Localization.ScoresCalculating,
                    AutomationID = "PerformanceScore"
                },
                new ScoreControlInfo
                {
                    Image = "\xE012", 
                    Name = Localization.Privacy, 
                    Score = ScoresDefaultValue, 
                    ScoreSubtitle = ScoresDefaultSubtitle, 
                    Column = ScoreControlInfo.Columns.Privacy, 
                    Calculating = false, 
                    ScoreCalculatingTitle = Localization.ScoresCalculating,
                    AutomationID = "PrivacyScore"
                }
            };
        }

        /// <summary>
        /// Only names registered in the container are resolved; each one has
        /// OnScannerServiceNewState attached so a finished scan refreshes the scores.
        /// </summary>
        private void InitializeScanner()
        {
            if (_scanners == null)
            {
                _scanners = new List<IScannerServiceClient>();
                foreach (var info in GlobalDefinitions.SupportedScanners)
                {
                    if (Container.IsRegistered<IScannerServiceClient>(info.Name))
                    {
                        var scanner = Container.Resolve<IScannerServiceClient>(info.Name);
                        scanner.OnNewState += OnScannerServiceNewState;
                        _scanners.Add(scanner);
                    }
                }
            }
        }

        private void SendSettingsChangedMessage()
        {
            Messenger.Default.Send(new RefreshSettingsMessage(RefreshSettingsMessageName.Scanner));
        }

        /// <summary>
        /// Worked values: 85 gives "85", -1 gives "?", and any other negative, such as -2, gives
        /// "0".
        /// </summary>
        private string ScoreToString(int score)
        {
            if (score >= 0)
            {
                return score.ToString();
            }

            //Return "?" for ScoreIsNotValid
            if (score == -1)
            {
                return "?";
            }

            return "0";
        }

        /// <summary>
        /// Reads the three scores, updates each bound entry, and on the first load may start a poll
        /// that repeats until all three are valid. Callers run it through the dispatcher, except
        /// the license handler, which calls it directly.
        /// </summary>
        private void LoadScores()
        {
            try
            {
                StatisticsGetScoresResponse response = StatisticsService.GetScores();

                // On a non-success response the previous _scores values are kept.
                if (response.Response == EResponse.Success)
                {
                    _scores[(int)ScoreControlInfo.Columns.Disk] = response.Disk;
                    _scores[(int)ScoreControlInfo.Columns.Performance] = response.Performance;
                    _scores[(int)ScoreControlInfo.Columns.Privacy] = response.Privacy;
                }

                // Built by position: Junk, Registry and Privacy pair with columns 0, 1 and 2. An
                // unregistered scanner leaves a null entry so the positions still line up.
                List<IScannerServiceClient> scanners = new List<IScannerServiceClient>();
                scanners.Add(Container.IsRegistered<IScannerServiceClient>("Junk") ? Container.Resolve<IScannerServiceClient>("Junk") : null);
                scanners.Add(Container.IsRegistered<IScannerServiceClient>("Registry") ? Container.Resolve<IScannerServiceClient>("Registry") : null);
                scanners.Add(Container.IsRegistered<IScannerServiceClient>("Privacy") ? Container.Resolve<IScannerServiceClient>("Privacy") : null);

                // Expert mode counts only when IsExpertMode answers Success.
                var expertMode = StatisticsService.IsExpertMode().Response == EResponse.Success;
                for (int i = 0; i < _scores.Count; i++)
                {
                    // While the paired scanner is working, the entry shows calculating and "?"
                    // whatever score is stored, and its subtitle is left as it was.
                    if (scanners[i] != null && scanners[i].GetStatus().Response == EResponse.Working)
                    {
                        _scoresControlInfos[i].Calculating = true;
                        _scoresControlInfos[i].Score = ScoreToString(-1);
                    }
                    else
                    {
                        // A -1 score leaves Calculating as it was, so an entry set to calculating
                        // by the poll stays that way.
                        if (_scores[i] != -1)
                        {
                            _scoresControlInfos[i].Calculating = false;
                        }

                        // update only if scores are valid or the score is still the default value
                        if ((_scores[i] != -1) ||
                             (ScoresDefaultValue.Equals(_scoresControlInfos[i].Score)))
                        {
                            // A -1 score only replaces "?": an entry showing "72" keeps "72" when
                            // a later read fails, while an entry showing "?" stays "?". A score of
                            // -2 always shows as "0".
                            _scoresControlInfos[i].Score = ScoreToString(_scores[i]);
                        }

                        _scoresControlInfos[i].ScoreSubtitle = expertMode ? ScoresExpertSubtitle : ScoresDefaultSubtitle;
                    }
                }

                if (_firstLoadScores)
                {
                    // Only reached on the first load; later loads never start a second poll from
                    // here.
                    if (_scores.Any((score) => score == -1))
                    {
                        Log.Warning(LogModule.SsuiDashboard, "The scores are not ready on UI start");

                        // The method name is passed to TaskFactory.Start as the task name.
                        var methodName = MethodBase.GetCurrentMethod().Name;
                        Action task = () =>
                            {
                                for (int i = 0; i < _scores.Count; i++)
                                {
                                    // Columns still at -1 show as calculating until the poll ends.
                                    _scoresControlInfos[i].Calculating =
                                        (_scores[i] == -1);
                                }

                                // Polls every 500 ms for as long as any score is -1. The flag is
                                // cleared before each nested LoadScores call so that call does not
                                // start another poll. A failed load resets all scores to -1, so
                                // the loop keeps going.
                                do
                                {
                                    Thread.Sleep(500); // Time in milliseconds
                                    _firstLoadScores = false;
                                    LoadScores();
                                }
                                while (_scores.Any((score) => score == -1));

                                // Runs only once all three scores are valid.
                                for (int i = 0; i < _scores.Count; i++)
                                {
                                    _scoresControlInfos[i].Calculating = false;
                                }

                                Log.Info(LogModule.SsuiDashboard, "The scores are ready!");
                            };

                        TaskFactory.Start(methodName, task, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception resets all three scores to -1, so ScoreExists turns false; the
                // bound entries are not touched here.
                Log.Error(LogModule.SsuiDashboard, "Unable to load scores: " + ex.Message);
                for (int i = 0; i < _scores.Count; i++)
                {
                    _scores[i] = -1;
                }
            }

            // After the first load, partial results raise no Scores or ScoreExists change; a
            // refresh is pushed only when all three are valid. Dispatcher.Invoke runs the refresh
            // synchronously on the dispatcher thread.
            if (_firstLoadScores || _scores.All((score) => score != -1))
            {
                Action refresh = () =>
                    {
                        Update("ScoreExists");
                        Update("Scores");
                    };

                Container.Resolve<Dispatcher>().Invoke(refresh);
                _firstLoadScores = false;
            }
        }

        /// <summary>
        /// Re-raises the license-dependent properties so bindings re-query the license service.
        /// </summary>
        private void UpdateView()
        {
            Update("RepairAfterScan");
            Update("ShutdownAfterRepair");
            Update("ShutdownAfterRepairFeatureEnabled");
            Update("RepairAfterScanFeatureEnabled");
        }

        /// <summary>
        /// Update the scores only if the model is active
        /// </summary>
        public void UpdateUIScores()
        {
            // While hidden, updates are ignored; OnShowView reloads the scores anyway.
            if (_viewCount > 0)
            {
                Log.Verbose(LogModule.SsuiDashboard, "<Dashboard> Updating scores");
                // Marshals LoadScores onto the dispatcher, so callers such as scanner state events
                // need not be on the UI thread.
                Container.Resolve<Dispatcher>().Invoke(LoadScores);
            }
        }

        private void SendScanCommand(bool forceScan)
        {
            Log.Verbose(LogModule.SsuiCommon, "SendScanCommand");
            
            MixpanelHelper.SendClickEvent(MixpanelService, "scan");
            // Resolved and discarded so the container has produced the scanning view model before
            // the start message is sent.
            Container.Resolve<object>("ScanningViewModel");
            // Tagged with the current process's session id; forceScan tells the receiver whether
            // this is a rescan.
            Messenger.Default.Send(new StartScanMessage(Process.GetCurrentProcess().SessionId, forceScan));
        }

        private bool IsOptimizationRunning()
        {
            Log.Verbose(LogModule.SsuiCommon, "IsOptimizationRunning?");
            // Resolved and discarded, as in SendScanCommand, before the query goes out.
            Container.Resolve<object>("OptimizationViewModel");

            var m = new QueryOptimizationMessage();
            Messenger.Default.Send(m);

            // Returns whatever InProgress holds on the message after Send returns; if no handler
            // sets it, its initial value is returned.
            return m.InProgress;
        }


        private void GetScanResults()
        {
            Container.Resolve<object>("ScanningViewModel");

            // Only the send runs inside the task; resolving the scanning view model happens on the
            // caller's thread first.
            Action task = () =>
                    Messenger.Default.Send(new GetScanResultsMessage{ SessionId = Process.GetCurrentProcess().SessionId });

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, task, null);
        }

        /// <summary>
        /// Update repair after scan when the view button is changed
        /// </summary>
        private void OnRefreshSettingsMessage(RefreshSettingsMessage msg)
        {
            // Scanner refreshes, including the one SetSetting sends, re-raise the four scanner
            // options.
            if (msg.Name == RefreshSettingsMessageName.Scanner)
            {
                Update("DefragAnalyzeWhenScan");
                Update("RepairAfterScan");
                Update("CreateRestorePoint");
                Update("ShutdownAfterRepair");

            }
            // A license change re-raises the gated options and, for a valid paid license, reloads
            // the scores as if first loaded so the subtitles follow expert mode.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                UpdateView();

                // Update scores after license change (e.g. expert mode available)
                if (License.ValidPaid(LicenseService.GetLicense()))
                {
                    // Forces LoadScores to push a refresh and allows the first-load poll to start
                    // again.
                    _firstLoadScores = true;
                    LoadScores();
                }
            }
        }

        private void OnUpdateScoresMessage(UpdateUIScoresMessage msg)
        {
            UpdateUIScores();
        }

        private void OnScannerServiceNewState(object sender, EResponse e)
        {
            // Only a Finished state triggers a reload; all other states are ignored.
            if (e != EResponse.Finished)
                return;
            UpdateUIScores();
        }

        /// <summary>
        /// The score entries must exist before any LoadScores call, and the scanner hookup happens
        /// once here. The SSD flag is read last and is false until then.
        /// </summary>
        protected override void OnContainerSet()
        {
            CreateScoreDiagrams();

            InitializeScanner();

            Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettingsMessage);
            Messenger.Default.Register<UpdateUIScoresMessage>(this, OnUpdateScoresMessage);

            _systemDriveIsSsd = UtilsServiceHelper.SystemDiskIsSSD(UtilsService);
        }

        // IViewModelEvents
        /// <summary>
        /// Notification for OnShowView event
        /// </summary>
        public bool OnShowView()
        {
            // Not clamped: each show must be paired with one hide for UpdateUIScores to work
            // correctly.
            _viewCount++;

            // Refresh scores
            LoadScores();

            // Also re-raises the license-gated options each time the view is shown.
            UpdateView();

            return true;
        }

        /// <summary>
        /// Notification for OnHideView event
        /// </summary>
        public void OnHideView()
        {
            // Drops below one when the view hides, which stops UpdateUIScores from reloading.
            _viewCount--;
        }
        #endregion
    }
}
