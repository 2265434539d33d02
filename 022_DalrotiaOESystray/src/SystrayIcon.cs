/*
 * Hosts a hidden Windows Forms window that owns the tray icon and ties it to a backend reached
 * through a communicator proxy. The constructor wires everything before the form loads. It
 * registers message types, hooks the proxy events, starts connecting, builds the mini GUI, the
 * notification handlers and the menu and tooltip providers, and starts a timer that retries the
 * connection every five seconds while the watched Windows service runs. OnLoad then shows the icon
 * and starts session tracking. Once connected, the class subscribes to commands and handles them
 * on the UI thread. Status and session events redraw the icon, hide the mini GUI or restart the
 * whole process.
 */
#define LOG_INIT

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.MiniGui;
using Dalrotia.OE.Systray.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.GuiHelpers;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.GUIHelpers;
using Dalrotia.OE.WinCore.Utility;
using AvTooltipEntryProvider = Dalrotia.OE.Systray.AvTooltipEntryProvider;
using Message = Dalrotia.OE.WinCore.Interface.Message;
using UmbrellaStatus = Dalrotia.OE.MiniGui.UmbrellaStatus;
using WpfWindowFactory = Dalrotia.OE.MiniGui.WpfWindowFactory;

namespace Dalrotia.OE.Systray
{
    using EventArgs = System.EventArgs;

    /// <summary>
    /// The form is kept invisible and out of the taskbar by OnLoad. It supplies the window handle
    /// the session monitor is built on, and the FormClosing event that drives the logoff
    /// bookkeeping in OnSystrayClosed.
    /// </summary>
    public class SystrayIcon : Form
    {
        /// <summary>
        /// P/Invoke into user32, used here only to read the system's small-icon size when picking
        /// the tray image.
        /// </summary>
        internal class NativeMethods
        {
            /// <summary>
            /// These are the standard Windows metric indexes for small-icon width and height.
            /// </summary>
            internal const int SM_CXSMICON = 49;
            internal const int SM_CYSMICON = 50;
            [DllImport("user32.dll", SetLastError = true)]
            public static extern int GetSystemMetrics(int index);
        }

        /// <summary>
        /// Every request, subscription and response in this class goes through this proxy. Most
        /// senders check IsConnectedToCommunicator first, so nothing is dispatched while
        /// disconnected.
        /// </summary>
        private readonly ICommunicatorClientProxy communicatorClientProxy;
        private readonly OnlineEssentialsStatusMonitor onlineEssentialsStatusMonitor;
        /// <summary>
        /// Ticks on a thread-pool thread, first after half a second and then every five seconds. It
        /// runs until a session logoff or Dispose stops it.
        /// </summary>
        private readonly System.Threading.Timer communicatorProxyConnectTimer;
        private readonly InternetConnectionMonitor internetConnectionMonitor;
        private readonly IProcessStarter processStarter;
        private readonly IOpenActionHandler openActionHandler;
        /// <summary>
        /// Resolved on first use rather than when the instance is constructed.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Driven by its own periodic timer and started at the end of the constructor.
        /// </summary>
        private readonly ResourceFootprintReducer resourceFootprintReducer = new ResourceFootprintReducer(new PeriodicTimer());
        /// <summary>
        /// Only the first constructor assigns this. An instance built directly through the
        /// four-argument constructor keeps false and skips SetTaskbarVisibility.
        /// </summary>
        private readonly bool makeAlwaysVisibleInTaskbar;
        /// <summary>
        /// Assigned in the constructor. The NotifyIcon property also creates it on demand if it is
        /// still null.
        /// </summary>
        private NotifyIcon notifyIcon;
        private ContextMenus contextMenus;
        private NotificationWindow notificationWindow;
        private IMiniGuiWindow miniGUi;
        private NotificationMessageHandler notificationMessageHandler;
        /// <summary>
        /// Cached copy of the mini GUI's aggregated status, refreshed on every
        /// UmbrellaStatusChanged. Until the first change it keeps its default value, and
        /// GetCurrentIcon shows the closed umbrella only when this equals Healthy.
        /// </summary>
        private UmbrellaStatus umbrellaStatus;
        private ISessionMonitor sessionMonitor;
        private IList<IContextMenuEntryProvider> contextMenuEntryProviders;
        private IList<IToolTipEntryProvider> tooltipEntryProviders;
        /// <summary>
        /// True between the menu's Opened and Closed events. It stops a right-click on an open menu
        /// from rebuilding the items under the user.
        /// </summary>
        private bool contextMenuIsShown;
        /// <summary>
        /// Set at the end of Dispose and read by the timer callback on another thread to skip
        /// reconnects after disposal.
        /// </summary>
        private bool disposed;
        private EventTrackerSwitchMessageReceiver eventTrackerMessageReceiver;
        /// <summary>
        /// Auto-reset event that the device-ID reply sets and the connect handler waits on. A reply
        /// that arrives before the wait starts keeps it signalled, and each signal releases exactly
        /// one wait.
        /// </summary>
        private AutoResetEvent deviceIdTypeIsRecieved = new AutoResetEvent(false);
        /// <summary>
        /// Set when the after-install page is requested while disconnected. The next connection
        /// consumes it and clears it, so several early requests still open the page once.
        /// </summary>
        private bool showAfterInstallPageWhenConnectedToCommunicator = false;
        /// <summary>
        /// Becomes true when the service reaches Running and false when it reaches Stopped. A later
        /// console or remote session connect with it true restarts this process.
        /// </summary>
        private bool serviceHostWasRestarted = false;

        /// <summary>
        /// Passing nulls makes the main constructor build every default implementation. The taskbar
        /// flag is assigned after that constructor has fully run, and before OnLoad reads it.
        /// </summary>
        internal SystrayIcon(bool makeAlwaysVisibleInTaskbar = true)
            : this(null, null, null, null)
        {
            this.makeAlwaysVisibleInTaskbar = makeAlwaysVisibleInTaskbar;
        }

