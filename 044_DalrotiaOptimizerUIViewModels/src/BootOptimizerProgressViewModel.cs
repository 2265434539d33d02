/*
 * Drives the boot optimizer's progress page. It listens on the shared messenger for show, update
 * and stop messages and mirrors them into bindable progress, title, description and cancel state.
 * A show message in Execute mode starts the boot apply service, with handlers subscribed for
 * progress and completion. Each progress callback is sent back out as an update message, so
 * service events and outside senders reach the view through the same handlers. On finish the
 * handlers are removed, stop and finished messages go out, and a completed run moves the parent
 * view model to its next page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Common.Messaging;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class BootOptimizerProgressViewModel : ViewModel2
    {
        #region Constructor + Overrides

        #region Fields

        /// <summary>
        /// Non-null only while a smoothing task is running; ChangeProgressSmooth uses it as the
        /// flag that keeps a second task from starting.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private float _progress;
        private string _progressText;
        private string _optimizationDescriptionText;
        private bool _showStopButton;
        /// <summary>
        /// Target value for the smoothing loop; it can be raised while the loop runs, and the loop
        /// picks up the new value on its next check.
        /// </summary>
        private float _newProgress;
        private bool _canBeCancelled;
        /// <summary>
        /// Kept from the show message so the finish handler can choose the next page.
        /// </summary>
        private BootOptimizeMode _optimizerMode;
        /// <summary>
        /// Last stage reported by the service; OnProgress compares against it to tell a stage
        /// change from an ordinary progress tick.
        /// </summary>
        private BootOptimizationStage _stage;

        #endregion

        #region Commands

        public ICommand CancelOptimization
        {
            get
            {
                // The command can run only while CanBeCancelled is true; the CanBeCancelled setter
                // refreshes this command so the button's enabled state follows it.
                return GetCommand(
                    "CancelOptimizationCommand",
                    () =>
                        {
                            BootApply.Cancel();
                            OptimizationDescriptionText = Localization.StoppingInProgress;
                        },
                    () => CanBeCancelled);
            }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Handles the message that opens the progress page. Description and Progress are optional
        /// and keep their old values when null. Title is always applied and must not be null,
        /// because the ProgressText setter calls Replace on it.
        /// </summary>
        private void OnShowProgressMessage(BootOptimizerProgressShowMessage msg)
        {
            // Page switching goes through the dispatcher because the message may arrive off the UI
            // thread; the rest of the handler runs on the caller's thread.
            Container.Resolve<Dispatcher>().Invoke(
                (Action) (() =>
                    {
                        var vm = Container.Resolve<object>("BootOptimizerViewModel") as BootOptimizerViewModel;
                        vm?.SetActivePage("BootOptimizerProgress");
                    }));

            if (msg.Description != null)
            {
                OptimizationDescriptionText = msg.Description;
            }

            ProgressText = msg.Title;
            if (msg.Progress != null)
            {
                Progress = (float) msg.Progress;
            }

            // The stop button stays hidden in Prepare mode even when the message asks for cancel.
            ShowStopButton = msg.ShowCancel && msg.Mode != BootOptimizerProgressShowMessageMode.Prepare;
            CanBeCancelled = msg.CanBeCancelled;
            _optimizerMode = msg.OptimizeMode;

            // Only Execute mode starts the service; other modes just set up the page.
            if (msg.Mode == BootOptimizerProgressShowMessageMode.Execute)
            {
                StartOptimize(msg.OptimizeMode, msg.Items);
            }
        }

        /// <summary>
        /// Smooth updates animate toward the value; otherwise the bar jumps straight to it, which
        /// is what OnProgress uses for ticks within one stage.
        /// </summary>
        private void OnUpdateProgressMessage(BootOptimizerProgressUpdateMessage msg)
        {
            if (msg.Smooth)
            {
                ChangeProgressSmooth(msg.Progress);
            }
            else
            {
                Progress = msg.Progress;
            }
        }

        private void OnUpdateProgressExMessage(BootOptimizerProgressUpdateExMessage msg)
        {
            OptimizationDescriptionText = msg.Description;
            ChangeProgressSmooth(msg.Progress);
        }

        /// <summary>
        /// Resets the taskbar progress indicator and disables cancelling. A run that was not
        /// cancelled snaps the bar to 100 and then blocks the handling thread for 300 ms.
        /// </summary>
        private void OnStopProgressMessage(BootOptimizerProgressStopMessage msg)
        {
            Common.Messenger.Default.Send(new WindowProgressMessage
            {
                ProgressState = System.Windows.Shell.TaskbarItemProgressState.None,
                ProgressValue = 0
            });

            CanBeCancelled = false;

            if (!msg.Cancelled)
            {
                Progress = 100;
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Animates the bar toward progressValue in steps of 1 every 100 ms. For example, from 40
        /// toward a target of 43, the loop runs while progress is at most 43, giving 41, 42, 43 and
        /// 44 over about 400 ms. A target below the current value only updates _newProgress, and
        /// the loop exits at once, so the bar does not move down.
        /// </summary>
        private void ChangeProgressSmooth(float progressValue)
        {
            var delta = progressValue - _progress;
            // Changes smaller than 0.01 are ignored, so a repeated value does not start a task.
            if (Math.Abs(delta) < 0.01)
            {
                return;
            }

            _newProgress = progressValue;

            // A task is already stepping and will read the updated _newProgress, so no second task
            // is started.
            if (_cancellationTokenSource != null)
            {
                return;
            }

            _cancellationTokenSource = new CancellationTokenSource();

            TaskFactory.Start(
                "SmoothProgressing",
                () =>
                    {
                        while (_progress <= _newProgress)
                        {
                            // Waits 100 ms between steps and leaves early if the token is
                            // cancelled, which skips the reset below.
                            bool cancellationPending = _cancellationTokenSource.Token.WaitHandle.WaitOne(100);
                            if (cancellationPending)
                            {
                                return;
                            }

                            Container.Resolve<Dispatcher>().Invoke(
                                (Action) (() =>
                                    {
                                        // The increment runs on the dispatcher, and Update is
                                        // raised directly because the Progress setter is bypassed.
                                        _progress++;
                                        Update("Progress");
                                    }));
                        }

                        // Clearing the source lets the next call start a fresh task.
                        _cancellationTokenSource = null;
                    },
                _cancellationTokenSource.Token,
                null);
        }

        #endregion

        #region Services

        [Dependency]
        public IBootApplyServiceClient BootApply { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        #endregion

        /// <summary>
        /// Message handlers resolve the dispatcher and parent view model from Container, so they
        /// are registered only once the container has been set.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // register global messages
            Common.Messenger.Default.Register<BootOptimizerProgressShowMessage>(
                this,
                OnShowProgressMessage);
            Common.Messenger.Default.Register<BootOptimizerProgressUpdateMessage>(
                this,
                OnUpdateProgressMessage);
            Common.Messenger.Default.Register<BootOptimizerProgressUpdateExMessage>(
                this,
                OnUpdateProgressExMessage);
            Common.Messenger.Default.Register<BootOptimizerProgressStopMessage>(
                this,
                OnStopProgressMessage);
        }

        #endregion

        #region View Properties

        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        public bool ShowStopButton
        {
            get
            {
                return _showStopButton;
            }

            set
            {
                _showStopButton = value;
                Update("ShowStopButton");
            }
        }

        public float Progress
        {
            get
            {
                return _progress;
            }

            set
            {
                _progress = value;
                Update("Progress");
            }
        }

        public string ProgressText
        {
            get
            {
                return _progressText;
            }

            set
            {
                // Literal backslash-n sequences in the text become real line breaks.
                _progressText = value.Replace("\\n", "\r\n");
                Update("ProgressText");
            }
        }

        public string OptimizationDescriptionText
        {
            get
            {
                return _optimizationDescriptionText;
            }

            set
            {
                _optimizationDescriptionText = value;
                Update("OptimizationDescriptionText");
            }
        }

        public bool CanBeCancelled
        {
            get
            {
                return _canBeCancelled;
            }
            set
            {
                _canBeCancelled = value;
                // Refreshes the cancel command so its can-execute check rereads this value; no
                // property change is raised for CanBeCancelled itself.
                CancelOptimization.UpdateCommand();
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Subscribes to the service's progress and finish events before calling Optimize, and
        /// OnOptimizeFinished removes both subscriptions again. A null item list is sent as an
        /// empty list.
        /// </summary>
        private void StartOptimize(BootOptimizeMode optimizeMode, List<BootApplyOptimizeItem> items)
        {
            MixpanelHelper.SendClickEvent(MixpanelService, "boot time optimize");

            BootApply.OnProgress += OnProgress;
            BootApply.OnFinished += OnOptimizeFinished;

            BootApply.Optimize(new BootApplyOptimizeArgs
            {
                SessionId = Process.GetCurrentProcess().SessionId,
                CreateRestorePoint = CreateRestorePoint(),
                RestorePointName = GlobalFunctions.EncodeNonAsciiCharacters(Localization.OptimizationSystemRestorePointName),
                Mode = optimizeMode,
                Items = items ?? new List<BootApplyOptimizeItem>()
            });
        }

        /// <summary>
        /// Reads the BootOptimizer CreateRestorePoint setting with default "1". Only the exact
        /// string "1" turns restore point creation on, so "0", "true" or any other value turns it
        /// off.
        /// </summary>
        private bool CreateRestorePoint()
        {
            return SettingsService.GetValue(new SettingsGetArgs
            {
                Section = "BootOptimizer",
                Key = "CreateRestorePoint",
                Default = "1"
            }).Value == "1";
        }

        /// <summary>
        /// Service progress callback. On a stage change it maps the stage to a description on the
        /// dispatcher and sends an extended update, which makes OnUpdateProgressExMessage show that
        /// text and animate the bar. Within one stage it sends a plain, non-smooth update.
        /// </summary>
        private void OnProgress(BootOptimizerCommandStatusResponse args)
        {
            if (_stage != args.Stage)
            {
                _stage = args.Stage;
                Container.Resolve<Dispatcher>().Invoke(
                    (Action)(() =>
                    {
                        var description = string.Empty;
                        // Stages without a case here get an empty description.
                        switch (_stage)
                        {
                            case BootOptimizationStage.CreateRestorePoint:
                                description = Localization.TextWhileCreatingRestorePoint;
                                break;
                            case BootOptimizationStage.OptimizeStartupItems:
                                description = Localization.StartupItemsOptimizingDescription;
                                break;
                            case BootOptimizationStage.PreDefragment:
                                description = Localization.PreDefragmentDescription;
                                break;
                            case BootOptimizationStage.Defragment:
                                description = Localization.BootDefragmentingDescription;
                                break;
                        }

                        // WaitingAnimation is set only for the restore point stage; the handler in
                        // this class does not read it.
                        Common.Messenger.Default.Send(
                            new BootOptimizerProgressUpdateExMessage
                            {
                                Description = description,
                                WaitingAnimation = _stage == BootOptimizationStage.CreateRestorePoint,
                                Progress = args.Progress
                            });
                    }));
            }
            else
            {
                Common.Messenger.Default.Send(
                    new BootOptimizerProgressUpdateMessage
                    {
                        Progress = args.Progress,
                        Smooth = false
                    });
            }
        }

        /// <summary>
        /// Runs when the service reports completion. Handlers are removed first, so no later
        /// progress event updates a finished page.
        /// </summary>
        private void OnOptimizeFinished(bool optimized, bool cancelled)
        {
            BootApply.OnProgress -= OnProgress;
            BootApply.OnFinished -= OnOptimizeFinished;

            Common.Messenger.Default.Send(
                new BootOptimizerOptimizationFinishedMessage
                    {
                        Optimized = optimized,
                        Cancelled = cancelled
                    });

            MixpanelHelper.NotifyFeatureUsed(MixpanelService, FeatureUsedFeature.BootTimeOptimizer);
            // Through OnStopProgressMessage, this resets the taskbar indicator and the cancel
            // state, and sets the bar to 100 when the run was not cancelled.
            Common.Messenger.Default.Send(new BootOptimizerProgressStopMessage {Cancelled = cancelled});

            if (!cancelled)
            {
                Container.Resolve<Dispatcher>().Invoke(
                    (Action) (() =>
                        {
                            var vm = Container.Resolve<object>("BootOptimizerViewModel") as BootOptimizerViewModel;
                            // A cleanup run returns to the dashboard; any other mode goes to the
                            // page offering restarts.
                            vm?.SetActivePage(_optimizerMode == BootOptimizeMode.Cleanup ? "BootOptimizerDashboard" : "BootOptimizerRestarts");
                        }));
            }
            else
            {
                // After a cancel the page stays, its description is cleared and the bar animates
                // to 100.
                Common.Messenger.Default.Send(
                    new BootOptimizerProgressUpdateExMessage
                        {
                            Description = string.Empty,
                            WaitingAnimation = false,
                            Progress = 100
                        });
            }
        }
        #endregion
    }
}
