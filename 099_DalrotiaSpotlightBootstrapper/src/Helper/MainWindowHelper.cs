/*
 * Wraps WPF main-window and taskbar actions so that each runs through the injected dispatcher and
 * acts on Application.Current.MainWindow. When there is no main window, those actions do nothing.
 * Taskbar updates read the window's TaskbarItemInfo, or create one if it has none, then apply the
 * change and attach it again. AwaitWindowsUiSubsystem retries TaskbarItemInfo creation every 200
 * ms until it succeeds or the timeout runs out, then clears the taskbar progress. Close sets
 * AppStatus before shutting the application down, and foreground-window locking is handed to the
 * injected lock.
 */
using System;
using System.Threading;
using System.Windows;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Microsoft.Windows.Shell;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    class MainWindowHelper : IMainWindowHelper
    {
        /// <summary>
        /// Pause after each failed attempt; a 1 s timeout gives about five attempts.
        /// </summary>
        private static readonly TimeSpan TaskBarItemCreationAttemptInterval = TimeSpan.FromMilliseconds(200);

        private readonly ILogger _logger;
        private readonly IStopwatch _stopwatch;
        private readonly IDispatcher _dispatcher;
        private readonly ISetForegroundWindowLock _setForegroundWindowLock;

        public MainWindowHelper(
            IStopwatch stopwatch,
            IDispatcher dispatcher,
            ISetForegroundWindowLock setForegroundWindowLock,
            ILogger<MainWindowHelper> logger
        ) {
            _stopwatch = stopwatch;
            _dispatcher = dispatcher;
            _setForegroundWindowLock = setForegroundWindowLock;
            _logger = logger;
        }

        public AppStatus AppStatus { get; private set; }

        public void Close(ExitCode exitCode)
        {
            _logger.Info("Closing application...");
            // This is set before the dispatched shutdown, so AppStatus reads Exited even while the
            // shutdown is still queued.
            AppStatus = AppStatus.Exited;
            _dispatcher.Invoke(
                () =>
                {
                    _logger.Info($"Application shutdown with exit code {exitCode}");
                    Application.Current.Shutdown((int) exitCode);
                }
            );
        }

        public void SetWindowState(WindowState windowState)
        {
            _dispatcher.Invoke(
                () =>
                {
                    if (Application.Current?.MainWindow != null)
                    {
                        Application.Current.MainWindow.WindowState = windowState;
                    }
                }
            );
        }

        public void AwaitWindowsUiSubsystem(TimeSpan timeout)
        {
            // The created instance is thrown away; this call only waits until creation stops
            // throwing, and a timeout is logged but not reported.
            TryCreateTaskbarItemInfo(out var _, timeout);
            // This runs even when the wait timed out, and UpdateTaskbarItem then tries creation
            // once more.
            SetTaskbarState(TaskbarItemProgressState.None, 0);
        }

        public void SetTaskbarState(TaskbarItemProgressState progressState, double progress)
        {
            UpdateTaskbarItem(
                taskbarItemInfo =>
                {
                    taskbarItemInfo.ProgressState = progressState;
                    // Progress is taken in percent and scaled to the 0–1 range, so 45 becomes
                    // 0.45.
                    taskbarItemInfo.ProgressValue = progress / 100;
                }
            );
        }

        public void SetState(TaskbarItemProgressState state)
        {
            UpdateTaskbarItem(taskbarItemInfo => { taskbarItemInfo.ProgressState = state; });
        }

        public bool TryCreateTaskbarItemInfo(out TaskbarItemInfo taskbarItemInfo, TimeSpan timeout)
        {
            // This counts failed attempts only, so success on the first try logs "attempt 0".
            var attempt = 0;

            _stopwatch.Restart();

            // The do-while makes at least one attempt. With TimeSpan.Zero there is exactly one
            // attempt, and a failure still sleeps 200 ms before the loop test ends it.
            do
            {
                if (TryCreateTaskbarItemInfo(out taskbarItemInfo))
                {
                    _logger.Info($"created {nameof(TaskbarItemInfo)} after {_stopwatch.Elapsed} on attempt {attempt}");

                    return true;
                }

                attempt++;
                Thread.Sleep(TaskBarItemCreationAttemptInterval);
            } while (_stopwatch.Elapsed < timeout);

            _logger.Warn($"failed to create {nameof(TaskbarItemInfo)} after {_stopwatch.Elapsed} and {attempt} attempts");

            return false;
        }

        public void LockSetForegroundWindow()
        {
            _setForegroundWindowLock.Start();
        }

        public void UnlockSetForegroundWindow()
        {
            _setForegroundWindowLock.Stop();
        }

        /// <summary>
        /// Any exception from the constructor counts as the UI not being ready yet, and the out
        /// value is null.
        /// </summary>
        protected virtual bool TryCreateTaskbarItemInfo(out TaskbarItemInfo taskbarItemInfo)
        {
            try
            {
                taskbarItemInfo = new TaskbarItemInfo();

                return true;
            }
            catch
            {
                taskbarItemInfo = null;

                return false;
            }
        }

        private void UpdateTaskbarItem(Action<TaskbarItemInfo> updateAction)
        {
            _dispatcher.Invoke(
                () =>
                {
                    // If the window has gone by the time the dispatcher runs this, the update is
                    // dropped.
                    if (Application.Current?.MainWindow == null)
                    {
                        return;
                    }

                    // Due to the double dispatching, there is a remote chance that the main window is currently
                    // closing and is no longer accessible.
                    try
                    {
                        var taskbarItemInfo = TaskbarItemInfo.GetTaskbarItemInfo(Application.Current.MainWindow);
                        // An attached instance is reused; otherwise creation gets a single attempt
                        // through the zero-timeout overload.
                        if (taskbarItemInfo == null && !TryCreateTaskbarItemInfo(out taskbarItemInfo, TimeSpan.Zero))
                        {
                            return;
                        }

                        updateAction.Invoke(taskbarItemInfo);
                        // Writing it back attaches a newly created instance to the window; for an
                        // existing one it sets the same object again.
                        TaskbarItemInfo.SetTaskbarItemInfo(Application.Current.MainWindow, taskbarItemInfo);
                    }
                    catch (Exception e)
                    {
                        // Failures are logged only and never reach the caller, so taskbar updates
                        // stay optional.
                        _logger.Warn($"Could not set task bar item information: {e.Message}");
                    }
                }
            );
        }
    }
}