        /// <summary>
        /// Any null argument is replaced with a default implementation, so each of the four can be
        /// injected. Message types are registered and MessageReceived and ConnectedToCommunicator
        /// are hooked before ConnectToCommunicator is called. The mini GUI must exist before
        /// anything reads its ServicesStatus or UriHandler.
        /// </summary>
        internal SystrayIcon(IServiceStatusMonitor serviceStatusMonitor, ICommunicatorClientProxy communicatorClientProxy, IMiniGuiWindow miniGui, IProcessStarter processStarter)
        {
            this.processStarter = processStarter ?? new ProcessStarter();
            FormClosing += new FormClosingEventHandler(SystrayIcon_FormClosing);

            this.communicatorClientProxy = communicatorClientProxy ?? new CommunicatorClientProxy();
            this.communicatorClientProxy.MessageReceived += CommunicatorProxy_MessageReceived;
            this.communicatorClientProxy.ConnectedToCommunicator += this.CommunicatorProxy_ConnectedToCommunicator;
            // Registers message descriptors with the serializer before any connection. The
            // handlers below cast incoming messages to typed Message<T> and silently ignore any
            // that do not cast.
            RegisterMessages();

            // The default mini GUI is built on the same proxy instance, so it shares this
            // process's backend connection.
            miniGUi = miniGui ?? WpfWindowFactory.Create(this.communicatorClientProxy, WpfWindowFactory.WpfWindow.OnlineEssentialsWigetsWindow) as IMiniGuiWindow;

            // First connection attempt. If it fails or the service is not running yet, the timer
            // created below keeps retrying.
            this.communicatorClientProxy.ConnectToCommunicator();

            internetConnectionMonitor = new InternetConnectionMonitor();
            internetConnectionMonitor.InitializeAsync();

            if (serviceStatusMonitor == null)
            {
                serviceStatusMonitor = new ServiceStatusMonitor();
            }

            // These status changes drive the restart logic. The same monitor is handed to
            // OnlineEssentialsStatusMonitor, through which the timer callback reads the service
            // status.
            serviceStatusMonitor.StatusChanged += OnServiceStatusMonitorStatusChanged;
            onlineEssentialsStatusMonitor = new OnlineEssentialsStatusMonitor(serviceStatusMonitor, this.communicatorClientProxy);

            // Half a second until the first tick, then five seconds between ticks. The conditions
            // for an actual reconnect are in the callback.
            communicatorProxyConnectTimer = new System.Threading.Timer(CommunicatorProxyConnect_TimerCallback, null, TimeSpan.FromSeconds(.5), TimeSpan.FromSeconds(5));

            // Umbrella changes redraw the tray icon, per-service changes may raise a notification,
            // and activating the mini GUI hides whatever notification is showing.
            miniGUi.ServicesStatus.UmbrellaStatusChanged += OnUmbrellaStatusChanged;
            miniGUi.ServicesStatus.ServiceStatusChangedExtended += OnServiceStatusChangedExtended;
            miniGUi.Activated += OnMiniGUiActivated;

            if (notifyIcon == null)
            {
                // CreateNotifyIcon also builds the context menu, through the ContextMenus
                // property.
                notifyIcon = CreateNotifyIcon();
            }

            // The window's ShowMiniGui and ShowAfterInstallPage events reuse the same paths as the
            // command-line switches below.
            notificationWindow = new NotificationWindow();
            notificationWindow.ShowMiniGui += OnShowMiniGui;
            notificationWindow.ShowAfterInstallPage += (s, a) => { QueueOpeningAfterInstallPage(); };
            // Must be created before InializeContextMenuProviders, which hands it to the antivirus
            // menu provider.
            openActionHandler = new OpenActionHandler(new OpenActionExecutorProvider(miniGUi.UriHandler));


            var miniGuiAccessor = new MiniGuiAccessor(miniGUi);
            var notificationChecker = new ShowNotificationMessageHandlerChecker(this.communicatorClientProxy);
            // Shared by the service-status, activation and NOTIF.MESSAGE paths. Dispose releases
            // it and clears the field.
            notificationMessageHandler = new NotificationMessageHandler(
                miniGuiAccessor,
                miniGUi.UriHandler,
                new ServiceStatusHtmlMessageFactory(SystemIOWrapper.Instance),
                notificationChecker);

            // The process's own arguments decide whether the mini GUI opens at startup.
            if (CommandLineArguments.ContainsShowMiniGui(Environment.GetCommandLineArgs()))
            {
                ShowMiniGui();
            }

            if (CommandLineArguments.ContainsShowAfterInstallPage(Environment.GetCommandLineArgs()))
            {
                // Queued rather than opened, because opening needs a backend connection that may
                // not exist yet at this point.
                QueueOpeningAfterInstallPage();
            }

            // Providers are registered before the first tooltip is built, so the initial text
            // already contains their lines.
            this.InializeContextMenuProviders();
            this.InitializeTooltipProviders();
            this.CreateAndSetToolTipText();

            this.resourceFootprintReducer.Start();

            // Constructed on the shared proxy after everything else is wired.
            eventTrackerMessageReceiver = new EventTrackerSwitchMessageReceiver(this.communicatorClientProxy);
        }

        /// <summary>
        /// Created by Display during OnLoad and cleared by Dispose. The connect handler checks it
        /// for null because the proxy can connect from the constructor before the form loads.
        /// </summary>
        internal SessionChangedHandler SessionChangedHandler { get; set; }

        internal ICommunicatorClientProxy CommunicatorClientProxy
        {
            get { return communicatorClientProxy; }
        }

        /// <summary>
        /// Creates the icon on first access if the constructor has not already done so.
        /// </summary>
        public NotifyIcon NotifyIcon
        {
            get
            {
                if (notifyIcon == null)
                {
                    NotifyIcon = CreateNotifyIcon();
                }

                return notifyIcon;
            }
            private set { notifyIcon = value; }
        }

