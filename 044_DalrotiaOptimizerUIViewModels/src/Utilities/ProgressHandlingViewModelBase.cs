using System;
using System.Linq;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.UI.Styles.Standard;
using Dalrotia.Optimizer.UI.Common.Messaging;
using System.Windows.Shell;

namespace Dalrotia.Optimizer.UI.ViewModels.Utilities
{
    /// <summary>
    /// Abstract base class for all scan service driven progress handling view models.
    /// </summary>
    public abstract class ProgressHandlingViewModelBase<Tmasterservice, Targs, Tstatistics> : ViewModel2, IViewModelEvents
        where Tmasterservice : IMasterService<Targs, Tstatistics>
        where Targs : MasterServiceStartArgs
    {
        #region fields

        /// <summary>
        /// Random.Next(1, 30) has an exclusive upper bound, so only tips WaitingTip01 to
        /// WaitingTip29 are ever picked.
        /// </summary>
        protected const int NumberOfWaitingTips = 30;

        private const int WaitingTipsSwitchInterval = 10000;
        protected readonly Random WaitingTipRnd = new Random();

        private CancellationTokenSource _waitingTipCancellationToken;
        private int _waitingTipActiveIndex = -1;

        private System.Threading.Tasks.Task _progressUpdateTask;
        private CancellationTokenSource _progressUpdateTaskCancellationToken;

        private double _progress;
        private bool _progressIsIndeterminate;
        private bool _cancelPossible;
        private string _statusText;
        private long _progressSize;

        #endregion

        #region constructor

        #endregion

        #region private

        protected abstract Targs GetStartArgs();

        /// <summary>
        /// This method is called when the master service has finished. This is supposed to be used to show the next page of a flow.
        /// </summary>
        protected abstract void OnFinished(bool cancelled);

        /// <summary>
        /// This method is called when a status message update was received from the master service. Use this method to update view model
        /// fields on the current view.
        /// </summary>
        protected abstract void OnProgress(Tstatistics stats);

        /// <summary>
        /// The progress window has a localized text depending on the task that is processed by the master service.
        /// </summary>
        protected abstract string GetStatusText();

        /// <summary>
        /// The localized text that is shown while the processed result size is updated.
        /// </summary>
        protected abstract string GetProgressSizeText();

        #endregion

        #region Interface

        #region commands

        public virtual ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand", () =>
                {
                    if (IsRunning())
                    {
                        Log.Verbose(LogModule.ModuleCleaner, "Cancelling optimize");
                        CancelPossible = false;
                        MasterService.Cancel();
                        StatusText = Localization.CleanerCancelling;
                    }
                });
            }
        }

        #endregion

        #region properties

        #region services

        [Dependency]
        public Tmasterservice MasterService { get; set; }

        [Dependency]
        public IMessageBox MessageBox { get; set; }

        #endregion

        #region texts

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        #endregion

        #region properties
        
        public string Text
        {
            get
            {
                //at the moment we only show the "copied x MB" text once.
                if (_waitingTipActiveIndex == 0 && ProgressSize > 0)
                {
                    _waitingTipActiveIndex = -1;
                    object value = new FileSizeConverter().Convert(ProgressSize, null, null, System.Globalization.CultureInfo.CurrentUICulture);
                    return string.Format(GetProgressSizeText(), value);
                }
                else
                {
                    // Each read of Text draws a new tip, so every Update("Text") changes the shown
                    // text.
                    _waitingTipActiveIndex = WaitingTipRnd.Next(1, NumberOfWaitingTips);
                    string key = "WaitingTip" + _waitingTipActiveIndex.ToString("D2");
                    string waitingTip = Localization.ResourceManager.GetString(key, Localization.Culture);
                    // A missing resource key yields an empty line instead of a null binding value.
                    if (string.IsNullOrEmpty(waitingTip))
                        return string.Empty;
                    else
                        return waitingTip;
                }
            }
        }

        public bool ProgressIsIndeterminate
        {
            get { return _progressIsIndeterminate; }
            set
            {
                _progressIsIndeterminate = value;
                Update("ProgressIsIndeterminate");
            }
        }

        public double Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                Update("Progress");
            }
        }

        public bool CancelPossible
        {
            get { return _cancelPossible; }
            set
            {
                _cancelPossible = value;
                Update("CancelPossible");
            }
        }

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                Update("StatusText");
            }
        }

        public long ProgressSize
        {
            get { return _progressSize; }
            set
            {
                // The size only grows. Lower or equal values are ignored, so a late or repeated
                // status cannot shrink the shown amount.
                bool first = value > _progressSize;
                // The size text is triggered once a run, by its first positive size (a run starts
                // from 0), even while the waiting tips rotate.
                bool firstSize = first && _progressSize == 0;
                if (first)
                    _progressSize = value;
                if (firstSize)
                {
                    //show the first update of the progress size, 
                    // for the rest of the scan show the waiting tips
                    _waitingTipActiveIndex = 0;
                    Update("Text");
                }
            }
        }

        public string PreviousView { get; set; }

        #endregion

        #region view events

        protected override void OnContainerSet()
        {
        }

        public virtual void OnHideView()
        {
            // Hiding the view cancels the master service as well as stopping the tips, so leaving
            // the page aborts the work.
            Cancel();

            if (_waitingTipCancellationToken != null)
                _waitingTipCancellationToken.Cancel(false);
        }

        public virtual bool OnShowView()
        {
            CancelPossible = true;
            StatusText = GetStatusText();

            // start scanning and cleaning 
            //! this call takes some time because the dialog is shown that asks for closing all browser windows first
            Start();
           
            // show a random message while scanning:
            StartShowingWaitingTips();

            return true;
        }

        #endregion

        #endregion

        private void StartProgressUpdating()
        {
            // start an endless progress updating cycle that gets the actual results from the service
            // and updates the view using events that the service sends us.
            if (_progressUpdateTask != null)
                return;

            ProgressIsIndeterminate = true;

            Log.Verbose(LogModule.ModuleCleaner, "Starting progress updating task");

            _progressUpdateTaskCancellationToken = new CancellationTokenSource();
            _progressUpdateTask = TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                bool finished = false;

                // Polls the service every 250 ms. The wait is on the token's handle so a stop
                // request ends the sleep at once.
                while (!_progressUpdateTaskCancellationToken.IsCancellationRequested)
                {
                    MasterServiceStatusResponse<Tstatistics> response = MasterService.GetStatus();

                    if (ProgressIsIndeterminate)
                        ProgressIsIndeterminate = false;

                    // Any state other than Running or Paused ends the flow; only CancelSuccess
                    // counts as cancelled.
                    if (response.Response != EResponse.Running && response.Response != EResponse.Paused)
                    {
                        Log.Verbose(LogModule.ModuleCleaner, "finished: " + response.Response);
                        HideProgressFromTaskbar();
                        OnFinished(response.Response == EResponse.CancelSuccess);
                        finished = true;
                        break;
                    }

                    OnProgress(response.Statistics);

                    _progressUpdateTaskCancellationToken.Token.WaitHandle.WaitOne((int)(250));
                }

                _progressUpdateTask = null;
                // A loop stopped by the token did not see a final state, so it reports a cancelled
                // finish; OnFinished therefore runs exactly once per loop.
                if (!finished)
                {
                    HideProgressFromTaskbar();
                    OnFinished(true);
                }
            }).ContinueWith(onFinish =>
            {
                // Resets the size after the loop ends so the next run can show its size text
                // again.
                _progressSize = 0;
            });
        }

        private void StopProgressUpdating()
        {
            if (_progressUpdateTask == null)
                return;

            Log.Verbose(LogModule.ModuleCleaner, "Stopping progress updating task");
            if (_progressUpdateTaskCancellationToken != null)
                _progressUpdateTaskCancellationToken.Cancel();
        }

        private void StartShowingWaitingTips()
        {
            _waitingTipActiveIndex = -1;
            Update("Text");
            _waitingTipCancellationToken = new CancellationTokenSource();
            TaskFactory.Start("UpdateText", () =>
            {
                // The tip changes every 10 seconds until the view is hidden. A cancel during the
                // wait skips the final update.
                while (!_waitingTipCancellationToken.IsCancellationRequested)
                {
                    _waitingTipCancellationToken.Token.WaitHandle.WaitOne(WaitingTipsSwitchInterval);
                    if (_waitingTipCancellationToken.IsCancellationRequested)
                        break;
                    Update("Text");
                }
                if (_waitingTipCancellationToken != null)
                    _waitingTipCancellationToken.Dispose();
            }, _waitingTipCancellationToken.Token).ContinueWith(onFinish =>
            {
                _waitingTipActiveIndex = -1;
            });
        }

        #endregion
        #region protected

        protected void Start()
        {
            Log.Verbose(LogModule.ModuleCleaner, "Received start message");

            // A second start while the service runs is ignored, so showing the view twice does not
            // restart the work.
            if (IsRunning())
            {
                Log.Verbose(LogModule.ModuleCleaner, "already running, ignoring message");
                return;
            }

            // Resolved here on the calling thread, before the background task that hands it to the
            // message box.
            object dialog = Container.Resolve<object>("CloseBrowsersDialog");

            TaskFactory.Start("StartAction", () =>
            {
                // Only cleaner services ask the user to close browsers first; scanners start
                // directly.
                if (MasterService is IMasterCleanerServiceClient)
                {
                    // the following part shows the "close browsers" dialog and prevents the optimize if the user cancels or if an error occurs
                    CloseBrowsersDialogViewModel dialogVm = Container.Resolve<object>("CloseBrowsersDialogViewModel") as CloseBrowsersDialogViewModel;
                    if (dialogVm != null && dialogVm.CanShowDialog())
                    {
                        bool? result = MessageBox.Show(this, Localization.CloseBrowsersDialogMessage, MessageBoxButton.YesNo, MessageBoxImage.None,
                            MessageBoxResult.No, MessageBoxOptions.None, dialog, false);

                        // A No answer or a closed dialog aborts the start and returns to
                        // PreviousView when one is set.
                        if (!result.GetValueOrDefault(false) ||
                            !result.HasValue)
                        {
                            if (PreviousView != null)
                            {
                                MainWindowViewModel mainWindowVm = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
                                mainWindowVm.SetContentView(PreviousView, PanelAnimationInfo.Animation.None,
                                    PanelAnimationInfo.Direction.None, 0.5, 0 , 0.5, false);
                            }
                            return;
                        }
                    }
                }

                MasterService.Start(GetStartArgs());
                // Progress and the polling loop are reset on the dispatcher thread after the
                // service has been started.
                Container.Resolve<Dispatcher>().Invoke((Action)(() =>
                {
                    Progress = 0;
                    _progressSize = 0;
                    StartProgressUpdating();
                }));
            });
        }

        protected void Cancel()
        {
            MasterService.Cancel();
            StopProgressUpdating();
        }

        protected bool IsRunning()
        {
            // Running and Paused both count as active, matching the polling loop.
            EResponse state = MasterService.GetStatus().Response;
            return (state == EResponse.Running || state == EResponse.Paused);
        }

        private void HideProgressFromTaskbar()
        {
            Messenger.Default.Send(
                new WindowProgressMessage()
                {
                    ProgressState = TaskbarItemProgressState.None,
                    ProgressValue = 0.0
                });
        }


        #endregion
    }
}
