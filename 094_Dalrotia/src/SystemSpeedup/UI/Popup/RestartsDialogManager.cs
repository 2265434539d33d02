/*
 * Shows the popup for a boot optimization that needs several restarts, taking its mode, restart
 * counts and countdown seconds from the process command line. CreateDialog registers the dialog
 * and its view model in the container, then parses the arguments; it returns null when they are
 * wrong or no restarts remain. In countdown mode a background task updates the view model once per
 * second on the dispatcher and, at zero, closes the window and reboots. Closing by a button stops
 * the countdown and asks whether to stop the optimization: yes asks the optimizer host to run the
 * cancel command, no relaunches this process with the same arguments. The cancellation token
 * source is shared by the timer task, the close handler and Uninitialize.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.UI.Resources.Text;

namespace Dalrotia.SystemSpeedup.UI.Popup
{
    public class RestartsDialogManager
        : DialogManager
    {
        int            _numberOfRestarts;
        /// <summary>
        /// Taken from args[3]; it must be positive or no dialog is created.
        /// </summary>
        int            _restartsLeft;
        /// <summary>
        /// Set on the dispatcher just before the timer closes the window, so the close handler
        /// skips the stop-optimization question.
        /// </summary>
        bool           _closedByTimer;
        /// <summary>
        /// Replaced on each timer activation and set to null once cancelled.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Taken from args[4] and decremented by the timer task.
        /// </summary>
        int            _secondsLeft;

        /// <summary>
        /// Guards the swap of the token source in ActivateRestartTimer.
        /// </summary>
        readonly object _synchActivateRestartTimer = new object();

        public RestartsDialogManager(IUnityContainer container)
            : base(container)
        {
            PopupType = PopupDialogType.Restarts;
        }

        public override void Initialize()
        {
            ShowDialog(false, false);
        }

        public override void Uninitialize()
        {
            // Cancelling wakes the countdown loop's wait, so the task returns without rebooting.
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = null;
            }
        }

        public override PopupDialog CreateDialog()
        {
            Log.Info(LogModule.Ui, "Create Restart dialog");
            _closedByTimer = false;

            // The container-controlled lifetime keeps one instance, so ActivateRestartTimer
            // resolves this same view model by name.
            Container.RegisterType<object, RestartsWindowViewModel>(typeof(RestartsWindowViewModel).Name, new ContainerControlledLifetimeManager());

            Container.RegisterType<IShow, PopupDialog>(PopupDialogType.Restarts.ToString(), new ContainerControlledLifetimeManager(), new InjectionConstructor(PopupDialogType.Restarts));

            PopupDialog dialog      = Container.Resolve<PopupDialog>(PopupDialogType.Restarts.ToString());
            RestartsWindowViewModel vmRestarts  = Container.Resolve<RestartsWindowViewModel>(typeof(RestartsWindowViewModel).Name);

            // This runs after registration because a countdown start resolves the view model
            // registered above.
            if (!GetRestartsFromCmdLine())
            {
                return null;
            }

            vmRestarts.NumberOfRestarts  = _restartsLeft;
            // ActivateRestartTimer overwrites this when more than zero seconds were given.
            vmRestarts.SecondsLeft       = -1;    // start without timer

            dialog.Container             = Container;
            dialog.Closed               +=
                delegate
                {
                    Log.Info(LogModule.Ui, "Restart dialog is closed");
                    if (vmRestarts.ActionButtonIsPressed || vmRestarts.CloseButtonIsPressed)
                    {
                        if (_cancellationTokenSource != null)
                        {
                            _cancellationTokenSource.Cancel();
                            _cancellationTokenSource = null;
                        }

                        if (!_closedByTimer)
                        {
                            Container.RegisterType<IMessageBox, MessageBoxService>();
                            IMessageBox msgBox = Container.Resolve<IMessageBox>();
                            // The localized text holds literal backslash-n pairs, which become
                            // real line breaks; only an explicit yes stops the optimization.
                            bool? result = msgBox.Show(Localization.StopBootOptimizationQuery.Replace(@"\" + "n", Environment.NewLine), MessageBoxButton.YesNo, MessageBoxImage.Question, true);
                            if (result.HasValue && result.Value)
                            {
                                CancelUltraBootOptimization();
                            }
                            else
                            {
                                // Rebuilds arguments 1 onward with single spaces, e.g. app.exe
                                // RestartsWindowPrepare 3 2 30 restarts with
                                // "RestartsWindowPrepare 3 2 30".
                                string[] commandLine = Environment.GetCommandLineArgs();
                                string args = string.Empty;
                                if (commandLine.Count() > 1)
                                {
                                    for (int i = 1; i < commandLine.Count(); i++)
                                    {
                                        args = args + commandLine[i] + " ";
                                    }
                                }

                                ProcessLauncher.Start(commandLine[0], args.TrimEnd());
                            }
                        }
                    }

                    // Runs on every close, whichever path was taken.
                    ReleaseDialog();
                };

            return dialog;
        }

        private bool GetRestartsFromCmdLine()
        {
            // If a number fails to parse, the values read before it remain. A bad args[3] leaves
            // zero restarts and no dialog. A bad args[4] leaves zero seconds, so the timer starts
            // without a countdown.
            bool   activateRestartTimer   = true;
            _numberOfRestarts   = 0;
            _restartsLeft       = 0;
            _secondsLeft        = 0;

            string[] args = Environment.GetCommandLineArgs();
            // Needs the program path plus four values: mode, total restarts, restarts left,
            // seconds.
            if (args.Count() < 5)
            {
                Log.Error(LogModule.Popup, "Wrong RestartsWindow arguments (" + args.Count() + ")");
                return false;
            }

            try
            {
                // The countdown starts only when the host asks for it (RestartsWindowCountdown, not RestartsWindowPrepare).
                activateRestartTimer  = args[1] == "RestartsWindowCountdown";
                _numberOfRestarts     = Convert.ToInt32(args[2]);
                _restartsLeft         = Convert.ToInt32(args[3]);
                _secondsLeft          = Convert.ToInt32(args[4]);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Popup, "Invalid RestartsWindow arguments: " + e.Message);
            }

            if (_restartsLeft <= 0)
            {
                return false;
            }

            if (activateRestartTimer)
            {
                ActivateRestartTimer();
            }

            return true;
        }

        private void ActivateRestartTimer()
        {
            // Cancelling the previous source ends any earlier countdown loop before a new token is
            // issued.
            lock (_synchActivateRestartTimer)
            {
                Log.Info(LogModule.Ui, "Activate restart timer");
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                }

                _cancellationTokenSource = new CancellationTokenSource();
            }

            RestartsWindowViewModel vmRestarts = Container.Resolve<RestartsWindowViewModel>(typeof(RestartsWindowViewModel).Name);

            // With zero seconds a token is created but no countdown or reboot follows.
            if (_secondsLeft > 0)
            {
                // Invoke blocks until the UI thread has applied the values.
                Container.Resolve<Dispatcher>().Invoke(delegate
                {
                    vmRestarts.SecondsLeft   = _secondsLeft;
                    vmRestarts.Animated      = true;
                });

                TaskFactory.Start("RestartTimer", delegate
                {
                    while (_secondsLeft > 0)
                    {
                        Container.Resolve<Dispatcher>().Invoke(delegate
                        {
                            // Post-decrement shows the current value first: starting at 3 it shows
                            // 3, 2, 1, then the loop ends after about three seconds.
                            vmRestarts.SecondsLeft  = _secondsLeft--;
                        });

                        // WaitOne returns true only when the token is cancelled, which ends the
                        // task without rebooting.
                        if (_cancellationTokenSource.Token.WaitHandle.WaitOne(1000))
                        {
                            return;
                        }
                    }

                    Container.Resolve<Dispatcher>().Invoke(delegate
                    {
                        // The flag is set before CloseWindow runs so that the close handler does
                        // not ask its question.
                        _closedByTimer = true;
                        vmRestarts.CloseWindow.Execute(null);

                        Log.Verbose(LogModule.Popup, "Restarting Windows ...");
                        PowerApi.Reboot();
                    });

                }, _cancellationTokenSource.Token, null);
            }
        }

        private void CancelUltraBootOptimization()
        {
            Log.Verbose(LogModule.Popup, "Cancelling ultra boot optimization");

            OptimizerHostCommandsClient optimizerHostClient = new OptimizerHostCommandsClient();
            // When the connection fails, nothing is cancelled and nothing is logged.
            if (true == optimizerHostClient.Connect())
            {
                string popupName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.SystemSpeedup.UI.Popup.exe");
                // Passes the popup type followed by the cancel command to the same popup
                // executable.
                string args      = string.Format("{0} cancelultrabootoptimization", PopupType);
                optimizerHostClient.StartProcess("SystemSpeedupCancelUltraBootOptimization", popupName, args, 0);

                optimizerHostClient.Disconnect();
            }
        }
    }
}
