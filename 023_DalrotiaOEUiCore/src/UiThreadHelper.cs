// The UI-thread helper of the tray's UI core (first commit lacks it; MiniGui (020) has an older WPF copy).
using System;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Dalrotia.OE.UiCore
{
    /// <summary>Sends actions to the tray's UI thread: the dispatcher the tray sets at start, else the calling thread's.</summary>
    public static class UiThreadHelper
    {
        public static Dispatcher WindowsFormDispatcher { get; set; }

        private static Dispatcher Dispatcher => WindowsFormDispatcher ?? Dispatcher.CurrentDispatcher;

        public static void InvokeUiThread(Action action)
        {
            Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }

        /// <summary>Blocks until the function has run on the UI thread.</summary>
        public static T InvokeUiThreadSynchronusly<T>(Func<T> func)
        {
            return (T)Dispatcher.Invoke(func, DispatcherPriority.Normal);
        }

        public static void InvokeUiThread<T, TP, TU>(Action<T, TP, TU> function, params object[] args)
        {
            Dispatcher.BeginInvoke(function, args);
        }

        /// <summary>
        /// Runs the action from a tiny invisible window that takes the focus, so that what the action opens comes to the
        /// front; the window closes itself once it loses the focus.
        /// </summary>
        public static void InvokeFromActiveWindow(Action action)
        {
            InvokeUiThread(() =>
            {
                var window = new Form { FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, Opacity = 0, Width = 1, Height = 1 };
                window.Show();
                window.Activate();
                window.Deactivate += (sender, args) => window.Close();
                action();
            });
        }
    }
}