        /// <summary>
        /// Built on first access, normally when CreateNotifyIcon assigns ContextMenuStrip. The
        /// Opening, Closed and Opened handlers are attached only at creation, so they stay attached
        /// once for the instance's lifetime.
        /// </summary>
        internal ContextMenus ContextMenus
        {
            get
            {
                if (contextMenus == null)
                {
                    var ctxtMenu = new ContextMenus();

                    ctxtMenu.ContextMenu.Opening += ContextMenu_Opening;
                    ctxtMenu.ContextMenu.Closed += ContextMenu_Closed;
                    ctxtMenu.ContextMenu.Opened += ContextMenu_Opened;

                    ContextMenus = ctxtMenu;
                }

                return contextMenus;
            }
            private set { contextMenus = value; }
        }

        /// <summary>
        /// The list is created empty on first access. Its order is the order in which groups appear
        /// in the menu.
        /// </summary>
        internal IList<IContextMenuEntryProvider> ContextMenuEntryProviders
        {
            get { return contextMenuEntryProviders ?? (contextMenuEntryProviders = new List<IContextMenuEntryProvider>()); }
            private set { contextMenuEntryProviders = value; }
        }
        
        /// <summary>
        /// The list is created empty on first access. Its order is the order of lines in the
        /// tooltip.
        /// </summary>
        internal IList<IToolTipEntryProvider> TooltipEntryProviders
        {
            get { return tooltipEntryProviders ?? (tooltipEntryProviders = new List<IToolTipEntryProvider>()); }
            private set { tooltipEntryProviders = value; }
        }

        /// <summary>
        /// Add order fixes the menu layout: dashboard access, antivirus, show mini GUI, then login.
        /// AddContextMenuItems walks this list every time the menu is rebuilt.
        /// </summary>
        private void InializeContextMenuProviders()
        {
            this.ContextMenuEntryProviders.Add(new DashboardAccessContextMenuEntryProvider(DashboardAccessor.Instance));
            this.ContextMenuEntryProviders.Add(new AvContextMenuProvider(communicatorClientProxy, new ProcessStarter(), new AdminMessenger(new ProcessStarter(), AdminMessenger.DefaultTimeout), openActionHandler));
            this.ContextMenuEntryProviders.Add(new ShowMiniGuiContextMenuEntryProvider(OnShowMiniGui));
            this.ContextMenuEntryProviders.Add(new UserLoginContextMenuProvider(communicatorClientProxy, LoginMenuItem_Click));
        }

        /// <summary>
        /// Clears any visible notification as soon as the mini GUI is activated, so the two are not
        /// on screen together.
        /// </summary>
        private void OnMiniGUiActivated(object sender, EventArgs e)
        {
            notificationMessageHandler.HideActiveMessage();
        }

        /// <summary>
        /// Notifications are raised only while the mini GUI is hidden. Changes that arrive while it
        /// is visible are not passed to the handler.
        /// </summary>
        private void OnServiceStatusChangedExtended(object sender, ServiceStatusChangedExtendedEventArgs e)
        {
            if (!miniGUi.IsVisible)
            {
                notificationMessageHandler.ShowServiceStatusMessage(e.ServiceIdentifier, e.ServiceName, e.ServiceStatus);
            }
        }

        /// <summary>
        /// Caches the new status first, because GetCurrentIcon reads the field rather than the mini
        /// GUI.
        /// </summary>
        private void OnUmbrellaStatusChanged(object sender, EventArgs eventArgs)
        {
            umbrellaStatus = miniGUi.ServicesStatus.UmbrellaStatus;
            UpdateSysTrayIcon();
        }

        /// <summary>
        /// Builds the icon without an image and leaves it invisible; Display sets the image and
        /// shows it. Left clicks toggle the mini GUI. Right-button presses rebuild the menu items
        /// before the ContextMenuStrip opens. The product name is only an initial tooltip, since
        /// CreateAndSetToolTipText later overwrites the text.
        /// </summary>
        private NotifyIcon CreateNotifyIcon()
        {
            var newNotifyIcon = new NotifyIcon();
            newNotifyIcon.ContextMenuStrip = ContextMenus.ContextMenu;
            newNotifyIcon.MouseClick += SystrayIcon_Click;
            newNotifyIcon.MouseDown += SystrayIcon_MouseDown;
            newNotifyIcon.Text = ResourcesEvreBexSystray.ProductName;
            return newNotifyIcon;
        }

        private void OnShowMiniGui(object sender, EventArgs eventArgs)
        {
            ShowMiniGui();
        }

        private void ShowMiniGui()
        {
            miniGUi.Show();
        }

        /// <summary>
        /// Null-tolerant because DisposeMiniGui sets the field to null, after which hiding does
        /// nothing.
        /// </summary>
        private void HideMiniGui(HideMode hideMode)
        {
            if (miniGUi != null)
            {
                miniGUi.Hide(hideMode);
            }
        }

        /// <summary>
        /// Fire-and-forget request. The answer comes back as SYSTRAY.GET_DEVICEID_TYPE and is
        /// handled by OnDeviceIdTypeMessageReceived.
        /// </summary>
        private void RequestDeviceIdType()
        {
            if (communicatorClientProxy.IsConnectedToCommunicator)
            {
                var command = new Message.MessageCommand("SYSTRAY.REQUEST_DEVICEID_TYPE");
                communicatorClientProxy.DispatchMessage(new Message(command));
                this.logger.Value.Debug("RequestDeviceIDType from servicehost sent");
            }
        }

        /// <summary>
        /// Reconnects only when not disposed, not connected, and the monitored Windows service
        /// reports Running. For example, a tick while the service is Stopped does nothing, and the
        /// next check comes five seconds later.
        /// </summary>
        private void CommunicatorProxyConnect_TimerCallback(object param)
        {
            if (!disposed && !communicatorClientProxy.IsConnectedToCommunicator && onlineEssentialsStatusMonitor.ServiceMonitor.Status == WindowsServiceStatus.Running)
            {
                communicatorClientProxy.ConnectToCommunicator();
            }
        }

        private void SystrayIcon_FormClosing(object sender, FormClosingEventArgs e)
        {
            OnSystrayClosed(e.CloseReason);
        }

