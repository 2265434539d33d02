/*
 * Runs the selected cleaners one after another on a background task while a five-item animation, a
 * percentage title and a rotating tip keep the view busy. TracesCleanInitializeMessage supplies
 * the cleaner list, and OnShowView starts the run. StartCleanup first lets
 * CloseApplicationsViewModel report open applications, and it returns to the trace selection view
 * if the user does not confirm. Each cleaner is started through MasterCleanerService and awaited
 * through _aCleanerFinishedEvent, and its progress events feed the title.
 * _allCleanersFinishedEvent ends the tip loop, and after the cleaner loop the clean-done view is
 * shown with the same cleaner list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Microsoft.Practices.Unity;
using Math = System.Math;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class CleaningViewModel : ViewModel2, IViewModelEvents, IDisposable
    {
        #region IDisposable members

        /// <summary>
        /// Releases both wait handles; call it only once no cleanup task or tip loop still waits on
        /// them, since a disposed handle cannot be waited on.
        /// </summary>
        public void Dispose()
        {
            if (_allCleanersFinishedEvent != null)
            {
                _allCleanersFinishedEvent.Dispose();
            }

            if (_aCleanerFinishedEvent != null)
            {
                _aCleanerFinishedEvent.Dispose();
            }  
        }

        #endregion

        /// <summary>
        /// Signalled when all cleaners are done or when the view is hidden; the tip loop checks it
        /// every 3.5 seconds. As an auto-reset event, one successful wait consumes the signal.
        /// </summary>
        private readonly AutoResetEvent _allCleanersFinishedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by the clean-finished callback to release StartCleanerAndWaitFinished, which blocks
        /// the cleanup task until the current cleaner reports completion.
        /// </summary>
        private readonly AutoResetEvent _aCleanerFinishedEvent = new AutoResetEvent(false);
        private readonly Random _waitingTipRnd = new Random();
        /// <summary>
        /// Whole percentage reached by the cleaners already finished; it grows by a rounded share
        /// after each cleaner.
        /// </summary>
        private int _progressStartValue;
        /// <summary>
        /// Fraction of the whole run that one cleaner stands for, 1 divided by the cleaner count,
        /// for example 0.25 for four cleaners.
        /// </summary>
        private double _progressCleanerRange;
        /// <summary>
        /// Assigned only from TracesCleanInitializeMessage and read by StartCleanup, so the message
        /// must arrive before OnShowView.
        /// </summary>
        private List<MasterScannerScanner> _selectedCleaners;

        private const int NumberOfWaitingTips = 30;

        /// <summary>
        /// The items are built before registering, so the collection exists as soon as the instance
        /// does.
        /// </summary>
        public CleaningViewModel()
        {
            InitCleanItemInfos();
            
            Messenger.Default.Register<TracesCleanInitializeMessage>(this, HandleTracesCleanInitializeMessage);
        }

        private void HandleTracesCleanInitializeMessage(TracesCleanInitializeMessage msg)
        {
            _selectedCleaners = msg.Cleaners;
        }

        /// <summary>
        /// Detaches itself before signalling, so the subscription made for one cleaner does not
        /// outlive that cleaner's finish.
        /// </summary>
        private void MasterCleanerServiceOnCleanFinished(object sender)
        {
            MasterCleanerService.OnCleanFinished -= MasterCleanerServiceOnCleanFinished;
            _aCleanerFinishedEvent.Set();
        }

        [Dependency]
        public IMasterCleanerServiceClient MasterCleanerService { set; get; }

        [Dependency]
        public IMessageBox MessageBox { set; get; }

        public ObservableCollection<CleanItemInfo> CleanItemInfos { get; set; }

        /// <summary>
        /// Maps one cleaner's progress onto the whole run: the percentage of the cleaners already
        /// finished plus TotalProgress scaled by the per-cleaner fraction. For example, start 25,
        /// range 0.25 and TotalProgress 40 give 35, which UpdateProgress then clamps.
        /// </summary>
        private void MasterCleanerServiceOnCleanProgress(object sender, CleanerStatusResponse status)
        {
            double cleanerProgress = _progressStartValue + status.TotalProgress*_progressCleanerRange;
            UpdateProgress(Convert.ToInt32(cleanerProgress));
        }

        /// <summary>
        /// The guard keeps an existing collection and its bound items on repeated calls. The five
        /// entries are the slots that GetBestFittingCleanItemInfoIndex maps cleaners onto.
        /// </summary>
        private void InitCleanItemInfos()
        {
            if (CleanItemInfos != null)
                return;

            CleanItemInfos = new ObservableCollection<CleanItemInfo>
                             {
                                new CleanItemInfo
                                {
                                    Icon = "\uE012",
                                    InProgress = false, 
                                    IsChecked = false, 
                                    IsSelected = true,
                                    ToolTip = null
                                },
                                new CleanItemInfo
                                {
                                    Icon = "\uE013",
                                    InProgress = false, 
                                    IsChecked = false,
                                    IsSelected = true,
                                    ToolTip = null
                                },
                                new CleanItemInfo
                                {
                                    Icon = "\uE014",
                                    InProgress = false, 
                                    IsChecked = false,
                                    IsSelected = true,
                                    ToolTip = null
                                },
                                new CleanItemInfo
                                {
                                    Icon = "\uE015",
                                    InProgress = false, 
                                    IsChecked = false,
                                    IsSelected = true,
                                    ToolTip = null
                                },
                                new CleanItemInfo
                                {
                                    Icon = "\uE016",
                                    InProgress = false, 
                                    IsChecked = false,
                                    IsSelected = true,
                                    ToolTip = null
                                }
                             };
        }

        /// <summary>
        /// Clears progress and check marks before a run but leaves IsSelected as it is.
        /// </summary>
        private void ResetCleaners()
        {
            foreach (CleanItemInfo item in CleanItemInfos) {
                item.InProgress = false;
                item.IsChecked = false;
            }
        }

        /// <summary>
        /// Runs on the dispatcher and waits for it. Every slot before the given one is ticked, so
        /// slots that no cleaner maps to still end up checked. For example, two cleaners map to
        /// slots 1 and 4, and slots 2 and 3 are ticked when slot 4 starts.
        /// </summary>
        private void SetCleanerInProgress(int cleanItemInfoIndex)
        {
            Container.Resolve<Dispatcher>().Invoke(
                () =>
                {
                    for (int i = 0; i < cleanItemInfoIndex; i++)
                    {
                        CleanItemInfos[i].IsChecked = true;
                    }
                    CleanItemInfos[cleanItemInfoIndex].InProgress = true;
                });
        }

        /// <summary>
        /// With more cleaners than slots, several cleaners share one slot, which is then set in
        /// progress and finished once per cleaner.
        /// </summary>
        private void SetCleanerFinished(int cleanItemInfoIndex)
        {
            Container.Resolve<Dispatcher>().Invoke(
                () =>
                {
                    CleanItemInfos[cleanItemInfoIndex].InProgress = false;
                    CleanItemInfos[cleanItemInfoIndex].IsChecked = true;
                });
        }

        private string _title;
        private void SwitchToFinishedView()
        {
            // The named view model is resolved before the message is sent, so an instance exists
            // when TracesCleanDoneInitializeMessage goes out with the cleaner list.
            Container.Resolve<object>("CleanDoneViewModel");
            Messenger.Default.Send(new TracesCleanDoneInitializeMessage
            {
                Cleaners = _selectedCleaners
            });

            // Navigation touches the main window, so it is marshalled to the dispatcher from the
            // cleanup task.
            Container.Resolve<Dispatcher>().Invoke(() =>
            {
                var viewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                viewModel.SetContentView("CleanDone",
                                         PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left, 0.25, 1d,
                                         0.5);
            });
        }

        /// <summary>
        /// Clamps to 1..100 before formatting, so 0 shows as 1 and anything past 100 shows as 100.
        /// The title is set on the dispatcher because the callers run on the cleanup task.
        /// </summary>
        private void UpdateProgress(int value)
        {
            if (value <= 0)
            {
                value = 1;
            }
            if (value > 100)
            {
                value = 100;
            }
            Container.Resolve<Dispatcher>().Invoke(() =>
            {
                Title = string.Format(Localization.CleanupProgress, value);
            });
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                Update("Title");
            }
        }

        /// <summary>
        /// Each read draws a new number from 1 through 29 and formats it with two digits, so 7
        /// becomes WaitingTip07. A missing resource yields an empty string, so the subtitle goes
        /// blank instead of showing null.
        /// </summary>
        public string Subtitle
        {
            get
            {
                var no = _waitingTipRnd.Next(1, NumberOfWaitingTips);
                var name = "WaitingTip"+no.ToString("D2");
                var text = Localization.ResourceManager.GetString(name, Localization.Culture);
                if (string.IsNullOrEmpty(text))
                {
                    return string.Empty;
                }
                return text;
            }
        }

        /// <summary>
        /// Every 3.5 seconds without a signal, the Subtitle binding is refreshed, which makes it
        /// read a new random tip. The loop ends at the first signal of _allCleanersFinishedEvent.
        /// </summary>
        private void StartShowingWaitingTips()
        {
            TaskFactory.Start("UpdateSubtitle", () =>
                            {
                                while (!_allCleanersFinishedEvent.WaitOne(3500))
                                {
                                    Update("Subtitle");
                                }
                            }, null);
        }

        /// <summary>
        /// Runs on the calling thread up to the task start: it sets the starting title and resets
        /// the finished signal, so a signal left over from OnHideView cannot end the new tip loop
        /// at once.
        /// </summary>
        private void StartCleanup()
        {
            Title = Localization.CleanupStarting;
            Update("Subtitle");
            _allCleanersFinishedEvent.Reset();
            ResetCleaners();
            // Resolved here, before the background task starts, and handed to the message box as
            // its content.
            var closeApplications = Container.Resolve<object>("CloseApplications");
            TaskFactory.Start("StartCleanup", () =>
            {
                var closeAppsViewModel = Container.Resolve<object>("CloseApplicationsViewModel") as CloseApplicationsViewModel;
                if (closeAppsViewModel == null)
                {
                    Log.Verbose(LogModule.Default, "StartCleanup: vm=null");
                }
                else
                {
                    // Init returns the number of open applications, or -1 when the service gives
                    // no list; -1 falls into the no-apps branch.
                    var count = closeAppsViewModel.Init(_selectedCleaners);
                    if (count > 0)
                    {
                        Log.Verbose(LogModule.Default, "StartCleanup: Number of open apps: "+count);
                        bool? dialogResult = MessageBox.Show(Localization.CloseApplicationsMessage,
                                                             MessageBoxButton.OKCancel,
                                                             MessageBoxImage.Information,
                                                             closeApplications);
                        // Any result but an explicit OK, that is false or null, navigates back to
                        // trace selection and ends the task before any cleaner runs.
                        if (dialogResult != true)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(
                                () =>
                                {
                                    var viewModel =
                                        (MainWindowViewModel)
                                        Container.Resolve<object>("MainWindowViewModel");
                                    viewModel.SetContentView("SelectDigitalTraces",
                                                             PanelAnimationInfo.Animation.Slide,
                                                             PanelAnimationInfo.Direction.Left, 0.25, 1d,
                                                             0.5);
                                });
                            return;
                        }
                    }
                    else
                    {
                        Log.Verbose(LogModule.Default, "StartCleanup: No apps open");
                    }
                }
               
                StartShowingWaitingTips();
                if (_selectedCleaners.Any())
                {
                    _progressStartValue = 0;
                    // Example with three cleaners: the range is 1/3 and each cleaner adds
                    // Convert.ToInt32(33.33) = 33, so the title steps through 33, 66 and 99.
                    _progressCleanerRange = 1.0/_selectedCleaners.Count;
                    // Attached once for the whole loop and detached after it, so progress from
                    // every cleaner goes through the same handler.
                    MasterCleanerService.OnCleanProgress += MasterCleanerServiceOnCleanProgress;
                    for (int cleanerIndex = 0; cleanerIndex < _selectedCleaners.Count; cleanerIndex++)
                    {
                        int cleanItemInfoIndex = GetBestFittingCleanItemInfoIndex(cleanerIndex);

                        // Begin animate
                        SetCleanerInProgress(cleanItemInfoIndex);

                        // Cleaner synchron instead of asynchron per scanner/cleaner
                        StartCleanerAndWaitFinished(_selectedCleaners[cleanerIndex]);

                        // Finish animate
                        SetCleanerFinished(cleanItemInfoIndex);

                        _progressStartValue += Convert.ToInt32(100*_progressCleanerRange);
                        UpdateProgress(_progressStartValue);
                    }

                    MasterCleanerService.OnCleanProgress -= MasterCleanerServiceOnCleanProgress;
                    // Stops the tip loop before the view switches to the finished page.
                    _allCleanersFinishedEvent.Set();
                }
                SwitchToFinishedView();
            }, null);
        }

        /// <summary>
        /// Subscribes before StartClean, so a finish raised straight away is kept by the auto-reset
        /// event until WaitOne. The wait has no timeout and happens only on an OK answer; otherwise
        /// the next cleaner starts at once.
        /// </summary>
        private void StartCleanerAndWaitFinished(MasterScannerScanner cleaner)
        {
            _aCleanerFinishedEvent.Reset();
            MasterCleanerService.OnCleanFinished += MasterCleanerServiceOnCleanFinished;
            EResponse eResp =
                MasterCleanerService.StartClean(new MasterCleanerStartCleanArgs
                                           {
                                               SessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId,
                                               Cleaners = new List<MasterScannerScanner> { cleaner }
                                           }).Response;
            if (eResp == EResponse.OK)
            {
                _aCleanerFinishedEvent.WaitOne();
            }
        }

        /// <summary>
        /// Spreads the cleaners evenly over the slots: step is slots divided by cleaners, and the
        /// index is round((cleanerIndex+1)*step)-1. With three cleaners, step 1.67 gives slots 1, 2
        /// and 4. With ten cleaners, step 0.5 gives round(0.5)=0, so index -1, which is clamped to
        /// 0.
        /// </summary>
        private int GetBestFittingCleanItemInfoIndex(int cleanerIndex)
        {
            double step = CleanItemInfos.Count/(double) (_selectedCleaners.Count);
            var index = (int) (Math.Round((cleanerIndex + 1)*step) - 1);
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= CleanItemInfos.Count)
            {
                index = CleanItemInfos.Count - 1;
            }
            return index;
        }


        #region IViewModelEvents Members

        /// <summary>
        /// Blocks page switching for the length of the run and starts it; the cleanup itself
        /// continues on a background task, so this returns at once.
        /// </summary>
        public bool OnShowView()
        {
            var viewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
            viewModel.SwitchingPagesIsEnabled = false;
            StartCleanup();
            return true;
        }

        /// <summary>
        /// Re-enables page switching, deselects the items and signals the finished event so that
        /// the tip loop stops.
        /// </summary>
        public void OnHideView()
        {
            var viewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
            viewModel.SwitchingPagesIsEnabled = true;
            foreach (CleanItemInfo item in CleanItemInfos) {
                item.IsSelected = false;
            }
            _allCleanersFinishedEvent.Set();
        }

        #endregion
    }
}
