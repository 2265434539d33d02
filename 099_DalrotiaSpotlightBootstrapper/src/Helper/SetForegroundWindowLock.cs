/*
 * Uses LockSetForegroundWindow to block foreground changes by other processes while this process's
 * main window is in front. Start records the main window handle once and starts a 250 ms timer on
 * the UI dispatcher. Each tick hands a check to a background thread, which locks whenever that
 * window is still the foreground window. Stop halts the timer and unlocks. Repeated Start or Stop
 * calls do nothing, because of the started flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    [ExportEx(typeof(ISetForegroundWindowLock))]
    internal class SetForegroundWindowLock : ISetForegroundWindowLock
    {
        public SetForegroundWindowLock(ITaskRunner taskRunner, IProcessFactory processFactory)
        {
            _taskRunner = taskRunner;
            _processFactory = processFactory;

            _timer.Tick += (s, e) => Evaluate();
        }

        public void Start()
        {
            if (_isStarted)
            {
                return;
            }

            _isStarted = true;
            // The handle is captured once; a main window created or replaced later is not tracked.
            _currentHandle = TryGetCurrentProcessMainWindow();

            // Without a main window there is nothing to guard, so the flag is cleared and a later
            // Start can try again.
            if (_currentHandle == IntPtr.Zero)
            {
                _isStarted = false;
                return;
            }
            
            _timer.IsEnabled = true;
            _timer.Start();
        }

        public void Stop()
        {
            if (!_isStarted)
            {
                return;
            }

            _timer.Stop();
            _timer.IsEnabled = false;
            _isStarted = false;
            NativeMethods.UnlockSetForegroundWindow();
        }

        private void Evaluate()
        {
            _taskRunner.RunOnBackgroundThread(() =>
            {
                // Ticks can outpace a slow check; the compare-exchange lets only one check run at
                // a time and drops overlapping ticks.
                if (Interlocked.CompareExchange(ref _isRunning, 1, 0) != default(int))
                {
                    return;
                }

                EvaluateInternal();
                Interlocked.Exchange(ref _isRunning, 0);
            });
        }

        private void EvaluateInternal()
        {
            IntPtr foregroundWindowHandle = NativeMethods.GetForegroundWindow();

            // Locking happens only while this process's window is in front; a zero handle means no
            // window currently has the foreground.
            if (foregroundWindowHandle != _currentHandle || foregroundWindowHandle == IntPtr.Zero)
            {
                return;
            }

            NativeMethods.LockSetForegroundWindow();
        }

        private IntPtr TryGetCurrentProcessMainWindow()
        {
            try
            {
                // Any failure reading the current process yields IntPtr.Zero, the same value as a
                // process without a window.
                return _processFactory.GetCurrent().MainWindowHandle;
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        private static class NativeMethods
        {
            [DllImport(User32, SetLastError = false)]
            public static extern IntPtr GetForegroundWindow();

            private static class Flags
            {
                public const uint LSFW_LOCK = 1;
                public const uint LSFW_UNLOCK = 2;
            }

            [DllImport(User32, SetLastError = false)]
            private static extern bool LockSetForegroundWindow(UInt32 uLockCode);

            public static void LockSetForegroundWindow()
            {
                LockSetForegroundWindow(Flags.LSFW_LOCK);
            }

            public static void UnlockSetForegroundWindow()
            {
                LockSetForegroundWindow(Flags.LSFW_UNLOCK);
            }
        }

        private const string User32 = "user32.dll";

        private readonly DispatcherTimer _timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(250)
        };

        private readonly IProcessFactory _processFactory;
        private readonly ITaskRunner _taskRunner;

        private IntPtr _currentHandle;
        private int _isRunning;
        private bool _isStarted;
    }
}