        /// <summary>
        /// Only the left button toggles. The mini GUI hides with Disappear here, whereas session
        /// locks and disconnects use Shrink.
        /// </summary>
        private void SystrayIcon_Click(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (this.miniGUi.IsVisible)
                {
                    HideMiniGui(HideMode.Disappear);
                }
                else
                {
                    ShowMiniGui();
                }
            }
        }

        /// <summary>
        /// Rebuilds on the right-button press only while the menu is closed.
        /// </summary>
        private void SystrayIcon_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && !contextMenuIsShown)
            {
                UpdateMenuItems();
            }
        }

        /// <summary>
        /// Hides the icon first, then does backend work only while connected. On a Windows shutdown
        /// it skips DisconnectFromBackend but still reports a logoff. Any exception is logged and
        /// swallowed so closing continues, including the one raised if Display never ran and
        /// SessionChangedHandler is still null.
        /// </summary>
        internal void OnSystrayClosed(CloseReason reason)
        {
            this.logger.Value.Debug("Closing systray (reason: {0})", reason);

            NotifyIcon.Visible = false;

            if (communicatorClientProxy.IsConnectedToCommunicator)
            {
                try
                {
                    if (reason != CloseReason.WindowsShutDown)
                    {
                        communicatorClientProxy.DisconnectFromBackend();
                    }

                    SessionChangedHandler.SetSessionState(WTSMessage.WTS_SESSION_LOGOFF);
                }
                catch (Exception ex)
                {
                    this.logger.Value.Error(ex, "Closing Systray failed!");
                }
            }
        }

        /// <summary>
        /// When the service reaches Running and this process belongs to the logged-on user, the
        /// process exits immediately through RestartSystray. For any other user the flag waits
        /// until that user's session connects. Statuses other than Running and Stopped leave the
        /// flag unchanged.
        /// </summary>
        private void OnServiceStatusMonitorStatusChanged(object sender, StatusChangedEventArgs<WindowsServiceStatus> statusChangedEventArgs)
        {
            if (statusChangedEventArgs.NewStatus == WindowsServiceStatus.Running)
            {
                serviceHostWasRestarted = true;
                if (IsProcessUserCurrentActiveUser())
                {
                    RestartSystray();
                }
            }
            else if (statusChangedEventArgs.NewStatus == WindowsServiceStatus.Stopped)
            {
                serviceHostWasRestarted = false;
            }
        }

        /// <summary>
        /// Returns false when the current identity or its User SID is missing. Otherwise it
        /// compares the SID string, case-sensitive, with the one SessionUtils reports as logged on;
        /// a null result from SessionUtils never matches.
        /// </summary>
        private bool IsProcessUserCurrentActiveUser()
        {
            var currentIdentity = WindowsIdentity.GetCurrent();

            if (currentIdentity == null)
            {
                return false;
            }

            var currentUserSid = currentIdentity.User;
            if (currentUserSid == null)
            {
                return false;
            }

            var loggedOnUserSid = SessionUtils.GetLoggedOnUserSid();

            return loggedOnUserSid == currentUserSid.ToString();
        }

        /// <summary>
        /// Asks the service host to start a new tray process without forwarding this process's
        /// arguments. It then exits with code 1 whether or not the request succeeded.
        /// Environment.Exit raises no FormClosing and runs no Dispose, so hiding the icon here is
        /// the only cleanup this path performs.
        /// </summary>
        private void RestartSystray()
        {
            this.logger.Value.Debug("Trigger ServiceHost to start Systray");
            var restartTrigger = new SystrayRestartTrigger();
            if (!restartTrigger.Trigger(SystrayRestartTrigger.PassCurrentCommandLineArgumentsMode.DoNotPass))
            {
                this.logger.Value.Warn("Failed to trigger ServiceHost to start Systray");
            }

            NotifyIcon.Visible = false;
            Environment.Exit(1);
        }

        /// <summary>
        /// Called from OnLoad. WindowsSessionMonitor is built on this.Handle, and reading Handle
        /// creates the window handle if it does not exist yet. The icon image is set before the
        /// icon is made visible, then the session handler is created and a logon is reported.
        /// </summary>
        internal void Display() 
        {
                UpdateSysTrayIcon();
                NotifyIcon.Visible = true;

                sessionMonitor = new WindowsSessionMonitor(this.Handle);
                sessionMonitor.SessionChanged += SessionMonitorOnSessionChanged;

                SessionChangedHandler = new SessionChangedHandler(communicatorClientProxy, sessionMonitor);
                SessionChangedHandler.SetSessionState(WTSMessage.WTS_SESSION_LOGON);
        }

        /// <summary>
        /// Console or remote disconnects, logoff and lock shrink the mini GUI away. A console or
        /// remote connect restarts the process if the service came back up while this user was not
        /// the logged-on user. Any other session message only reaches the logoff check below.
        /// </summary>
        private void SessionMonitorOnSessionChanged(object sender, EventArgs<WTSMessage> eventArgs)
        {
            switch (eventArgs.Value)
            {
                case WTSMessage.WTS_CONSOLE_DISCONNECT:
                case WTSMessage.WTS_REMOTE_DISCONNECT:
                case WTSMessage.WTS_SESSION_LOGOFF:
                case WTSMessage.WTS_SESSION_LOCK:
                    HideMiniGui(HideMode.Shrink);
                    break;
                case WTSMessage.WTS_CONSOLE_CONNECT:
                case WTSMessage.WTS_REMOTE_CONNECT:
                    if (serviceHostWasRestarted)
                    {
                        RestartSystray();
                    }
                    break;
            }

            // The reconnect timer is never recreated in this class, so no automatic reconnect
            // attempts follow a logoff.
            if (eventArgs.Value == WTSMessage.WTS_SESSION_LOGOFF)
            {
                this.communicatorProxyConnectTimer.Dispose();
            }
        }

        /// <summary>
        /// Runs on every connection, including those the timer makes. Subscriptions are redone each
        /// time, and a logon is re-sent unless the last session state was Disconnected. Then the
        /// device-ID type and service list are requested. If the after-install page was requested
        /// while disconnected, this handler blocks for up to a minute for the device-ID reply and
        /// opens the page either way. Only CommunicationException is caught here.
        /// </summary>
        private void CommunicatorProxy_ConnectedToCommunicator(object sender, System.EventArgs e)
        {
            try
            {
                SubscribeForMessages();
                if (SessionChangedHandler != null && SessionChangedHandler.LastSessionState != SessionChangedHandler.SessionState.Disconnected)
                {
                    SessionChangedHandler.SetSessionState(WTSMessage.WTS_SESSION_LOGON);
                }

                RequestDeviceIdType();
                RequestServiceList();
                this.InitializeDashboardAccessor();

                if (showAfterInstallPageWhenConnectedToCommunicator)
                {
                    if (!this.WaitUntilDeviceTypeIdIsRecieved())
                    {
                        this.logger.Value.Error("Time out while waiting for response for RequestDeviceIDType");
                    }
                    else
                    {
                        this.logger.Value.Debug("RequestDeviceIDType from servicehost recieved, showing after install page");
                    }

                    this.showAfterInstallPageWhenConnectedToCommunicator = false;
                    this.QueueOpeningAfterInstallPage();
                }
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                this.logger.Value.Error(ex, "Connecting to communicator failed.");
            }
        }

        /// <summary>
        /// Returns true if the reply arrived within one minute. Because the event is auto-reset, a
        /// reply that came in before this call still lets the wait return true immediately.
        /// </summary>
        private bool WaitUntilDeviceTypeIdIsRecieved()
        {
            const int WaitTimeout = 1; //in minutes

            return this.deviceIdTypeIsRecieved.WaitOne(TimeSpan.FromMinutes(WaitTimeout));
        }

        private void InitializeDashboardAccessor()
        {
            DashboardAccessor.Instance.Initialize(communicatorClientProxy);
        }

        private void UnInitializeDashboardAccessor()
        {
            DashboardAccessor.Instance.UnscribeMessages(communicatorClientProxy);
        }

        /// <summary>
        /// When connected, opens the page on a thread-pool thread, passing the download source and
        /// bundle ID as query components. When disconnected, it only sets the flag, so the next
        /// successful connection opens the page.
        /// </summary>
        private void QueueOpeningAfterInstallPage()
        {
            if (communicatorClientProxy.IsConnectedToCommunicator)
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    var qsComponents = new Dictionary<string, string> { { "dlsource", OeSharedSettings.DownloadSource }, { "bundleId", OeSharedSettings.BundleId } };
                    DashboardAccessor.Instance.OpenAfterInstallPage(qsComponents);
                });
            }
            else
            {
                this.showAfterInstallPageWhenConnectedToCommunicator = true;
            }
        }

        /// <summary>
        /// These commands are the ones HandleMessage and CommunicatorProxy_MessageReceived act on.
        /// Nothing is subscribed while disconnected, and the connect handler calls this again on
        /// each connection.
        /// </summary>
        private void SubscribeForMessages()
        {
            if (communicatorClientProxy.IsConnectedToCommunicator)
            {
                communicatorClientProxy.SubscribeForMessage("NOTIF.MESSAGE");
                communicatorClientProxy.SubscribeForMessage("INSTALLSERVICE.SHOWMESSAGE");
                communicatorClientProxy.SubscribeForMessage("SYSTRAY.SUCCESSFULLY_LOGGED_IN");
                communicatorClientProxy.SubscribeForMessage("SYSTRAY.EXECUTE_IN_USER_CONTEXT");
                communicatorClientProxy.SubscribeForMessage("SYSTRAY.GET_DEVICEID_TYPE");
            }
        }

        /// <summary>
        /// Registers the descriptors for every typed message this class casts to, plus the
        /// service-info, systray and antivirus sets.
        /// </summary>
        private void RegisterMessages()
        {
            MessageSerializer.RegisterMessages(ServicesInfoMessages.MessageDescriptors);
            MessageSerializer.RegisterMessages(SystrayMessages.MessageDescriptors);
            MessageSerializer.RegisterMessages(AvConnectorMessages.MessageDescriptors);
            MessageSerializer.RegisterMessage(ServiceInstallerMessages.ShowMessageDescriptor);
            MessageSerializer.RegisterMessage(DeviceIDTypeMessages.GetDeviceIdTypeMessageDescriptor);
            MessageSerializer.RegisterMessage(NotifMessages.NotifMessageDescriptor);
        }

        /// <summary>
        /// Cleanup runs only once, guarded by the disposed flag that the timer callback also reads.
        /// Unsubscribing and unhooking the dashboard accessor happen only while the proxy is still
        /// connected, so they come before the proxy is disposed. base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && !disposed)
            {
                onlineEssentialsStatusMonitor.Dispose();

                NotifyIcon.Dispose();
                ContextMenus.Dispose();

                if (communicatorClientProxy.IsConnectedToCommunicator)
                {
                    UnsubscribeFromMessages();
                    this.UnInitializeDashboardAccessor();
                }

                DisposeMiniGui();
                communicatorClientProxy.Dispose();
                communicatorProxyConnectTimer.Dispose();

                if (SessionChangedHandler != null)
                {
                    SessionChangedHandler.Dispose();
                    SessionChangedHandler = null;
                }

                if (notificationMessageHandler != null)
                {
                    notificationMessageHandler.Dispose();
                    notificationMessageHandler = null;
                }

                if (deviceIdTypeIsRecieved != null)
                {
                    deviceIdTypeIsRecieved.Close();
                    deviceIdTypeIsRecieved = null;
                }

                disposed = true;
            }
            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Disposes the mini GUI only if it implements IDisposable, but clears the field in every
        /// case, so later HideMiniGui calls become no-ops.
        /// </summary>
        private void DisposeMiniGui()
        {
            var disposableMiniGui = miniGUi as IDisposable;
            if (disposableMiniGui != null) 
            {
                disposableMiniGui.Dispose();
            }
            miniGUi = null;
        }

        /// <summary>
        /// Uses the Try variants and returns early when disconnected.
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            if (!communicatorClientProxy.IsConnectedToCommunicator)
            {
                return;
            }

            communicatorClientProxy.TryUnsubscribeMessage("NOTIF.MESSAGE");
            communicatorClientProxy.TryUnsubscribeMessage("SYSTRAY.SUCCESSFULLY_LOGGED_IN");
            communicatorClientProxy.TryUnsubscribeMessage("SYSTRAY.EXECUTE_IN_USER_CONTEXT");
        }

        /// <summary>
        /// Loads a fresh icon from the embedded resources on every call and assigns it to the tray
        /// icon.
        /// </summary>
        public void UpdateSysTrayIcon()
        {
            NotifyIcon.Icon = GetCurrentIcon();
        }

        /// <summary>
        /// Joins every line from every provider in list order, one per line. TrimEnd with an empty
        /// array trims trailing whitespace, which drops the final line break. For example, lines
        /// "A" and "B" give "A\r\nB", and providers with no lines give an empty string.
        /// </summary>
        private string CreateNotifyIconTooltipText()
        {
            var tmpString = new StringBuilder();
            foreach (var tooltipEntryProvider in TooltipEntryProviders)
            {
                foreach (var tooltip in tooltipEntryProvider.TooltipItemTexts)
                {
                   tmpString.AppendLine(tooltip);
                }
            }

            return tmpString.ToString().TrimEnd(new char[0]);
        }

        private Icon GetCurrentIcon()
        {
            // Only Healthy selects the closed umbrella; every other status shows the open one.
            var iconName = umbrellaStatus == UmbrellaStatus.Healthy ? "oe-icon-umbrella-closed" : "oe-icon-umbrella-open";
            return GetSystrayIconByName (iconName);
        }

        /// <summary>
        /// Requests the system small-icon size, and the Icon constructor picks the closest image
        /// from the .ico data. If the result is smaller than requested, the icon is loaded again at
        /// double size. For example, 20x20 metrics that yield a 16x16 image trigger a second load
        /// requesting 40x40.
        /// </summary>
        private Icon GetSystrayIconByName(string iconName)
        {
            int width = NativeMethods.GetSystemMetrics(NativeMethods.SM_CXSMICON);
            int height = NativeMethods.GetSystemMetrics(NativeMethods.SM_CYSMICON);
            
            Icon icon = GetIconFromEmbeddedResource(iconName, new Size(width, height));
            
            // If the loaded icon is smaller than requested, load it again at twice the size.
            if (icon.Size.Width < width || icon.Size.Height < height)
            {
                width *= 2;
                height *= 2;
                icon = GetIconFromEmbeddedResource(iconName, new Size(width, height));
            }

            return icon;
        }

        // icon can be the name of the icon without extension (.ico)
        public static Icon GetIconFromEmbeddedResource(string name, Size size)
        {
            // Returns the first manifest resource whose name ends with "." + name + ".ICO",
            // ignoring case. So "oe-icon-umbrella-open" matches
            // "Resources.oe-icon-umbrella-open.ico". The leading dot keeps a longer name with the
            // same ending from matching. Throws ArgumentException when nothing matches.
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            string[] resources = currentAssembly.GetManifestResourceNames();
            string resourceName = "." + name + ".ICO";
            foreach (string resource in resources)
            {
                if (resource.EndsWith(resourceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    using(Stream stream = currentAssembly.GetManifestResourceStream(resource))
                        return new Icon(stream, size);
                }
            }

            throw new ArgumentException("Icon not found");
        }

        /// <summary>
        /// Cancels opening when no provider contributed items, so an empty menu never appears.
        /// </summary>
        private void ContextMenu_Opening(object sender, CancelEventArgs e)
        {
            if (this.ContextMenus.ContextMenu.Items.Count == 0)
            {
                e.Cancel = true;
            }
        }

        private void ContextMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            contextMenuIsShown = false;
        }

        /// <summary>
        /// Each opening is reported to the event tracker without waiting, and the open flag is set.
        /// </summary>
        private void ContextMenu_Opened(object sender, EventArgs e)
        {
            EventTracker.Instance.TrackEventAsync("Launcher Context Menu Open");
            contextMenuIsShown = true;
        }

        /// <summary>
        /// Clears and rebuilds the whole menu from the providers, so every opening reflects their
        /// current state.
        /// </summary>
        internal void UpdateMenuItems()
        {
            RemoveAllMenuItems();
            AddContextMenuItems();
        }

        /// <summary>
        /// A separator goes before a group only when the previous non-empty provider has
        /// ShowSeparator set. Providers with no items are skipped and never become the previous
        /// provider. For example, if dashboard has ShowSeparator, antivirus is empty and the mini
        /// GUI entry follows, the separator lands between the dashboard and mini GUI items.
        /// ContextMenuItems is read once per provider per rebuild.
        /// </summary>
        private void AddContextMenuItems()
        {
            IContextMenuEntryProvider previousProvider = null;
            foreach (var provider in this.ContextMenuEntryProviders)
            {
                IList<ContextMenuEntry> contextMenuItems = provider.ContextMenuItems;

                if (contextMenuItems.Any())
                {
                    if (previousProvider != null && previousProvider.ShowSeparator)
                    {
                        // Add separator before adding the entries of this provider.
                        this.ContextMenus.ContextMenu.Items.Add(new ToolStripSeparator());
                    }

                    foreach (var item in contextMenuItems)
                    {
                        this.ContextMenus.AddNewMenuItem(item);
                    }

                    previousProvider = provider;
                }
            }
        }

        private void RemoveAllMenuItems()
        {
            ContextMenus.Reset();
        }

        /// <summary>
        /// Failures are logged so that a menu click never ends in an unhandled exception.
        /// </summary>
        private void LoginMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                DashboardAccessor.Instance.OpenDashboardLoginPage();
            }
            catch (Exception ex)
            {
                this.logger.Value.Error(ex, "Could not open dashboard login page.");
            }
        }

      /// <summary>
      /// Runs on whichever thread the proxy raises the event on. SVC.MODEL_CHANGED is left out of
      /// the debug log. The device-ID reply is handled right here and never queued to the UI
      /// thread. Every other command is marshaled to the UI thread inside Catch.All.
      /// </summary>
      protected void CommunicatorProxy_MessageReceived(object sender, MessageReceivedEventArgs<Message> eventArgs)
      {
          if (eventArgs.Message.Command != "SVC.MODEL_CHANGED")
          {
              this.logger.Value.Debug("Message received: " + eventArgs.Message.Command);
          }

          if (eventArgs.Message.Command == "SYSTRAY.GET_DEVICEID_TYPE")
          {
              OnDeviceIdTypeMessageReceived(eventArgs.Message);
              return;
          }

          InvokeUiThread(() => Catch.All(() => HandleMessage(eventArgs)));
      }

        /// <summary>
        /// Commands not listed here are ignored.
        /// </summary>
        private void HandleMessage(MessageReceivedEventArgs<Message> eventArgs)
        {
            switch (eventArgs.Message.Command)
            {
                case "SYSTRAY.SUCCESSFULLY_LOGGED_IN":
                    OnSuccessfullyLoggedInMessageReceived();
                    break;
                case "SYSTRAY.EXECUTE_IN_USER_CONTEXT":
                    OnExecuteInUserContext(eventArgs.Message);
                    break;
                case "NOTIF.MESSAGE":
                    HandleNotifMessage(eventArgs.Message);
                    break;
                case "INSTALLSERVICE.SHOWMESSAGE":
                    HandleShowMessage(eventArgs.Message);
                    break;
            }
        }

        /// <summary>
        /// Starts the requested program through processStarter and waits up to ten seconds for its
        /// main window, bringing it to the front if found. It then reports the new process ID as
        /// SYSTRAY.EXECUTE_IN_USER_CONTEXT.SUCCESS. Any failure is only logged and no response is
        /// sent, so the requester gets no failure reply from this class.
        /// </summary>
        private void OnExecuteInUserContext(Message message)
        {
            Message<ExecuteInUserContextCommand> executeInformation = message as Message<ExecuteInUserContextCommand>;
            if (executeInformation == null)
            {
                return;
            }

            UiThreadHelper.InvokeFromActiveWindow(() =>
            {
                try
                {
                    var process = processStarter.Start(executeInformation.Parameters.Path, executeInformation.Parameters.Arguments);
                    var mainWindow = ProcessUtils.GetMainWindow(process, TimeSpan.FromSeconds(10));
                    if (mainWindow != IntPtr.Zero)
                    {
                        WindowUtils.ActivateWindow(mainWindow);
                    }

                    var successCommand = new ExecuteInUserContextSuccessCommand(process.Id);
                    var responseMessage = Dalrotia.OE.WinCore.Interface.Message.CreateResponse<ExecuteInUserContextSuccessCommand>("SYSTRAY.EXECUTE_IN_USER_CONTEXT.SUCCESS", successCommand);
                    communicatorClientProxy.DispatchMessage(responseMessage);
                }
                catch (Exception ex)
                {
                    logger.Value.Error(ex, "Can not open link in browser.");
                }
            });
        }

        /// <summary>
        /// The login text comes from the resources and is shown for five seconds.
        /// </summary>
        private void OnSuccessfullyLoggedInMessageReceived()
        {
            DisplayBaloonTooltip(ResourcesEvreBexSystray.LoginSuccessful, 5000);
        }

        /// <summary>
        /// Shows a modal message box, which blocks until the user answers. The choice is then sent
        /// back tagged with the request's MessageId, so the requester can pair it with its request.
        /// A message that does not cast gets no reply.
        /// </summary>
        private void HandleShowMessage(Message message)
        {
            Message<MessageBoxMessage> msg = message as Message<MessageBoxMessage>;
            if (msg == null)
            {
                return;
            }

            DialogResult res = MessageBox.Show(msg.Parameters.MessageText, msg.Parameters.MessageTitle, msg.Parameters.Buttons, msg.Parameters.Icon, msg.Parameters.DefaultButton);

            var messageResult = new MessageBoxResultMessage { MessageId = msg.Parameters.MessageId, UserChoice = res };
            var responseMsg = new Message<MessageBoxResultMessage>(new Message.MessageCommand("INSTALLSERVICE.SHOWMESSAGE.RESULT"), messageResult);
            communicatorClientProxy.DispatchMessage(responseMsg);
        }

        /// <summary>
        /// A message that does not cast falls back to using the hardware ID. The event is set in
        /// both cases, so a waiting connect handler is always released.
        /// </summary>
        private void OnDeviceIdTypeMessageReceived(Message message)
        {
            Message<DeviceIDTypeMessage> msg = message as Message<DeviceIDTypeMessage>;

            var useHardwareID = true; // reset to default value if needed / when msg is null
            if (msg != null) 
            {
                useHardwareID = msg.Parameters.UseHardwareID;
            }

            DeviceInformation.Instance.UseHardwareDeviceId = useHardwareID;
            deviceIdTypeIsRecieved.Set();
        }
        
        /// <summary>
        /// Display "tooltip", matched exactly and case-sensitively, turns HtmlMessage into a
        /// balloon tip as plain text. Any other Display value, including null, goes to the
        /// notification window as the message type.
        /// </summary>
        private void HandleNotifMessage(Message message)
        {
            var notifMessage = message as Message<NotifMessageCommand>;

            if (notifMessage != null)
            {
                if (string.Equals(notifMessage.Parameters.Display, "tooltip"))
                {
                    this.DisplayBaloonTooltip(notifMessage.Parameters.HtmlMessage);
                }
                else
                {
                    ShowNotificationMessageWindow(notifMessage);
                }
            }
        }

        /// <summary>
        /// Placeholders in the HTML are filled from the message's own parameters. AgeInSeconds
        /// becomes the display period and DelayInSeconds the delay; for example, 30 becomes a
        /// 30-second period.
        /// </summary>
        private void ShowNotificationMessageWindow(Message<NotifMessageCommand> notifMessage)
        {
            var htmlMessage = MessageHtmlHelper.ReplacePlaceholders(notifMessage.Parameters.HtmlMessage, notifMessage.Parameters.Parameters);

            var displayPeriod = TimeSpan.FromSeconds(notifMessage.Parameters.AgeInSeconds);
            var displayDelay = TimeSpan.FromSeconds(notifMessage.Parameters.DelayInSeconds);

            string notificationMessageType = notifMessage.Parameters.Display;
            notificationMessageHandler.ShowHtmlMessage(htmlMessage, notificationMessageType, displayPeriod, displayDelay);
        }

        /// <summary>
        /// The form is hidden and removed from the taskbar before Display shows the tray icon, so
        /// only the icon is ever visible. The always-visible request runs last, after the icon is
        /// already visible.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            this.Visible = false;
            this.ShowInTaskbar = false;
            Display();
            base.OnLoad(e);

            this.SetTaskbarVisibility();
        }

        /// <summary>
        /// Returns at once unless the flag is set. A failed attempt is only logged as a warning and
        /// startup continues.
        /// </summary>
        private void SetTaskbarVisibility()
        {
            if (!this.makeAlwaysVisibleInTaskbar)
            {
                return;
            }

            NotifyIconExtensions.SetVisibiltyResult result = NotifyIconExtensions.SetAlwaysVisibleInTaskbar(this.NotifyIcon);
            if (result == NotifyIconExtensions.SetVisibiltyResult.Success)
            {
                LoggerFacade.GetCurrentClassLogger().Debug("Setting the icon to always visible was successful.");
            }
            else
            {
                LoggerFacade.GetCurrentClassLogger().Warn("Setting the icon to always visible failed: {0}", result);
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace how message handling reaches the UI thread.
        /// </summary>
        protected virtual void InvokeUiThread(Action action)
        {
            UiThreadHelper.InvokeUiThread(action);
        }

        /// <summary>
        /// Subscribes to TooltipTextChanged on every provider, so any change rebuilds the whole
        /// tooltip. The loop reads the field directly; the property calls above have already
        /// created the list.
        /// </summary>
        private void InitializeTooltipProviders()
        {
            TooltipEntryProviders.Add(new OeTooltipEntryProvider());
            TooltipEntryProviders.Add(new AvTooltipEntryProvider(communicatorClientProxy, miniGUi.ServicesStatus));

            foreach (var tooltipProvider in tooltipEntryProviders)
            {
                tooltipProvider.TooltipTextChanged += TooltipProviderOnTooltipTextChanged;
            }
        }

        private void TooltipProviderOnTooltipTextChanged(object sender, EventArgs eventArgs)
        {
            this.CreateAndSetToolTipText();
        }

        /// <summary>
        /// Always rebuilds from all providers, never from the changed one alone.
        /// </summary>
        private void CreateAndSetToolTipText()
        {
            string toolTipText = CreateNotifyIconTooltipText();
            this.SetNotifyIconToolTipText(NotifyIcon, toolTipText);
        }

        /// <summary>
        /// Writes NotifyIcon's private text field by reflection, which bypasses the public Text
        /// setter; in Windows Forms that setter rejects strings longer than 63 characters. If the
        /// icon has already been added to the notification area, the private UpdateIcon(true)
        /// pushes the new text to the shell. If either field is missing, the error is logged and
        /// the tooltip is left unchanged.
        /// </summary>
        private void SetNotifyIconToolTipText(NotifyIcon notifyIcon, string tooltipText)
        {
            if (tooltipText.Length > 127)
            {
                // The MSDN documentation doesn't specify the limit, but anything over this will cause the
                // property to revert to an empty string
                logger.Value.Warn("Length of tooltip ({0}) exceeded limit of {1} characters and will be cut: {2}", tooltipText.Length, 127, tooltipText);
                // For example, a 150-character text is logged in full and then cut to its first
                // 127 characters.
                tooltipText = tooltipText.Substring(0, 127);
            }
            Type type = typeof(NotifyIcon);
            FieldInfo fieldInfo = type.GetField("text", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo fieldInfoAdded = type.GetField("added", BindingFlags.NonPublic | BindingFlags.Instance);
            if (fieldInfo == null || fieldInfoAdded == null)
            {
                this.logger.Value.Error("Error while setting notification tooltip text.");
                return;
            }
            fieldInfo.SetValue(notifyIcon, tooltipText);
            if ((bool)fieldInfoAdded.GetValue(notifyIcon))
            {
                type.GetMethod("UpdateIcon", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(notifyIcon, new object[] { true });
            }
        }

        /// <summary>
        /// Null or empty text is logged and ignored. Otherwise resource variables are expanded, the
        /// title is cleared so no earlier title is reused, and the tip is shown with the Info icon.
        /// The period is passed on in milliseconds.
        /// </summary>
        private void DisplayBaloonTooltip(string strToDisplay, int displayPeriodInMiliseconds = 5000)
        {
            if (string.IsNullOrEmpty(strToDisplay))
            {
                logger.Value.Debug("DisplayBaloonTooltip - string for tooltip is empty");
                return;
            }

            strToDisplay = ExpandResourceVariables(strToDisplay);

            NotifyIcon.BalloonTipTitle = string.Empty;
            NotifyIcon.BalloonTipText = strToDisplay;
            NotifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            NotifyIcon.ShowBalloonTip(displayPeriodInMiliseconds);
        }

        /// <summary>
        /// Null or empty input returns an empty string without touching the resource manager.
        /// </summary>
        private string ExpandResourceVariables(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            return ResourceStringExpander.Expand(ResourcesEvreBexSystray.ResourceManager, text);
        }

        /// <summary>
        /// Sent on each connection so the service list is requested again after every reconnect.
        /// Nothing is sent while disconnected.
        /// </summary>
        private void RequestServiceList()
        {
            if (communicatorClientProxy.IsConnectedToCommunicator)
            {
                var msg = new Message(new Message.MessageCommand("SVC.GET_SERVICEMODEL_LIST"));
                communicatorClientProxy.DispatchMessage(msg);
            }
        }
    }
}
