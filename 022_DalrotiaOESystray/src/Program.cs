namespace Dalrotia.OE.Systray
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    /// <summary>
    /// The main program for the Systray application.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Upper bound in milliseconds for polling the running instance's window; with the 200 ms
        /// pause per attempt this allows about 50 attempts before giving up.
        /// </summary>
        private const int FindSystrayWindowTimeout = 10000;

        /// <summary>
        /// These values are sent as the message number itself through SendMessage, not as a
        /// WM_COMMAND identifier, so the running window must handle exactly 1025 and 1027.
        /// </summary>
        private const int WmCommandShowMiniGui = 1025;

        private const int WmCommandShowAfterInstallPage = 1027;
        
        private static readonly WinCore.Lazy<ILogger> Logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private static IntPtr foundSystrayWindow = IntPtr.Zero;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        [STAThread, SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public static void Main(string[] args)
        {
            // Handlers are attached before anything else so that failures during instance
            // detection or pipe requests are also routed to the logger.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;

            // Without the connect-to-host argument this process only acts as a launcher: it either
            // forwards requests to the running instance or asks the service host to start one, and
            // then always exits.
            if (!CommandLineArguments.ContainsConnectToHost(args))
            {
                if (IsSystrayAlreadyRunningForCurrentUser())
                {
                    if (CommandLineArguments.ContainsShowMiniGui(args))
                    {
                        // Both requests may be present; they are sent one after the other, each
                        // with its own window search of up to the full timeout.
                        SendWmCommandToMainWindow(WmCommandShowMiniGui);
                    }

                    if (CommandLineArguments.ContainsShowAfterInstallPage(args))
                    {
                        SendWmCommandToMainWindow(WmCommandShowAfterInstallPage);
                    }
                }
                else
                {
                    Logger.Value.Debug("Trigger ServiceHost to start Systray");

                    // The service host starts the real instance, so the current arguments are
                    // passed on and the new process receives them plus the connect-to-host switch.
                    var systrayRestartTrigger = new SystrayRestartTrigger();
                    if (!systrayRestartTrigger.Trigger(SystrayRestartTrigger.PassCurrentCommandLineArgumentsMode.Pass))
                    {
                        Logger.Value.Warn("Failed to trigger ServiceHost to start Systray");
                    }
                }
                
                // Exit code 1 is used on every launcher path, including when forwarding or
                // triggering succeeded.
                Environment.Exit(1);
            }

            Logger.Value.Debug("Systray started");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Culture is set before the resource manager is initialized and before any window is
            // created, so resource lookups use the configured culture.
            CultureSetter.SetDefaultCultureDefinedInAppsettings();
            InitializeResourceManager();

            // The message filter is registered before the tray icon is built so that it is in
            // place for the whole message loop.
            Application.AddMessageFilter(new ExitApplicationOnWmCloseMessage());
            var systray = new SystrayIcon(CommandLineArguments.ContainsMakeSystrayVisible(args));
            Application.Run(systray);
        }

        /// <summary>
        /// Determines whether the Systray is already running for the current user.
        /// </summary>
        /// <returns><c>True</c> if an instance of this Systray process is already running for the current user.</returns>
        [SecurityPermission(SecurityAction.Demand, ControlThread = true)]
        private static bool IsSystrayAlreadyRunningForCurrentUser()
        {
            var currentProcess = Process.GetCurrentProcess();
            string processExecutablePath = currentProcess.MainModule.FileName;
            int currentProcessId = currentProcess.Id;
            // The list excludes this process, but may still include the process that launched it.
            var processes = InstanceUtil.GetRunningProcessesForCurrentUser(currentProcessId, processExecutablePath);

            // The parent process is not treated as an instance that is already running, so it is excluded.
            return processes.Any(p => p.Id != ProcessUtils.GetOwnParentProcessId());
        }

        /// <summary>
        /// Sends the WM_COMMAND command to the SystrayWindow.
        /// </summary>
        /// <param name="command">The command.</param>
        private static void SendWmCommandToMainWindow(int command)
        {
            // This can block the launcher for up to FindSystrayWindowTimeout while the running
            // instance creates its window.
            IntPtr systrayWindow = FindSystrayWindow(FindSystrayWindowTimeout);

            if (systrayWindow != IntPtr.Zero)
            {
                NativeMethods.SendMessage(systrayWindow, command, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Finds the SystrayWindow.
        /// </summary>
        /// <param name="timeout">The timeout in milliseconds.</param>
        /// <returns>The handle of the SystrayWindow. If the window is not found the function returns IntPtr.Zero.</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private static IntPtr FindSystrayWindow(int timeout)
        {
            var currentProcess = Process.GetCurrentProcess();
            string processExecutablePath = currentProcess.MainModule.FileName;
            int currentProcessId = currentProcess.Id;
            IntPtr systrayWindow = IntPtr.Zero;

            int time = Environment.TickCount;

            // The difference of two TickCount values stays correct when the counter wraps, because
            // the subtraction wraps as well.
            while (Environment.TickCount - time < timeout)
            {
                var processes = InstanceUtil.GetRunningProcessesForCurrentUser(currentProcessId, processExecutablePath);

                // Only the first matching process is inspected; if it has no matching window yet,
                // the next attempt queries the process list again.
                var process = processes.FirstOrDefault();

                systrayWindow = GetSystrayWindow(process);

                if (systrayWindow != IntPtr.Zero)
                {
                    break;
                }

                // A short pause between attempts keeps the loop from spinning while the other
                // instance starts.
                Thread.Sleep(200);
            }

            return systrayWindow;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private static IntPtr GetSystrayWindow(Process process)
        {
            if (process == null)
            {
                return IntPtr.Zero;
            }

            // The process id travels through the lParam of EnumWindows; the callback stores its
            // result in the static foundSystrayWindow.
            NativeMethods.EnumWindows(EnumTheWindows, new IntPtr(process.Id));
            return foundSystrayWindow;
        }

        internal static void InitializeResourceManager()
        {
            ResourcePlaceholderInitializer.Initialize(
               typeof(Properties.ResourcesEvreBexSystray),
               "Dalrotia.OE.Systray.Properties.ResourcesEvreBexSystray",
               typeof(Properties.ResourcesEvreBexSystray).Assembly);
        }

        /// <summary>
        /// Called when an uncaught application exception is thrown.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ThreadExceptionEventArgs"/> instance containing the event data.</param>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            UnhandledExceptionHandler.OnException(Logger.Value, e.Exception);
        }

        /// <summary>
        /// Called when unhandled exception occurred.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="UnhandledExceptionEventArgs"/> instance containing the event data.</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            UnhandledExceptionHandler.OnException(Logger.Value, e.ExceptionObject);
        }

        /// <summary>
        /// A windows enumerator.
        /// </summary>
        /// <param name="windowHandle">The window handle.</param>
        /// <param name="parameter">The parameter containing the prosess id.</param>
        /// <returns>Returns false if we have found the window.</returns>
        private static bool EnumTheWindows(IntPtr windowHandle, IntPtr parameter)
        {
            // This holds the owning process id, not a window procedure.
            uint wndProc;

            if (NativeMethods.GetWindowThreadProcessId(windowHandle, out wndProc) != 0 && wndProc == parameter.ToInt32())
            {
                int size = NativeMethods.GetWindowTextLength(windowHandle);

                // The post-increment makes room for the terminating null: a 36-character title
                // gives a buffer of 37.
                if (size++ > 0)
                {
                    var sb = new StringBuilder(size);

                    NativeMethods.GetWindowText(windowHandle, sb, size);

                    // This is neccessary to compare it to the systray title.
                    if (sb.ToString().Equals("94216C27-3F23-4BD2-962C-CD9ACA8C7E9B"))
                    {
                        foundSystrayWindow = windowHandle;
                        // Returning false stops EnumWindows, so foundSystrayWindow keeps this
                        // handle.
                        return false;
                    }
                }
            }

            // Every non-matching window resets the result, so only a match ends the enumeration
            // with a non-zero handle.
            foundSystrayWindow = IntPtr.Zero;
            return true;
        }

        internal class NativeMethods
        {
            public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

            [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Unicode)]
            public static extern int GetWindowText(IntPtr hWnd, StringBuilder strText, int maxCount);

            [DllImport("user32.dll", EntryPoint = "GetWindowTextLength", CharSet = CharSet.Unicode)]
            public static extern int GetWindowTextLength(IntPtr hWnd);

            [DllImport("user32.dll", EntryPoint = "EnumWindows")]
            public static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

            [DllImport("USER32.DLL", EntryPoint = "GetWindowThreadProcessId")]
            public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

            [DllImport("user32.dll", SetLastError = true, EntryPoint = "SendMessage")]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam);
        }
    }
}
