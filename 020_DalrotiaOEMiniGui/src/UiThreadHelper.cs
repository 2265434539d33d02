/*
 * Routes actions onto a WPF dispatcher. By default InvokeUiThread queues work with BeginInvoke and
 * returns at once. After InitializeAndInvokeAllThreadsSynchronously it caches one dispatcher and
 * uses Invoke, so callers block until the work has run;
 * UninitializeAndInvokeAllThreadsAsynchronously restores the default. InvokeFromActiveWindow
 * builds on InvokeUiThread.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface.GUIHelpers;

namespace Dalrotia.OE.MiniGui
{
    public static class UiThreadHelper
    {
        /// <summary>
        /// Cached only in synchronous mode; when it is null, each call looks the dispatcher up
        /// again.
        /// </summary>
        private static Dispatcher dispatcher;
        public static Window UiWindow { get; set; }

        /// <summary>
        /// Opens temporarily window, forcing it to be the active one and executes the action.
        /// </summary>
        public static void InvokeFromActiveWindow(Action action)
        {
            InvokeUiThread((Action)(() =>
            {
                // A 1x1, fully transparent, borderless window kept off the taskbar, so showing it
                // changes nothing visible.
                var w = new Window
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Opacity = 0,
                    Width = 1,
                    Height = 1,
                    ShowInTaskbar = false
                };
                w.Show();

                var handle = new WindowInteropHelper(w).Handle;
                WindowUtils.ActivateWindow(handle);                
                // The window closes itself as soon as it loses activation, for example when the
                // action's own window takes focus.
                w.Deactivated += (sender, args) => w.Close();
                // Invoke returns only after the action has run.
                w.Dispatcher.Invoke(action, DispatcherPriority.Normal);
            }));
        }

        private static bool invokeAsyncronously = true;

        /// <summary>      
        /// This method is used to switch to synchronous mode for invoke UI methods.
        /// </summary>
        internal static void InitializeAndInvokeAllThreadsSynchronously()
        {   
            // The dispatcher is fixed at this point, so later calls from any thread go to it.
            dispatcher = GetCurrentDispatcher();
            invokeAsyncronously = false;
        }
        /// <summary>        
        /// This method is used to switch back to asynchronous mode for invoke UI methods (opposite of <see cref="InitializeAndInvokeAllThreadsSynchronously()"/>.
        /// </summary>
        internal static void UninitializeAndInvokeAllThreadsAsynchronously()
        {
            dispatcher = null;
            invokeAsyncronously = true;
        }

        private static Dispatcher GetCurrentDispatcher()
        {
            // Lookup order is the application's dispatcher, then UiWindow's, then the calling
            // thread's own dispatcher. Work queued on the last one runs only if that thread
            // processes its dispatcher.
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                return Application.Current.Dispatcher;
            }

            if (UiWindow != null && UiWindow.Dispatcher != null)
            {
                return UiWindow.Dispatcher;
            }

            return Dispatcher.CurrentDispatcher;
        }

        public static void InvokeUiThread(Action action)
        {
            var d = dispatcher ?? GetCurrentDispatcher();
            if (invokeAsyncronously)
            {
                d.BeginInvoke(action, DispatcherPriority.Normal);
            }
            else
            {
                // In synchronous mode the caller waits until the action has run.
                d.Invoke(action, DispatcherPriority.Normal);
            }
        }

        public static T InvokeUiThreadSynchronusly<T>(Func<T> func)
        {
            var d = dispatcher ?? GetCurrentDispatcher();
            // Always synchronous, whatever the mode; the result is cast to T.
            return ((T) d.Invoke(func, DispatcherPriority.Normal));
        }

        public static void InvokeUiThread<T, TP, TU>(Action<T, TP, TU> function, params object[] args)
        {
            var d = dispatcher ?? GetCurrentDispatcher();
            if (invokeAsyncronously)
            {
                // The args are passed on as the delegate's three arguments, in order.
                d.BeginInvoke(function, args);
            }
            else
            {
                d.Invoke(function, args);
            }
        }
    }
}
