/*
 * Drives the boot optimizer analyze window. It holds the progress bar value, two progress texts, a
 * description and button visibility flags, and raises Update for each so bound controls refresh.
 * The bar moves in one of two ways, and both share the single _cancellationTokenSource field:
 * ShowProgressAnimation runs a looping indeterminate animation, and ChangeProgressSmoothly steps
 * the bar toward a target. Background loops write to the bar through the Dispatcher resolved from
 * the container. The Cancel and Stop commands call Stop on the injected boot optimizer service and
 * are enabled only while CanBeCancelled is true.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class BootOptimizerAnalyzeViewModel : ViewModel
    {
        /// <summary>
        /// Milliseconds between steps of the looping animation, so one full sweep from 0 past 100
        /// takes about two seconds.
        /// </summary>
        private const int ProgressDelay = 20;
        private bool _showProgressAnimation;
        /// <summary>
        /// Owned by whichever background loop is running. While it is non-null,
        /// ChangeProgressSmoothly only records a new target instead of starting a second loop. Each
        /// loop clears it on exit only if it still holds that loop's own source.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private float _progress;
        private string _progressText;
        private string _progressText2;
        private string _optimizationDescriptionText;
        private bool _showCancelButton;
        private bool _showStopButton;
        private bool _showWaitingAnimation;
        /// <summary>
        /// Target that the smoothing loop climbs toward; it can be raised while that loop is
        /// running.
        /// </summary>
        private float _newProgress;
        private bool _canBeCancelled;

        /// <summary>
        /// Reference to current boot optimizer service.
        /// </summary>
        [Dependency]
        public IBootOptimizerService BootOptimizer { get; set; }

        /// <summary>
        /// Reference to localization text.
        /// </summary>
        public object Texts
        {
            get
            {
                // Resolved from the container on every read rather than cached.
                return Container.Resolve<Localization>();
            }
        }

        /// <summary>
        /// Gets command which represents 'Cancel' button (on analyze window).
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                // ReSharper disable ImplicitlyCapturedClosure
                return GetCommand("CancelCommand", () =>
                                                       {
                                                           // Turning the animation off cancels the running
                                                           // animation loop before the service is told to stop.
                                                           ShowProgressAnimation = false;
                                                           BootOptimizer.Stop();
                                                       },
                                  () => CanBeCancelled);

                // ReSharper restore ImplicitlyCapturedClosure
            }
        }

        /// <summary>
        /// Gets or sets whether 'Cancel' or 'Close' button should be shown.
        /// </summary>
        public bool ShowCancelButton
        {
            get
            {
                return _showCancelButton;
            }
            set
            {
                _showCancelButton = value;
                // Cancel and Stop visibility are kept as opposites, so both notifications are
                // raised because setting one also changes the other.
                _showStopButton = !value;
                Update("ShowStopButton");
                Update("ShowCancelButton");
            }
        }

        /// <summary>
        /// Gets command which represents 'Stop' button (on analyze window).
        /// </summary>
        public ICommand StopCommand
        {
            get
            {
                // ReSharper disable ImplicitlyCapturedClosure
                return GetCommand("StopCommand",
                    () =>
                    {
                        ShowProgressAnimation = false;
                        BootOptimizer.Stop();
                        // Unlike Cancel, Stop shows the waiting animation and the stopping text
                        // after asking the service to stop.
                        ShowWaitingAnimation = true;
                        OptimizationDescriptionText = Localization.StoppingInProgress;
                    }, () => CanBeCancelled);

                // ReSharper restore ImplicitlyCapturedClosure
            }
        }

        /// <summary>
        /// Gets or sets whether 'Stop' or 'Close' button should be shown.
        /// </summary>
        public bool ShowStopButton
        {
            get
            {
                return _showStopButton;
            }
            set
            {
                _showStopButton = value;
                // Mirror of the ShowCancelButton setter: after either setter runs, the two flags
                // hold opposite values.
                _showCancelButton = !value;
                Update("ShowStopButton");
                Update("ShowCancelButton");
            }
        }

        /// <summary>
        /// Gets or sets whether to show indeterminate waiting animation before analyze process startup.
        /// </summary>
        public bool ShowWaitingAnimation
        {
            get
            {
                return _showWaitingAnimation;
            }
            set
            {
                _showWaitingAnimation = value;
                Update("ShowWaitingAnimation");
            }
        }

        /// <summary>
        /// Gets or sets value of analyze progressbar.
        /// </summary>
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

        /// <summary>
        /// Changes analyze progress with animation.
        /// </summary>
        /// <param name="value">New progress value.</param>
        public void ChangeProgressSmoothly(Single value)
        {
            var difference = value - _progress;
            // Changes smaller than 0.01 are ignored, so repeated reports of the same value start
            // nothing.
            if (Math.Abs(difference) < 0.01)
            {
                return;
            }
            _newProgress = value;
            // A loop is already running and will read the new target on its next pass.
            if (_cancellationTokenSource != null)
            {
                return;
            }
            _cancellationTokenSource = new CancellationTokenSource();
            var smoothingSource = _cancellationTokenSource;
            TaskFactory.Start("SmoothProgressing", () =>
                {
                    // Each pass waits 100 ms and adds 1 on the UI thread, and the loop ends once
                    // the bar passes the target. For example, going from 10 toward 12.5 shows 11,
                    // 12 and 13.
                    while (_progress <= _newProgress)
                    {
                        var cancelled = smoothingSource.Token.WaitHandle.WaitOne(100);
                        if (cancelled)
                        {
                            return;
                        }
                        Container.Resolve<Dispatcher>().Invoke(() =>
                            {
                                _progress++;
                                Update("Progress");
                            });
                    }
                    // Clears the shared source only if no other loop has replaced it in the
                    // meantime.
                    Interlocked.CompareExchange(ref _cancellationTokenSource, null, smoothingSource);
                }, smoothingSource.Token);
        }

        /// <summary>
        /// Gets or sets current top progress text.
        /// </summary>
        public string ProgressText
        {
            get
            {
                return _progressText;
            }
            set
            {
                // Turns each literal backslash-n pair into a real line break. The value must not
                // be null, because Replace is called on it.
                _progressText = value.Replace("\\n", "\r\n");
                Update("ProgressText");
            }
        }

        /// <summary>
        /// Gets or sets current second progress text.
        /// </summary>
        public string ProgressText2
        {
            get
            {
                return _progressText2;
            }
            set
            {
                _progressText2 = value;
                Update("ProgressText2");
            }
        }

        /// <summary>
        /// Gets or sets descriptive text above progress indicator.
        /// </summary>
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

        /// <summary>
        /// Gets or sets whether to show analyze progress animation.
        /// </summary>
        public bool ShowProgressAnimation
        {
            get
            {
                return _showProgressAnimation;
            }
            set
            {
                if (value == _showProgressAnimation)
                {
                    return;
                }
                // Turning the animation off cancels the running loop; turning it on starts a new
                // loop with its own source.
                if (_showProgressAnimation && _cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                }
                else
                {
                    _cancellationTokenSource = new CancellationTokenSource();
                    var animationSource = _cancellationTokenSource;
                    TaskFactory.Start("AnalyzeAnimation", () =>
                    {
                        while (true)
                        {
                            // Returns true once cancellation is requested, which ends the loop;
                            // otherwise the wait acts as the 20 ms step delay.
                            var cancelled = animationSource.Token.WaitHandle.WaitOne(ProgressDelay);
                            if (cancelled)
                            {
                                Interlocked.CompareExchange(ref _cancellationTokenSource, null, animationSource);
                                break;
                            }
                            // Progress is read off the UI thread and written through the
                            // dispatcher. A step from 100 gives 101, which wraps to 0, so the bar
                            // cycles.
                            var newValue = Progress + 1;
                            if (newValue > 100)
                            {
                                newValue = 0;
                            }
                            Container.Resolve<Dispatcher>().Invoke(() =>
                            {
                                Progress = newValue;
                            });
                        }
                    }, animationSource.Token);
                }
                _showProgressAnimation = value;
            }
        }

        /// <summary>
        /// Gets or sets whether 'Stop' or 'Cancel' button is enabled. 
        /// </summary>
        public bool CanBeCancelled
        {
            get
            {
                return _canBeCancelled;
            }
            set
            {
                _canBeCancelled = value;
                // Makes bound Cancel and Stop buttons re-query their enabled state.
                CancelCommand.UpdateCommand();
                StopCommand.UpdateCommand();
            }
        }

        /// <summary>
        /// Completes analyze progress bar.
        /// </summary>
        public void Complete()
        {
            // Turns the animation loop off, then fixes the bar at 100 and blocks the calling
            // thread for 300 ms.
            ShowProgressAnimation = false;
            Progress = 100;
            System.Threading.Thread.Sleep(300); //For beutifull and smooth animations
        }
    }
}
