/*
 * Static helpers for the application shell: handing control to an already running UI instance,
 * checking whether other instances run in the current session, reading a machine-wide
 * hardware-acceleration switch, and asking the user before restarting or closing the app. The two
 * dialog helpers show their message box on a background task and marshal the resulting shutdown or
 * close onto the dispatcher resolved from the container.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Win32;
using Dalrotia.Optimizer.Core.Common.Library;
using Microsoft.Practices.Unity;
using System.Linq;
using Dalrotia.Optimizer.Infrastructure.Common;
using Dalrotia.Optimizer.Infrastructure.Common.Extensions;

namespace Dalrotia.Optimizer.UI.Common
{
    public static class Utilities
    {
        /// <summary>
        /// Native call used to bring the found window to the front after it has been told which
        /// page to show.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetForegroundWindow(int hWnd);

        public static bool SwitchToRunningInstance(AppStartPage page = AppStartPage.None, bool showError = false)
        {
            // The window is found by class name and localized title; a result of 0 means no window
            // was found.
            int pWnd = GlobalFunctions.FindWindowByClassAndTitleErrorHandled("Dalrotia.Optimizer.UI.Application.exe", Resources.Text.Localization.QuaneTo);
            if (pWnd == 0)
            {
                Log.Warning(LogModule.FrameworkSharedUi, "Can't find the main window handle of the running instance");

                if (showError)
                {
                    MessageBox.Show(Resources.Text.Localization.StartupAnotherUiInstanceRunningText, Resources.Text.Localization.QuaneTo, MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                return false;
            }
            else
            {
                // The requested start page travels as the message's first parameter so the running
                // instance can open it.
                GlobalFunctions.PostMessage(pWnd, 1025u, (IntPtr)(int)page, IntPtr.Zero);
                SetForegroundWindow(pWnd);
                return true;
            }
        }

        public static bool IsRunningInstanceByCurrentUser()
        {
            var instances = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension("Dalrotia.Optimizer.UI.Application.exe"));
            if (instances.Any())
            {
                // The list includes the current process itself, so this is true when every
                // matching process runs in this process's session, and also when none are found.
                return instances.All(process => Process.GetCurrentProcess().SessionId == process.SessionId);
            }

            return true;
        }

        public static bool IsHardwareAccelerationDisabled()
        {
            try
            {
                var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Optimizer\General");
                if (key != null)
                {
                    try
                    {
                        object value = key.GetValue("DisableHWAcceleration");
                        if (value != null)
                        {
                            // Only a value whose text is exactly "1" counts as disabled; any other
                            // value, a missing value or a read error gives false.
                            return value.ToString().Equals("1");
                        }
                    }
                    finally
                    {
                        // Closes the key even when reading the value throws.
                        key.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.FrameworkSharedUi, "Cannot read XXX setting from registry: " + e.Message);
            }
            return false;
        }
        

        /// <summary>
        /// When a request is received, the app should be restarted.
        /// After user confirmation, the app stops and it is restarted.  
        /// </summary>
        public static void RequestAppRestart(IUnityContainer container)
        {
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                var msgBox = container.Resolve<IMessageBox>();
                var result = msgBox.Show(Resources.Text.Localization.RestartText, new[] { Resources.Text.Localization.RestartNow, Resources.Text.Localization.RestartLater }, MessageBoxImage.Question, 1);
                // 0 is the first button, Restart Now; any other result leaves the app running.
                if (result == 0)
                {
                    var dispatcher = container.Resolve<Dispatcher>();
                    // Shutdown and restart run on the dispatcher thread because the dialog ran on
                    // a background task.
                    dispatcher.Invoke(new Action(() =>
                    {
                        var app = container.Resolve<IApplication>();
                        app.Shutdown();

                        // Starts a new process from the file of the assembly that defines the
                        // application type.
                        Process.Start(System.Reflection.Assembly.GetAssembly(app.GetType()).Location);
                    }));
                }
            });
        }

        public static void ConfirmCloseApp(IUnityContainer container)
        {
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                var msgBox = container.Resolve<IMessageBox>();
                var result = msgBox.Show(Resources.Text.Localization.MainWindowCloseWarning, new[] { Resources.Text.Localization.MainWindowCloseConfirm, Resources.Text.Localization.Cancel }, MessageBoxImage.Warning);
                if (result == 0)
                {
                    var dispatcher = container.Resolve<Dispatcher>();
                    dispatcher.Invoke(new Action(() =>
                    {
                        // Closing goes through the window registered under the name MainWindow.
                        IShow mainWindow = container.Resolve<IShow>("MainWindow");
                        mainWindow.Close();
                    }));
                }
            });
        }
    }
}
