/*
 * Starts the tray application for the current user. Main first hooks exception logging, updates
 * the browser emulation setting and initializes the serializer. Without the connect-to-host
 * argument it never builds the UI: it forwards show requests as window messages to an instance
 * already running for this user, or asks the service host through SystrayStartTrigger to start
 * one, and then exits. With that argument it wires the ACP message broker, a named pipe adapter,
 * the communicator proxy, the main window and the tray icon, connects to the service host,
 * registers resource repositories and runs the Windows Forms loop, while a ReconnectBehaviour
 * reloads the main window or triggers a restart. The static fields carry the main window, the tray
 * icon, a restart flag and the result of the window search between these steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.Acp.Endpoints.NamedPipe.Monitor;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.DllHijackPrevention;
using Dalrotia.OE.Systray.Properties;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.UiCore.AcpMessageRepository;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32;
using ILauncherMainWindow = Dalrotia.OE.UiCore.ILauncherMainWindow;
using LoggerFacade = Dalrotia.OE.WinCore.LoggerFacade;
using ISignatureValidator = Dalrotia.OE.Ui.ISignatureValidator;
using RsaUiSignatureValidator = Dalrotia.OE.Ui.RsaUiSignatureValidator;
using DashboardAccessor = Dalrotia.OE.MiniGui.DashboardAccessor; // (build) the MiniGui (020) holds it, with UriLauncherFactory
using UriLauncherFactory = Dalrotia.OE.MiniGui.UriLauncherFactory;

namespace Dalrotia.OE.Systray
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Win32 imports used to find a window of another tray process by its title and to send
        /// that window a message.
        /// </summary>
        internal class NativeMethods
        {
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern int GetWindowText(IntPtr hWnd, StringBuilder strText, int maxCount);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern int GetWindowTextLength(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

            [DllImport("USER32.DLL")]
            public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

            public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam);
        }

        /// <summary>
        /// Upper bound in milliseconds for FindSystrayWindow: 10 * 1000 gives 10 seconds.
        /// </summary>
        private const int FindSystrayWindowTimeout = 10 * 1000;

        private static readonly WinCore.Lazy<ILogger> Logger = new
            WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Written by EnumTheWindows during enumeration and read by GetSystrayWindow right after
        /// EnumWindows returns; it holds Zero unless the enumeration stopped on a matching window.
        /// </summary>
        private static IntPtr foundSystrayWindow = IntPtr.Zero;
        private static SystrayIcon systrayIcon;
        private static ILauncherMainWindow mainWindow;
        /// <summary>
        /// Holds 0 or 1 and is changed only through Interlocked, so concurrent restart requests see
        /// a single winner.
        /// </summary>
        private static int restartInProgress = 0;

        /// <summary>
        /// The static constructor runs before Main, so DLL hijack prevention is in place before any
        /// code in Main runs.
        /// </summary>
        static Program()
        {
            // Passes only for version 6.2 and above: 6.1 (Windows 7) fails both tests, while 6.2
            // and 10.0 pass.
            if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1))
            {
                DllHijackPreventionHelper.PreventDllHijacking();
            }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public static void Main(string[] args)
        {
            // Both handlers are attached before anything else in Main, so startup failures as well
            // as later ones on the UI thread or other threads reach UnhandledExceptionHandler with
            // this class's logger.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;
            UpdateBrowserEmulationVersion();

            InitializeSerializer();

            // Without the connect-to-host argument this process acts only as a launcher and always
            // exits below; the UI is built only in a process started with that argument.
            if (!CommandLineArguments.ContainsConnectToHost(args))
            {
                // Another instance already exists, so show requests go to its window instead of a
                // second UI being started.
                if (IsSystrayAlreadyRunningForCurrentUser())
                {
                    if (CommandLineArguments.ContainsShowMiniGui(args))
                    {
                        // The number is sent as the message id to the running instance's window;
                        // each flag sends its own id, and both may be sent in one run.
                        SendWmCommandToMainWindow(1025);
                    }

                    if (CommandLineArguments.ContainsShowAfterInstallPage(args))
                    {
                        SendWmCommandToMainWindow(1027);
                    }
                }
                else
                {
                    // No instance runs yet, so the service host is asked to start one; Skip(1)
                    // drops the executable path and the remaining arguments are passed on.
                    TriggerRestart(Environment.GetCommandLineArgs().Skip(1));
                }

                // Exit code 1 ends every path of the launcher branch, whether a message was
                // forwarded, a start was triggered or the trigger failed.
                Environment.Exit(1);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SetMinThreadsOfThreadPool();
            CultureSetter.SetDefaultCultureDefinedInAppsettings();
            InitializeResourceManager();

            Application.AddMessageFilter(new ExitApplicationOnWmCloseMessage());

            // Ends the message loop when Windows reports that the session is ending, so
            // Application.Run returns and the reconnect behaviour below is disposed.
            SystemEvents.SessionEnding += (sender, eventArgs) => Application.Exit();

            // The broker's host is built from the current user's SID, which is an empty string if
            // every lookup in GetCurrentUserSid failed.
            AcpMessageBroker acpMessageBroker = new AcpMessageBroker(Hosts.LauncherUi(GetCurrentUserSid()));

            SynchronizedAcpRequester acpRequester = new SynchronizedAcpRequester(acpMessageBroker);

            // Set before CreateAcpAdapter starts the pipe channel and before CreateRepositories
            // registers resources, so requests for resources that are not registered yet go to
            // this behaviour.
            acpMessageBroker.ResourceNotFoundBehaviour = new QueueUnhandledRequestsBehaviour(acpMessageBroker);
            // Subscribes to /resources on the broker's own host with a handler that ignores every
            // notification.
            acpMessageBroker.CreateSubscription(
                new ResourceLocation(acpMessageBroker.HostName, "/resources"),
                new NotificationHandler<ResourceLocation>(notification => { }));

            CommunicatorClientProxy communicatorClientProxy = new CommunicatorClientProxy(new CommunicatorCallbacksClient());

            INamedPipeAdapter namedPipeAdapter = CreateAcpAdapter(acpMessageBroker);

            GlobalResourceProvider globalResourceProvider = new GlobalResourceProvider(acpMessageBroker);

            // Starts both the communicator connection and the ACP pipe connection before the
            // backend state provider, the windows and the tray icon are created.
            ConnectToServiceHost(communicatorClientProxy, namedPipeAdapter);

            BackendConnectionStateProvider backendConnectionStateProvider =
                new BackendConnectionStateProvider(communicatorClientProxy);

            ViewsRequester viewsRequester = new ViewsRequester(acpMessageBroker);

            // Stores the dispatcher of this STA thread, the same thread that later runs
            // Application.Run.
            UiThreadHelper.WindowsFormDispatcher = Dispatcher.CurrentDispatcher;

            // The static mainWindow is still null here; the window built by WindowFactory is
            // handed over later through SetMainWindow.
            EmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager =
                new EmbeddedWebBrowserWindowsManager(
                    communicatorClientProxy,
                    acpMessageBroker,
                    mainWindow);

            UriOpener uriOpener = new UriOpener(
                embeddedWebBrowserWindowsManager,
                UriLauncherFactory.Create(),
                new SystemIOWrapper(),
                new LauncherReadyInidicator());

            DashboardAccessor dashboardAccessor =
                new DashboardAccessor(communicatorClientProxy,
                    uriOpener);

            IConnectWebAccessorFactory connectWebAccessorFactory =
                CreateConnectWebAccessorFactory(acpMessageBroker, uriOpener, dashboardAccessor);

            OpenWebResourceHandler openWebResourceHandler =
                new OpenWebResourceHandler(communicatorClientProxy, connectWebAccessorFactory);

            AppEventsSender appEventsSender = new AppEventsSender(acpMessageBroker);

            SpotlightDetector spotlightDetector = new SpotlightDetector(new ServiceControllerWrapper());

            ExternalSystrayIconStatusStorage externalSystrayIconStatusStorage = new ExternalSystrayIconStatusStorage();

            ISignatureValidator signatureValidator = new RsaUiSignatureValidator(OeMixpanelEventTracker.Instance);

            // Stored in the static field as well, so OnReconnectedToServiceHost can reload it.
            mainWindow = WindowFactory.Create(communicatorClientProxy, acpMessageBroker,
                globalResourceProvider, backendConnectionStateProvider, viewsRequester, uriOpener,
                connectWebAccessorFactory, acpRequester, appEventsSender);

            embeddedWebBrowserWindowsManager.SetMainWindow(mainWindow);

            // The last argument passes whether the make-visible flag was given on the command
            // line.
            systrayIcon = new SystrayIcon(communicatorClientProxy, communicatorClientProxy,
                acpMessageBroker, mainWindow, backendConnectionStateProvider, viewsRequester,
                connectWebAccessorFactory, embeddedWebBrowserWindowsManager, appEventsSender,
                spotlightDetector, externalSystrayIconStatusStorage, signatureValidator,
                CommandLineArguments.ContainsMakeSystrayVisible(args));

            // Built with intervals of 0.5 s and 5 s; it lives exactly as long as the message loop
            // and is disposed when Application.Run returns.
            using (ReconnectBehaviour reconnectBehaviour =
                new ReconnectBehaviour(communicatorClientProxy, namedPipeAdapter, new ServiceStatusMonitor(),
                    TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(5)))
            {
                reconnectBehaviour.RestartRequired += OnApplicationRestartRequested;
                reconnectBehaviour.Reconnected += OnReconnectedToServiceHost;

                // Registered only once mainWindow exists, because the open-action handler built
                // inside CreateRepositories receives it.
                CreateRepositories(globalResourceProvider, communicatorClientProxy, acpMessageBroker, viewsRequester,
                    mainWindow, uriOpener, connectWebAccessorFactory, embeddedWebBrowserWindowsManager, externalSystrayIconStatusStorage);

                // Blocks on this thread until the application exits.
                Application.Run(systrayIcon);
            }
        }

        /// <summary>
        /// Tries three SID sources in order: the user of this process's session, the logged-on
        /// user, then the process identity. Select and FirstOrDefault are lazy, so a later source
        /// runs only when every earlier one returned null or empty. An exception from any source
        /// stops the chain, is logged as a warning and leaves the empty string.
        /// </summary>
        private static string GetCurrentUserSid()
        {
            string userSid = string.Empty;

            List<Func<string>> funcs = new List<Func<string>>
            {
                () => SessionUtils.GetUserSidBySessionId(Process.GetCurrentProcess().SessionId),
                () => SessionUtils.GetLoggedOnUserSid(),
                () => WindowsIdentity.GetCurrent().User?.Value
            };

            try
            {
                userSid = funcs.Select(option => option()).FirstOrDefault(result => !string.IsNullOrEmpty(result));
            }
            catch (Exception ex)
            {
                Logger.Value.Warn("Error getting current user sid: " + ex.Message);
            }

            // FirstOrDefault yields null when no source gives a value, so the null check keeps the
            // result from ever being null.
            return userSid ?? string.Empty;
        }

        /// <summary>
        /// Sets the pool's minimum worker threads to 50, so up to 50 pool threads are created on
        /// demand without the pool's gradual injection delay. The value becomes 50 even if the
        /// previous minimum was higher, and the completion port minimum is passed back unchanged.
        /// </summary>
        private static void SetMinThreadsOfThreadPool()
        {
            ThreadPool.GetMinThreads(out int minWorkerThreads, out int minCompletionPortThreads);
            ThreadPool.SetMinThreads(50, minCompletionPortThreads);
        }

        /// <summary>
        /// Builds one factory from the dashboard accessor and four URL handlers, all sharing the
        /// same broker and URI opener.
        /// </summary>
        private static IConnectWebAccessorFactory CreateConnectWebAccessorFactory(
            IAcpMessageBroker acpMessageBroker, IUriOpener uriOpener,
            DashboardAccessor dashboardAccessor)
        {
            return new ConnectWebAccessorFactory(
                dashboardAccessor,
                new PaymentUrlsHandler(acpMessageBroker, uriOpener),
                new LoginUrlsHandler(acpMessageBroker, uriOpener),
                new DashboardUrlsHandler(acpMessageBroker, uriOpener),
                new AfterInstallUrlsHandler(acpMessageBroker, uriOpener));
        }

        private static void InitializeSerializer()
        {
            MessageSerializer.Initialize();
            AcpMessageSerializer acpMessageSerializer = AcpMessageSerializer.Instance;
        }

        /// <summary>
        /// Only a reestablished ACP connection reloads the main window; any other reconnect leaves
        /// it as it is.
        /// </summary>
        private static void OnReconnectedToServiceHost(object sender,
            ReconnectBehaviour.ReconnectEventArgs reconnectEventArgs)
        {
            if (reconnectEventArgs.AcpConnectionReestablished)
            {
                Logger.Value.Debug("Acp connection was reestablished.");
                mainWindow.Reload();
            }
        }

        /// <summary>
        /// Keeps endpoints in a new repository and exposes it through the broker at /endpoints on
        /// the broker's host; the repository is then handed to the pipe adapter.
        /// </summary>
        private static EndpointRepository CreateEndpointRepository(IAcpMessageBroker acpMessageBroker)
        {
            EndpointRepository endpointRepository = new EndpointRepository();
            ResourceLocation resourceLocation =
                new ResourceLocation { Host = acpMessageBroker.HostName, Path = "/endpoints" };
            ResourceProvider<IEndpoint> provider =
                new ResourceProvider<IEndpoint>(endpointRepository, resourceLocation, acpMessageBroker);
            acpMessageBroker.RegisterResource(resourceLocation, provider.HandleMessage);
            return endpointRepository;
        }

        /// <summary>
        /// The channel and the adapter reference each other: the adapter is built with the channel,
        /// then assigned back to it, and only then is the channel started, so it never runs without
        /// its adapter. Each call names the channel with a fresh GUID.
        /// </summary>
        private static INamedPipeAdapter CreateAcpAdapter(IAcpMessageBroker acpMessageBroker)
        {
            DuplexNamedPipeChannel channel = new DuplexNamedPipeChannel(Guid.NewGuid().ToString(),
                CreatePipeSecurity(), null, null);
            NamedPipeAdapter adapter = new NamedPipeAdapter(channel, new HandshakeProcessor(),
                new RemoteMessageProcessor(acpMessageBroker,
                    new RemoteResourceRegistrator(acpMessageBroker), acpMessageBroker.HostName),
                CreateEndpointRepository(acpMessageBroker),
                new NamedPipeAvailabilityMonitorFactory(), acpMessageBroker.HostName, false);
            channel.NamedPipeAdapter = adapter;
            channel.Start();
            return adapter;
        }

        /// <summary>
        /// The pipe gets exactly two allow rules, ReadWrite for LocalSystem and ReadWrite for the
        /// built-in Administrators group.
        /// </summary>
        private static PipeSecurity CreatePipeSecurity()
        {
            PipeSecurity pipeSecurity = new PipeSecurity();
            pipeSecurity.AddAccessRule(new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                PipeAccessRights.ReadWrite, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                PipeAccessRights.ReadWrite, AccessControlType.Allow));
            return pipeSecurity;
        }

        /// <summary>
        /// Builds the repositories that serve the web UI's resource requests through the global
        /// resource provider. Most of them take the provider in their constructor; the elevated
        /// messages repository is registered explicitly at /elevated_messages on the broker's host.
        /// </summary>
        private static void CreateRepositories(GlobalResourceProvider globalResourceProvider,
            CommunicatorClientProxy communicatorClientProxy, IAcpMessageBroker acpMessageBroker,
            IViewsRequester viewsRequester, ILauncherMainWindow launcherMainWindow, IUriOpener uriOpener,
            IConnectWebAccessorFactory connectWebAccessorFactory,
            IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager,
            IExternalSystrayIconStatusStorage externalSystrayIconStatusStorage)
        {
            ExecutionsRepository executionsRepository = new ExecutionsRepository(globalResourceProvider,
                WindowFactory.GetOpenActionHandler(communicatorClientProxy, viewsRequester, launcherMainWindow,
                    acpMessageBroker, uriOpener, connectWebAccessorFactory, embeddedWebBrowserWindowsManager));
            RestartsRepository restartsRepository = new RestartsRepository(globalResourceProvider,
                new RestartComputerTrigger(communicatorClientProxy), UiCore.Properties.ResourcesEvreBexUiCore.restartComputerQuestion);
            SystrayIconStatusRepository systrayIconStatusRepository =
                new SystrayIconStatusRepository(globalResourceProvider, externalSystrayIconStatusStorage);
            // Registers itself under /windows-processes (processes the web UI asks the tray to start).
            new AcpMessageRepository.WindowsProcessesRepository(globalResourceProvider, new ProcessStarter(), new OE.CertificateTools.AuthenticodeVerifier());

            ResourceLocation elevatedMessagesResourceLocation =
                new ResourceLocation { Host = acpMessageBroker.HostName, Path = "/elevated_messages" };
            ElevatedMessagesRepository elevatedMessagesRepository =
                new ElevatedMessagesRepository(new AdminMessenger(new ProcessStarter(), AdminMessenger.DefaultTimeout));
            globalResourceProvider.RegisterResourceRepository(elevatedMessagesRepository,
                elevatedMessagesResourceLocation);
        }

        /// <summary>
        /// Starts the communicator connection through a one-shot timer, then connects the ACP
        /// adapter to the launcher pipe.
        /// </summary>
        private static void ConnectToServiceHost(ICommunicatorClientProxy communicatorClientProxy,
            INamedPipeAdapter namedPipeAdapter)
        {
            ServiceHostConnector serviceHostConnector =
                new ServiceHostConnector(new OneShotTimer(), communicatorClientProxy, "communicator channel");
            serviceHostConnector.ConnectToServiceHost();
            namedPipeAdapter.Connect("launcher", "Dalrotia.Launcher.AcpNamedPipe");
        }

        /// <summary>
        /// CompareExchange lets a caller proceed only when it finds the flag at 0 and sets it to 1.
        /// That caller hides the tray icon, asks the service host for a new instance with filtered
        /// arguments and ends the process with exit code 1. The finally block puts the flag back to
        /// 0.
        /// </summary>
        private static void OnApplicationRestartRequested(object sender, EventArgs eventArgs)
        {
            try
            {
                if (Interlocked.CompareExchange(ref restartInProgress, 1, 0) == 0)
                {
                    systrayIcon.NotifyIcon.Visible = false;
                    TriggerRestart(GetCommandLineParametersForRestart());
                    Environment.Exit(1);
                }
            }
            finally
            {
                Interlocked.Exchange(ref restartInProgress, 0);
            }
        }

        /// <summary>
        /// Example: the arguments "app.exe /connectToHost /showMiniGui" become just
        /// "/connectToHost", so a restart reopens neither the mini GUI nor the after-install page.
        /// </summary>
        private static IEnumerable<string> GetCommandLineParametersForRestart()
        {
            return Environment.GetCommandLineArgs()
                .Skip(1) /* Dismiss path from the first element in the commandLineArgs list */
                .Where(arg => arg != "/showAfterInstallPage" && arg != "/showMiniGui");
        }

        /// <summary>
        /// A false result, which includes a pipe IOException inside the trigger, is only logged as
        /// a warning; both callers exit afterwards in either case.
        /// </summary>
        private static void TriggerRestart(IEnumerable<string> commandLineArguments)
        {
            SystrayStartTrigger systrayStartTrigger = new SystrayStartTrigger();
            if (!systrayStartTrigger.Trigger(commandLineArguments))
            {
                Logger.Value.Warn("Failed to trigger ServiceHost to start Systray");
            }
        }

        /// <summary>
        /// Any failure here is logged as a warning and startup continues.
        /// </summary>
        private static void UpdateBrowserEmulationVersion()
        {
            try
            {
                WebBrowserControlUtilities webBrowserControlUtilities =
                    new WebBrowserControlUtilities(new RegistryAccess(), BrowserInfo.Instance);
                webBrowserControlUtilities.UpdateBrowserEmulationVersion("Dalrotia.Systray.exe");
            }
            catch (Exception e)
            {
                Logger.Value.Warn(
                    "Failed setting the latest IE version for web browser control. Error: {0}", e);
            }
        }

        /// <summary>
        /// Gets this process's id and executable path for the lookup. Another instance counts only
        /// when its id differs from this process's parent id, so an instance that itself started
        /// this process is not treated as already running.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, ControlThread = true)]
        private static bool IsSystrayAlreadyRunningForCurrentUser()
        {
            Process currentProcess = Process.GetCurrentProcess();
            string processPath = currentProcess.MainModule.FileName;

            return InstanceUtil.GetRunningProcessesForCurrentUser(currentProcess.Id, processPath)
                .Any(p => p.Id != ProcessUtils.GetOwnParentProcessId());
        }

        /// <summary>
        /// Waits up to FindSystrayWindowTimeout for the window and sends nothing if none is found;
        /// SendMessage blocks until the target window has processed the message.
        /// </summary>
        private static void SendWmCommandToMainWindow(int command)
        {
            IntPtr systrayHwnd = FindSystrayWindow(FindSystrayWindowTimeout);
            if (systrayHwnd != IntPtr.Zero)
            {
                NativeMethods.SendMessage(systrayHwnd, command, IntPtr.Zero, IntPtr.Zero);
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private static IntPtr FindSystrayWindow(int timeout)
        {
            Process currentProcess = Process.GetCurrentProcess();
            string processPath = currentProcess.MainModule.FileName;

            int processId = currentProcess.Id;
            IntPtr hWnd = IntPtr.Zero;

            int tickCount = Environment.TickCount;

            while (Environment.TickCount - tickCount < timeout)
            {
                hWnd = GetSystrayWindow(InstanceUtil.GetRunningProcessesForCurrentUser(processId, processPath)
                    .FirstOrDefault());

                if (hWnd != IntPtr.Zero)
                {
                    break;
                }

                Thread.Sleep(200);
            }

            return hWnd;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private static IntPtr GetSystrayWindow(Process process)
        {
            if (process == null)
            {
                return IntPtr.Zero;
            }

            NativeMethods.EnumWindows(EnumTheWindows, new IntPtr(process.Id));

            return foundSystrayWindow;
        }

        /// <summary>
        /// Initializes placeholders for three resource classes, each given its type, its fully
        /// qualified base name and the assembly that holds it.
        /// </summary>
        internal static void InitializeResourceManager()
        {
            ResourcePlaceholderInitializer.Initialize(
                typeof(ResourcesEvreBexSystray),
                "Dalrotia.OE.Systray.Properties.ResourcesEvreBexSystray",
                typeof(ResourcesEvreBexSystray).Assembly);

            ResourcePlaceholderInitializer.Initialize(
                typeof(UiCore.Properties.ResourcesEvreBexUiCore),
                "Dalrotia.OE.UiCore.Properties.ResourcesEvreBexUiCore",
                typeof(UiCore.Properties.ResourcesEvreBexUiCore).Assembly);

            ResourcePlaceholderInitializer.Initialize(
                typeof(Ui.Properties.ResourcesEvreBexUi),
                "Dalrotia.OE.Ui.Properties.ResourcesEvreBexUi",
                typeof(Ui.Properties.ResourcesEvreBexUi).Assembly);
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            UnhandledExceptionHandler.OnException(Logger.Value, e.Exception);
        }

        /// <summary>
        /// ExceptionObject is typed as object, because the thrown value is not guaranteed to be an
        /// Exception.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            UnhandledExceptionHandler.OnException(Logger.Value, e.ExceptionObject);
        }

        /// <summary>
        /// Returns false to stop EnumWindows at the first window of the target process whose title
        /// equals the fixed string, leaving its handle in foundSystrayWindow. Every other window
        /// resets the field to Zero and returns true, so a full pass without a match leaves Zero.
        /// </summary>
        private static bool EnumTheWindows(IntPtr windowHandle, IntPtr parameter)
        {
            // A zero return from GetWindowThreadProcessId marks a failed lookup, and such windows
            // are skipped.
            if (NativeMethods.GetWindowThreadProcessId(windowHandle, out uint processId) != 0u &&
                processId == parameter.ToInt32())
            {
                int size = NativeMethods.GetWindowTextLength(windowHandle);

                // The post-increment tests the original length and then adds one for the
                // terminating null: a 36-character title passes the test and gets a buffer of 37.
                if (size++ > 0)
                {
                    StringBuilder title = new StringBuilder(size);
                    NativeMethods.GetWindowText(windowHandle, title, size);

                    if (title.ToString().Equals("94216C27-3F23-4BD2-962C-CD9ACA8C7E9B"))
                    {
                        foundSystrayWindow = windowHandle;
                        return false;
                    }
                }
            }

            foundSystrayWindow = IntPtr.Zero;
            return true;
        }
    }

    /// <summary>
    /// Supplies a fixed tooltip made of one line, the product name.
    /// </summary>
    public class OeTooltipEntryProvider : IToolTipEntryProvider
    {
        /// <summary>
        /// Handlers are neither stored nor raised, so subscribers are never notified.
        /// </summary>
        public event EventHandler TooltipTextChanged
        {
            add { }
            remove { }
        }

        public IList<string> TooltipItemTexts
        {
            get
            {
                // Each read builds a new list, so a caller that changes it does not affect later
                // reads.
                return new List<string>
                {
                    ResourcesEvreBexSystray.ProductName
                };
            }
        }
    }
}
