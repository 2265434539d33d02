/*
 * Runs a hidden form that owns the notification-area icon, its context menu, tooltip, balloon tips
 * and the launcher window it opens. The constructor wires the brokers, notification and IPM
 * handlers, and the context-menu and tooltip providers, then subscribes to broker messages and to
 * the launcher's "/oesettings" resource. OnLoad makes the icon visible. After that, status events,
 * settings notifications and incoming messages keep the icon image, tooltip and menu up to date.
 * Delayed work runs through one-shot timers that check the shared disposed flag, so callbacks
 * firing after Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectClient;
using Dalrotia.OE.AvConnector;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.Systray.CertificateTools;
using Dalrotia.OE.Systray.Factories;
using Dalrotia.OE.Systray.Properties;
using Dalrotia.OE.Ui;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.UiCore.AcpMessageRepository;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;
using Message = Dalrotia.OE.WinCore.Interface.Message;
using ISignatureValidator = Dalrotia.OE.Ui.ISignatureValidator;
using ResourceLocation = Dalrotia.Acp.ResourceLocation;

namespace Dalrotia.OE.Systray
{
    /// <summary>
    ///     Implements the systray icon containing context menu, main ui etc.
    /// </summary>
    public class SystrayIcon : Form
    {
        private readonly ICommunicatorClientProxy communicatorClientProxy;
        private readonly IMessageBroker messageBroker;
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IProcessStarter processStarter;
        private readonly IOpenActionHandler openActionHandler;
        private readonly IViewsRequester viewsRequester;
        private readonly bool makeAlwaysVisibleInNotificationArea;
        private readonly IBackendConnectionStateProvider backendConnectionStateProvider;
        private readonly NotifMessageHandler notifMessageHandler;
        private readonly ISystrayIconStatusProvider systrayIconStatusProvider;
        private readonly AvStatusDataProvider avStatusDataProvider;
        /// <summary>
        /// How long HandleExecuteInUserContextMessage waits for a started process's main window;
        /// both public constructors pass 10 seconds.
        /// </summary>
        private readonly TimeSpan timeout;
        private readonly IConnectWebAccessorFactory connectWebAccessorFactory;
        private readonly IAppEventsSender appEventsSender;
        private readonly ISpotlightDetector spotlightDetector;
        private readonly IExternalSystrayIconStatusProvider externalSystrayIconStatusProvider;
        private readonly ISignatureValidator rsaSignatureValidator;
        private NotificationWindow notificationWindow;
        private ILauncherMainWindow mainWindow;
        private HtmlNotificationHandler htmlNotificationHandler;
        private IList<IContextMenuEntryProvider> contextMenuEntryProviders;
        private IList<IToolTipEntryProvider> tooltipEntryProviders;
        /// <summary>
        /// Set once at the end of Dispose; DelayAction callbacks read it so that timers firing
        /// after disposal run nothing.
        /// </summary>
        private bool disposed;
        private EventTrackerSwitchMessageReceiver eventTrackerMessageReceiver;
        private IpmHandler ipmHandler;
        private AvContextMenuProvider avContextMenuProvider;
        private ShowGuiContextMenuEntryProvider showGuiContextMenuEntryProvider;
        private UserLoginContextMenuProvider userLoginContextMenuProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystrayIcon"/> class.
        /// </summary>
        /// <param name="communicatorClientProxy">The communicator client proxy.</param>
        /// <param name="messageBroker">The message broker.</param>
        /// <param name="acpMessageBroker">The acp message broker.</param>
        /// <param name="launcherMain">The Launcher main window.</param>
        /// <param name="makeAlwaysVisibleInNotificationArea">
        ///     If true, make the systray icon always visible in Win 7 notification
        ///     area.
        /// </param>
        internal SystrayIcon(ICommunicatorClientProxy communicatorClientProxy, IMessageBroker messageBroker,
            IAcpMessageBroker acpMessageBroker, ILauncherMainWindow launcherMain,
            IBackendConnectionStateProvider backendConnectionStateProvider, IViewsRequester viewsRequester,
            IConnectWebAccessorFactory connectWebAccessorFactory, IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager, IAppEventsSender appEventsSender,
            ISpotlightDetector spotlightDetector, IExternalSystrayIconStatusProvider externalSystrayIconStatusProvider, ISignatureValidator rsaSignatureValidator,
            bool makeAlwaysVisibleInNotificationArea = true)
            : this(communicatorClientProxy, messageBroker, acpMessageBroker, launcherMain, null, backendConnectionStateProvider, viewsRequester, TimeSpan.FromSeconds(10), connectWebAccessorFactory, embeddedWebBrowserWindowsManager, appEventsSender, spotlightDetector, externalSystrayIconStatusProvider, rsaSignatureValidator)
        {
            // Only this constructor assigns the flag, so instances built through the other
            // constructors keep false and SetNotificationAreaVisibility returns early for them.
            this.makeAlwaysVisibleInNotificationArea = makeAlwaysVisibleInNotificationArea;
        }

        internal SystrayIcon(ICommunicatorClientProxy communicatorClientProxy, IMessageBroker messageBroker,
            IAcpMessageBroker acpMessageBroker, ILauncherMainWindow launcherMain,
            IBackendConnectionStateProvider backendConnectionStateProvider, IViewsRequester viewsRequester,
            Dalrotia.OE.WinCore.Lazy<ILogger> logger, IConnectWebAccessorFactory connectWebAccessorFactory, IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager, IAppEventsSender appEventsSender, ISpotlightDetector spotlightDetector, IExternalSystrayIconStatusProvider externalSystrayIconStatusProvider, ISignatureValidator rsaSignatureValidator)
            : this(communicatorClientProxy, messageBroker, acpMessageBroker, launcherMain, null, backendConnectionStateProvider, viewsRequester, TimeSpan.FromSeconds(10), connectWebAccessorFactory, embeddedWebBrowserWindowsManager, appEventsSender, spotlightDetector, externalSystrayIconStatusProvider, rsaSignatureValidator)
        {
            // Runs after the chained constructor has finished, so anything that constructor logs
            // goes to the default logger and only later calls use the injected one.
            this.logger = logger;
        }

        /// <summary>
        /// Default logger, resolved lazily on first use of Value; the logger-taking constructor
        /// replaces it after construction.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Named, manual-reset event that Display sets. Because it is manual-reset it stays
        /// signalled, so any holder of the same name sees the icon as shown even if it starts
        /// waiting later.
        /// </summary>
        private readonly EventWaitHandle notifyIconShownEvent = new EventWaitHandle(
            false, EventResetMode.ManualReset, ProductDefines.SystrayIconShownEventName);

        /// <summary>
        /// The main constructor; the other two chain here, passing null as the process starter and
        /// 10 seconds as the timeout. The order matters. NotifyIcon is created first because later
        /// steps and event handlers touch it. Message descriptors are registered before the broker
        /// handlers are added. The status provider is initialised before its change event is
        /// hooked. The context-menu and tooltip providers are built before the first menu and
        /// tooltip are filled.
        /// </summary>
        internal SystrayIcon(ICommunicatorClientProxy communicatorClientProxy, IMessageBroker messageBroker,
            IAcpMessageBroker acpMessageBroker, ILauncherMainWindow launcherMain, IProcessStarter processStarter,
            IBackendConnectionStateProvider backendConnectionStateProvider, IViewsRequester viewsRequester, TimeSpan timeout,
            IConnectWebAccessorFactory connectWebAccessorFactory, IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager, IAppEventsSender appEventsSender, ISpotlightDetector spotlightDetector, IExternalSystrayIconStatusProvider externalSystrayIconStatusProvider, ISignatureValidator rsaSignatureValidator)
        {
            mainWindow = launcherMain;
            this.timeout = timeout;
            this.connectWebAccessorFactory = connectWebAccessorFactory;
            this.appEventsSender = appEventsSender;
            this.spotlightDetector = spotlightDetector;
            this.externalSystrayIconStatusProvider = externalSystrayIconStatusProvider;
            this.rsaSignatureValidator = rsaSignatureValidator;
            // Created hidden (Visible = false); it only becomes visible in Display, called from
            // OnLoad.
            NotifyIcon = CreateNotifyIcon();

            FormClosing += SystrayIcon_FormClosing;
            FormBorderStyle = FormBorderStyle.None;
            // A null starter falls back to a new ProcessStarter, which is what both chaining
            // constructors get.
            this.processStarter = processStarter ?? new ProcessStarter();
            this.communicatorClientProxy = communicatorClientProxy;
            this.messageBroker = messageBroker;
            this.acpMessageBroker = acpMessageBroker;
            this.viewsRequester = viewsRequester;
            // A null provider is replaced by one built on the message broker, so the field is
            // never null.
            this.backendConnectionStateProvider = backendConnectionStateProvider ??
                                                 new BackendConnectionStateProvider(this.messageBroker);

            // Lets HTML notifications be pushed behind whenever an embedded browser window gains
            // focus.
            embeddedWebBrowserWindowsManager.EmbeddedBrowserWindowActivated += OnEmbeddedBrowserWindowActivated;

            RegisterMessages();
            SubscribeForMessages();

            htmlNotificationHandler = new HtmlNotificationHandler(mainWindow, mainWindow.UriHandler, new OneShotTimer(), new NotificationInvoker(), this.spotlightDetector);
            var templateResolver = new HtmlTemplateResolver(new FileDownloaderFactory());
            var notificationParameterFactory = new HtmlNotificationParameterFactory(templateResolver, new HtmlNotificationIconProvider(this.acpMessageBroker));
            notifMessageHandler = new NotifMessageHandler(this.messageBroker, htmlNotificationHandler, notificationParameterFactory, this.spotlightDetector);

            // The IPM counter reads a counter remote resource through the ACP broker, using
            // synchronous requests.
            var ipmCounter =
                new IpmCounter(
                    new CounterRemoteResource(this.acpMessageBroker,
                        new SynchronizedAcpRequester(this.acpMessageBroker)));
            ipmHandler = new IpmHandler(templateResolver,
                new IpmPresenter(new IpmWindowFactory(mainWindow.UriHandler, mainWindow, ipmCounter), htmlNotificationHandler), this.acpMessageBroker, this.spotlightDetector);
            // With delayed handling, subscription to IPMs waits for the configured delay on a
            // one-shot timer. Otherwise it starts immediately inside the constructor.
            if (OeSharedSettings.Ipm.Handling.Delayed)
            {
                DelayAction(OeSharedSettings.Ipm.Handling.Delay, StartHandlingIpms);
            }
            else
            {
                StartHandlingIpms();
            }

            avStatusDataProvider = new AvStatusDataProvider(this.messageBroker);
            systrayIconStatusProvider = new SystrayIconStatusProvider(this.acpMessageBroker, externalSystrayIconStatusProvider);
            // Initialize runs before the change handler is attached, so any status change raised
            // during initialisation does not reach OnSystrayIconStatusChanged.
            systrayIconStatusProvider.Initialize();
            systrayIconStatusProvider.SystrayIconStatusChanged += OnSystrayIconStatusChanged;
            ( (ILauncherWindow)mainWindow).Activated += OnMainWindowActivated;
            // A mini-GUI request from the notification window opens the default view. An
            // after-install request queues the after-install page on the thread pool.
            notificationWindow = new NotificationWindow();
            notificationWindow.ShowMiniGui += OnShowGui;
            notificationWindow.ShowAfterInstallPage += (s, a) => QueueOpeningAfterInstallPage();
            openActionHandler = new OpenActionHandler(new OpenActionExecutorProvider(mainWindow.UriHandler, mainWindow, embeddedWebBrowserWindowsManager));

            // The show-mini-GUI command-line switch opens the default view right away during
            // construction.
            if (CommandLineArguments.ContainsShowMiniGui(Environment.GetCommandLineArgs()))
            {
                ShowDefaultView();
            }
            // Preloading depends on the arguments and the setting. With the after-install switch,
            // the page is queued and the GUI preloaded at once. Otherwise the GUI is preloaded
            // after two minutes only when DefaultView is set and is not "spotlight". For
            // DefaultView null, `null == false` is false, so no preload is scheduled.
            if (CommandLineArguments.ContainsShowAfterInstallPage(Environment.GetCommandLineArgs()))
            {
                QueueOpeningAfterInstallPage();
                PreloadGui();
            }
            else if (OeSharedSettings.DefaultView?.ToLower().Equals("spotlight") == false)
            {
                DelayAction(TimeSpan.FromMinutes(2), PreloadGui);
            }

            // Providers must exist before InializeContextMenuProviders adds them, and the list
            // must be filled before AddContextMenuItems builds the first menu.
            CreateContextMenuProvider();
            InializeContextMenuProviders();
            AddContextMenuItems();

            InitializeTooltipProviders();
            CreateAndSetToolTipText();

            // Asks for the first AV status, which the AV context-menu provider reads through
            // avStatusDataProvider.
            avStatusDataProvider.RequestAvStatus();
            eventTrackerMessageReceiver = new EventTrackerSwitchMessageReceiver(this.messageBroker);

            // Subscribes to settings notifications last, after the menu providers exist, because a
            // DefaultView change rebuilds them.
            RegisterOesettings();
        }

        public NotifyIcon NotifyIcon { get; }

        /// <summary>
        /// Created on first access, so callers never see null; the same list instance is cleared
        /// and refilled when DefaultView changes.
        /// </summary>
        internal IList<IContextMenuEntryProvider> ContextMenuEntryProviders =>
            contextMenuEntryProviders ??
                (contextMenuEntryProviders = new List<IContextMenuEntryProvider>());        

        /// <summary>
        /// Lazily created list holding the tooltip providers in the order their lines appear in the
        /// tooltip.
        /// </summary>
        internal IList<IToolTipEntryProvider> TooltipEntryProviders
            => tooltipEntryProviders ?? (tooltipEntryProviders = new List<IToolTipEntryProvider>());

        /// <summary>
        /// Builds the three provider instances once. Later rebuilds of the provider list reuse
        /// these same objects instead of creating new ones.
        /// </summary>
        private void CreateContextMenuProvider()
        {
            avContextMenuProvider = new AvContextMenuProvider(openActionHandler, viewsRequester, avStatusDataProvider, acpMessageBroker, systrayIconStatusProvider);
            // The "show GUI" entry calls ExecuteGuiOpenAction, the same path as a left click on
            // the icon.
            showGuiContextMenuEntryProvider = new ShowGuiContextMenuEntryProvider((sender, args) => ExecuteGuiOpenAction());
            userLoginContextMenuProvider = new UserLoginContextMenuProvider(backendConnectionStateProvider, new UserLoginContextMenuFactory(connectWebAccessorFactory));
        }

        /// <summary>
        /// The AV provider is always added. The show-GUI and login entries are added only when
        /// DefaultView is empty, "connect" or "launcher", compared case-insensitively. For example,
        /// DefaultView "Spotlight" gives a menu with only the AV entries.
        /// </summary>
        private void InializeContextMenuProviders()
        {
            ContextMenuEntryProviders.Add(avContextMenuProvider);
            if (string.IsNullOrEmpty(OeSharedSettings.DefaultView)
                || OeSharedSettings.DefaultView.ToLower()
                    .Equals("connect")
                || OeSharedSettings.DefaultView.ToLower()
                    .Equals("launcher"))
            {
                ContextMenuEntryProviders.Add(showGuiContextMenuEntryProvider);
                ContextMenuEntryProviders.Add(userLoginContextMenuProvider);
            }
        }

        private void OnMainWindowActivated(object sender, EventArgs e)
        {
            htmlNotificationHandler?.HideHtmlNotifications(false); // bring the notification window to the back, once launcher is activated
        }

        private void OnEmbeddedBrowserWindowActivated(object sender, EventArgs e)
        {
            htmlNotificationHandler?.HideHtmlNotifications(false); // bring the notification window to the back, once oe embedded web bowser is activated
        }

        /// <summary>
        /// When the status is Custom, the tooltip comes from the external status and the providers'
        /// text is ignored. Any other status rebuilds the tooltip from the providers.
        /// </summary>
        private void OnSystrayIconStatusChanged(object sender, EventArgs eventArgs)
        {
            UpdateSysTrayIcon();
            if (systrayIconStatusProvider.SystrayIconStatus == SystrayIconStatus.Custom)
            {
                SetNotifyIconToolTipText(NotifyIcon, externalSystrayIconStatusProvider.ExternalSystrayIconStatus.TooltipText);
            }
            else
            {
                CreateAndSetToolTipText();
            }
        }

        /// <summary>
        /// Creates the hessy icon.
        /// </summary>
        /// <returns></returns>
        private NotifyIcon CreateNotifyIcon()
        {
            // The icon starts without an image; UpdateSysTrayIcon sets it in Display.
            return new NotifyIcon
            {
                ContextMenuStrip = new ContextMenuStrip { RenderMode = ToolStripRenderMode.Professional },
                Text = ResourcesEvreBexSystray.ProductName,
                Visible = false
            };
        }

        /// <summary>
        /// Initialises the systray icon.
        /// </summary>
        private void InitializeNotifyIcon()
        {
            // Attached in OnLoad, not in the constructor. Clicks and menu opening are handled only
            // once the form has loaded, and the icon becomes visible only in the Display call that
            // follows.
            NotifyIcon.ContextMenuStrip.Opening += ContextMenu_Opening;
            NotifyIcon.ContextMenuStrip.Opened += (sender, args) => OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Context Menu Open");
            NotifyIcon.MouseClick += SystrayIcon_Click;
        }

        /// <summary>
        /// Called when [show GUI].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnShowGui(object sender, EventArgs eventArgs)
        {
            ShowDefaultView();
        }

        /// <summary>
        /// Shows the GUI.
        /// </summary>
        private void ShowGui()
        {
            ((ILauncherWindow)mainWindow)?.Show();
        }

        /// <summary>
        /// Restores the GUI.
        /// </summary>
        private void RestoreGui()
        {
            ((ILauncherWindow)mainWindow)?.Restore();
        }

        /// <summary>
        /// Preloads the GUI.
        /// </summary>
        private void PreloadGui()
        {
            // Only a LazyWebguiHost main window supports preloading; any other window type makes
            // this a no-op.
            var lazeWebGuiHost = mainWindow as LazyWebguiHost;
            if (lazeWebGuiHost != null)
            {
                // Preload is marshalled to the UI thread because callers include timer callbacks.
                UiThreadHelper.InvokeUiThread(() => lazeWebGuiHost.Preload());
            }
        }
        /// <summary>
        /// Each call creates its own OneShotTimer and fires the action once after the delay. If the
        /// icon has been disposed by then, the action is skipped.
        /// </summary>
        private void DelayAction(TimeSpan delay, Action action)
        {
            var timer = new OneShotTimer();
            timer.Elapsed += (sender, args) =>
            {
                if (disposed) return;

                action();
            };

            timer.Start(delay);
        }

        private void StartHandlingIpms()
        {
            // When Spotlight is active at this moment, IPM handling is not started at all, and
            // nothing in this class tries again later.
            if (spotlightDetector.IsActive())
            {
                logger.Value.Debug("Not possible to subscribe for IPM's because Spotlight is active.");
                return;
            }

            // Subscribes first, then processes IPMs that were already pending.
            ipmHandler.SubscribeToIpms();
            ipmHandler.ProcessPendingIpms();
        }

        /// <summary>
        /// Handles the FormClosing event of the SystrayIcon control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystrayIcon_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Hides the tray icon as the form closes, before disposal removes it.
            NotifyIcon.Visible = false;
        }

        /// <summary>
        /// Handles the Click event of the SystrayIcon control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystrayIcon_Click(object sender, MouseEventArgs e)
        {
            // Only left clicks open the GUI; right clicks are left to the context menu.
            if (e.Button != MouseButtons.Left)
                return;
            ExecuteGuiOpenAction();
        }

        /// <summary>
        /// Opens systray ui of the application configured as default view via <see cref="SendOpenViewsRequest"/>. If no default application is
        ///  (similar as default application configured) the launcher is opened.
        /// </summary>
        /// <param name="source">Source paramter will be passed with additional request parameters and is used to log  
        /// who has requested the opening of the systray ui (eg launcherSetup) via views data.</param>
        private void ShowDefaultView(string source = null)
        {
            // Empty, "connect" or "launcher" (any case) show the built-in launcher window on the
            // UI thread. Any other value is treated as an app id and requested through the
            // launcher's "/views" resource.
            string defaultView = OeSharedSettings.DefaultView;
            if (string.IsNullOrEmpty(defaultView) || defaultView.ToLower().Equals("connect") ||
                defaultView.ToLower().Equals("launcher"))
            {
                UiThreadHelper.InvokeUiThread(ShowGui);
            }
            else
            {
                SendOpenViewsRequest(defaultView, source);
            }
        }

        /// <summary>
        /// POSTs an "app" resource to the launcher's "/views" with the app id, the logged-on user's
        /// SID and extra parameters. A null source or icon identifier is sent as an empty string,
        /// so the dictionary never holds null.
        /// </summary>
        private void SendOpenViewsRequest(string appId, string source)
        {
            var additionalRequestParameter = new Dictionary<string, string>
            {
                { "source", source ?? string.Empty},
                { "systrayIconIdentifier", systrayIconStatusProvider.SystrayIconIdentifier ?? string.Empty},
            };

            var request = Request.Create<ApplicationUserRelationInformation>("POST", "launcher", "/views",
                new Resource<ApplicationUserRelationInformation>
                {
                    Type = "app",
                    Attributes = new ApplicationUserRelationInformation
                    {
                        Id = appId,
                        UserSid = SessionUtils.GetLoggedOnUserSid(),
                        AdditionalParameters = additionalRequestParameter
                    }
                });

            acpMessageBroker.DispatchRequest(request, response =>
            {
                // A 404 is retried after two seconds through ShowDefaultView, which re-reads
                // DefaultView, so a setting changed in the meantime is honoured. The retries
                // continue on every 404 until the icon is disposed.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    logger.Value.Info(
                        "Default View could not be open, because resource was not available. Retrying in 2 seconds");
                    DelayAction(TimeSpan.FromSeconds(2), () => ShowDefaultView(source));
                    return;
                }

                // Any status other than 200 or 201 falls back to showing the launcher window. A
                // 200 or 201 needs no further action here.
                if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created)
                {
                    logger.Value.Warn(
                        "Not able to open ui of '{1}' due to error '{0}'. Launcher will be opened as default.",
                        response.StatusCode,
                        appId);
                    UiThreadHelper.InvokeUiThread(ShowGui);
                }
            });

        }

        internal void Display()
        {
            // The icon image is set before the shown event is signalled and before the icon is
            // made visible, so the icon never appears without an image.
            UpdateSysTrayIcon();
            notifyIconShownEvent.Set();
            NotifyIcon.Visible = true;
        }

        private void QueueOpeningAfterInstallPage()
        {
            // After install page is usually opened within 7 seconds and would block the whole launcher.
            // Therefore this operation is queued in threadpool
            ThreadPool.QueueUserWorkItem(o =>
            {
                // The accessor is looked up by the section name it then opens.
                IConnectWebAccessor accessor = connectWebAccessorFactory.GetAccessor("afterinstall");

                // The page opens embedded, with the source set to "launcher" and the bundle id
                // taken from the shared settings.
                var connectWebOpenParameters = new ConnectWebParameters
                {
                    Section = "afterinstall",
                    Target = "embedded",
                    Source = "launcher",
                    ExtraParams = new Dictionary<string, string>
                    {
                        {"bundleId", OeSharedSettings.AfterInstallBundleId}
                    }
                };
                accessor.Open(connectWebOpenParameters);
            });
        }

        /// <summary>
        /// Subscribes for messages at connect.
        /// </summary>
        private void SubscribeForMessages()
        {
            // Every handler is marshalled to the UI thread through UiThreadHelper.InvokeUiThread
            // and wrapped in Catch.All before calling its Handle method, because they touch the
            // NotifyIcon, message boxes or the form.
            messageBroker.RegisterMessageHandler((message, session, acl) =>
            {
                UiThreadHelper.InvokeUiThread(() => Catch.All(() => HandleShowBalloonTipMessage(message)));
            }, "SHOW.BALLOON_TIP");
            messageBroker.RegisterMessageHandler((message, session, acl) =>
            {
                UiThreadHelper.InvokeUiThread(() => Catch.All(() => HandleShowMessage(message)));
            }, "INSTALLSERVICE.SHOWMESSAGE");

            messageBroker.RegisterMessageHandler((message, session, acl) =>
            {
                UiThreadHelper.InvokeUiThread(() => Catch.All(() => HandleSuccessfullyLoggedInMessage()));
            }, "SYSTRAY.SUCCESSFULLY_LOGGED_IN");

            messageBroker.RegisterMessageHandler((message, session, acl) =>
            {
                UiThreadHelper.InvokeUiThread(() => Catch.All(() => HandleExecuteInUserContextMessage(message)));
            }, "SYSTRAY.EXECUTE_IN_USER_CONTEXT");

            messageBroker.RegisterMessageHandler((message, session, acl) =>
            {
                UiThreadHelper.InvokeUiThread(() => Catch.All(() => HandleStopSystrayMessage(message)));                
            }, "SYSTRAY.STOP");
        }

        private void RegisterMessages()
        {
            // Registers the message descriptors with MessageSerializer before SubscribeForMessages
            // adds the handlers for these message types.
            MessageSerializer.RegisterMessages(ServicesInfoMessages.MessageDescriptors);
            MessageSerializer.RegisterMessages(SystrayMessages.MessageDescriptors);
            MessageSerializer.RegisterMessages(AvConnectorMessages.MessageDescriptors);
            MessageSerializer.RegisterMessage(ServiceInstallerMessages.ShowMessageDescriptor);
            MessageSerializer.RegisterMessage(NotifMessages.NotifMessageDescriptor);
            MessageSerializer.RegisterMessage(ShowBalloonTipMessages.ShowBalloonTipDescriptor);
        }
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            // Guarded by disposed so a second Dispose call skips this block. The order matters.
            // Unsubscribing happens while the communicator is still connected, before the proxy is
            // disposed. The shown event is closed last, and disposed is set only after every step
            // has run.
            if (isDisposing && !disposed)
            {
                NotifyIcon.Dispose();

                if (communicatorClientProxy.IsConnected)
                {
                    UnsubscribeFromMessages();
                }
                DisposeMainWindow();
                communicatorClientProxy.Dispose();

                if (htmlNotificationHandler != null)
                {
                    htmlNotificationHandler.Dispose();
                    htmlNotificationHandler = null;
                }

                // Only tooltip providers that implement IDisposable are disposed; the context-menu
                // providers are not touched here.
                foreach (IToolTipEntryProvider provider in TooltipEntryProviders)
                {
                    (provider as IDisposable)?.Dispose();                            
                }
                notifyIconShownEvent.Close();

                disposed = true;
            }

            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Dispose the main window of the systrayApp. The main window is implemented natively or as webgui host.
        /// </summary>
        private void DisposeMainWindow()
        {
            (mainWindow as IDisposable)?.Dispose();
            // Cleared so later code sees no main window; the null-conditional calls in ShowGui and
            // RestoreGui then do nothing.
            mainWindow = null;
        }

        /// <summary>
        /// Unsubscribes the systray icon to all registered messages.
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            // Rechecks the connection even though Dispose already checks it, so the method is a
            // no-op when called while disconnected.
            if (!communicatorClientProxy.IsConnected)
            {
                return;
            }

            communicatorClientProxy.TryUnsubscribeMessage("NOTIF.MESSAGE");
            communicatorClientProxy.TryUnsubscribeMessage("SYSTRAY.SUCCESSFULLY_LOGGED_IN");
            communicatorClientProxy.TryUnsubscribeMessage("SYSTRAY.EXECUTE_IN_USER_CONTEXT");
        }

        /// <summary>
        /// Update the SystrayIcon based on current system state.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public void UpdateSysTrayIcon()
        {
            // The icon is chosen fresh from the current status on every call.
            NotifyIcon.Icon = GetCurrentIcon();
        }

        /// <summary>
        /// Creates the text to display when user hovers over the icon in notifcation area.
        /// </summary>
        private string CreateNotifyIconTooltipText()
        {
            // Each provider contributes its lines in list order, one per line. For example, "A"
            // from the first provider and "B", "C" from the second give "A", "B", "C" joined by
            // Environment.NewLine. TrimEnd drops the newline after the last line.
            var tooltipBuilder = new StringBuilder();

            foreach (IToolTipEntryProvider provider in TooltipEntryProviders)
            {
                foreach (string text in provider.TooltipItemTexts)
                {
                    tooltipBuilder.AppendLine(text);
                }
            }

            return tooltipBuilder.ToString().TrimEnd();
        }

        private Icon GetCurrentIcon()
        {
            Icon icon;

            // A Custom status uses the external icon only when it loads. If it fails, control
            // falls through to the defaults, and because Custom is not Closed the open-umbrella
            // icon is used.
            if (systrayIconStatusProvider.SystrayIconStatus == SystrayIconStatus.Custom && TryGetCustomIcon(out icon))
            {
                return icon;
            }

            // Use default icons
            string archive = (systrayIconStatusProvider.SystrayIconStatus == SystrayIconStatus.Closed) ?
                "oe-icon-umbrella-closed.ico" : "oe-icon-umbrella-open.ico";

            return ResourceHelper.GetIcon(Assembly.GetExecutingAssembly(), archive, IconType.Small);
        }

        /// <summary>
        /// Returns true only when the external status carries custom icon data and both the
        /// signature check and the load finish without throwing. Any exception is logged as a
        /// warning and gives false, leaving icon null.
        /// </summary>
        private bool TryGetCustomIcon(out Icon icon)
        {
            icon = null;

            try
            {
                CustomIconData customIconData = externalSystrayIconStatusProvider.ExternalSystrayIconStatus?.CustomIcon;
                if (customIconData == null)
                {
                    return false;
                }

                string iconPath = customIconData.Path;
                string iconSignaturePath = customIconData.SignaturePath;

                // The read-access handle from FileLockHandle.SetReadAccess is held across both the
                // signature validation and the icon load, so both use the same file state.
                using (FileLockHandle.SetReadAccess(iconPath))
                {
                    rsaSignatureValidator.Validate(iconPath, iconSignaturePath);
                    icon = ResourceHelper.GetIcon(iconPath, IconType.Small);
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Value.Warn("Unable to get custom icon : " + ex.Message);
            }
            return false;
        }        

        /// <summary>
        /// Handles the MenuStrip.Opening event of the NotifyIcon control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void ContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // Locks on the Items collection, the same lock ReloadContextMenuItems takes, so a
            // rebuild triggered by an AV status update cannot interleave with this one.
            lock (NotifyIcon.ContextMenuStrip.Items)
            {
                RemoveAllMenuItems();
                AddContextMenuItems();
                // Cancelling on an empty item list stops an empty menu from appearing, for example
                // when every provider currently has no entries.
                e.Cancel = (NotifyIcon.ContextMenuStrip.Items.Count == 0);
            }
        }

        /// <summary>
        /// Adds the context menu items.
        /// </summary>
        internal void AddContextMenuItems()
        {
            // A separator is added before a provider's items only if the last provider that
            // contributed items has ShowSeparator set. Providers with no items are skipped and do
            // not become lastProvider. Example: A (separator, 2 items), B (0 items), C (1 item)
            // gives A1, A2, separator, C1.
            IContextMenuEntryProvider lastProvider = null;
            ToolStripItemCollection stripItems = NotifyIcon.ContextMenuStrip.Items;
            foreach (IContextMenuEntryProvider provider in ContextMenuEntryProviders)
            {
                IList<ContextMenuEntry> menuItems = provider.ContextMenuItems;
                if (!menuItems.Any())
                {
                    continue;
                }

                if (lastProvider != null && lastProvider.ShowSeparator)
                {
                    stripItems.Add(new ToolStripSeparator());
                }

                foreach (ContextMenuEntry entry in menuItems)
                {
                    // Menu items are built by ContextMenuEntryFactory, which also receives the app
                    // events sender.
                    stripItems.Add(ContextMenuEntryFactory.CreateMenuItem(entry, appEventsSender));
                }

                lastProvider = provider;
            }
           
        }

        /// <summary>
        /// Removes all menu items.
        /// </summary>
        internal void RemoveAllMenuItems()
        {
            NotifyIcon.ContextMenuStrip.Items.Clear();
        }

        /// <summary>
        /// Handles the STOP message.
        /// </summary>
        /// <param name="message">The received message.</param>
        private void HandleStopSystrayMessage(Message message)
        {
            // The success response is dispatched before Close so it goes out before the form
            // closes and is disposed.
            messageBroker.DispatchResponseAsync(Message.CreateResponse(message.Id, "SYSTRAY.STOP.SUCCESS"), null);
            
            Close();
        }

        /// <summary>
        /// Starts the requested process in the user context.
        /// </summary>
        /// <param name="message">The received message.</param>
        private void HandleExecuteInUserContextMessage(Message message)
        {
            // Messages that are not an ExecuteInUserContextCommand are ignored, and no response is
            // sent for them.
            var executeInformation = message as Message<ExecuteInUserContextCommand>;
            if (executeInformation == null)
            {
                return;
            }
            UiThreadHelper.InvokeFromActiveWindow(() =>
            {
                try
                {
                    // The success response carrying the process id is sent as soon as the process
                    // starts, before waiting up to timeout for its main window. A window that
                    // never appears therefore does not turn success into failure.
                    IProcess process =
                        processStarter.Start(executeInformation.Parameters.Path, executeInformation.Parameters.Arguments);
                    var executionSuccessMessage =
                        Message.CreateResponse(message.Id, "SYSTRAY.EXECUTE_IN_USER_CONTEXT.SUCCESS",
                            new ExecuteInUserContextSuccessCommand(process.Id));
                    messageBroker.DispatchResponseAsync(executionSuccessMessage, null);
                    IntPtr mainWindow = ProcessUtils.GetMainWindow(process, timeout);
                    // IntPtr.Zero means no main window was found within the timeout, and nothing
                    // is activated.
                    if (mainWindow != IntPtr.Zero)
                    {
                        WindowUtils.ActivateWindow(mainWindow);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from starting the process, sending the response or finding the
                    // window is logged and answered with a FAILED response that carries the
                    // exception message.
                    logger.Value.Error(e, "Error while starting '{0}' in user context.",
                        executeInformation.Parameters.Path);
                    var executionFailedMessage =
                        Message.CreateResponse(message.Id, "SYSTRAY.EXECUTE_IN_USER_CONTEXT.FAILED",
                            new ExecuteInUserContextFailedCommand { Error = e.Message });
                    messageBroker.DispatchResponseAsync(executionFailedMessage, null);
                }
            });
        }

        /// <summary>
        /// After Successful login -> shows balloon tip with 'login successful' message.
        /// </summary>
        private void HandleSuccessfullyLoggedInMessage()
        {
            ShowBalloonTip(ResourcesEvreBexSystray.LoginSuccessful);
        }

        private void HandleShowMessage(Message message)
        {
            // Only MessageBoxMessage payloads are handled; anything else is dropped without a
            // reply.
            var messageBoxMessage = message as Message<MessageBoxMessage>;
            if (messageBoxMessage == null)
            {
                return;
            }

            // The payload's numeric values are cast straight to the WinForms enums.
            // MessageBox.Show is modal, so the UI thread waits here until the user answers.
            DialogResult result = MessageBox.Show(
                messageBoxMessage.Parameters.MessageText,
                messageBoxMessage.Parameters.MessageTitle,
                (MessageBoxButtons)messageBoxMessage.Parameters.Buttons,
                (MessageBoxIcon)messageBoxMessage.Parameters.Icon,
                (MessageBoxDefaultButton)messageBoxMessage.Parameters.DefaultButton);

            // The reply echoes the request's MessageId and maps the DialogResult back to the
            // message's own DialogResult enum by cast.
            Message<MessageBoxResultMessage> replyMessage =
                Message.CreateResponse(message.Id, "INSTALLSERVICE.SHOWMESSAGE.RESULT",
                    new MessageBoxResultMessage
                    {
                        MessageId = messageBoxMessage.Parameters.MessageId,
                        UserChoice = (MessageBoxMessage.DialogResult)result
                    });
            messageBroker.DispatchResponseAsync(replyMessage, null);
        }

        private void HandleShowBalloonTipMessage(Message message)
        {
            var messageBoxMessage = message as Message<ShowBalloonTipCommand>;
            if (messageBoxMessage == null)
            {
                return;
            }

            ShowBalloonTip(messageBoxMessage.Parameters.Text);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Handlers are attached before Display makes the icon visible. The form is hidden and
            // kept out of the taskbar, so only the tray icon is seen.
            InitializeNotifyIcon();
            Visible = false;
            ShowInTaskbar = false;
            Display();
            base.OnLoad(e);

            SetNotificationAreaVisibility();
        }

        private void SetNotificationAreaVisibility()
        {
            if (!makeAlwaysVisibleInNotificationArea)
            {
                return;
            }
            // A result of None means the call succeeded; any other value is logged as a warning.
            NotifyIconExtensions.SetVisibiltyResult result = NotifyIconExtensions.SetAlwaysVisibleInNotificationArea(NotifyIcon);
            if (result != NotifyIconExtensions.SetVisibiltyResult.None)
            {
                logger.Value.Warn("Setting the icon to always visible failed: {0}", result);
            }
        }
        /// <summary>
        /// Registers the OE and AV tooltip providers in that order, which fixes the line order of
        /// the tooltip. Every provider's change event is routed to one handler.
        /// </summary>
        private void InitializeTooltipProviders()
        {
            TooltipEntryProviders.Add(new OeTooltipEntryProvider());
            TooltipEntryProviders.Add(new AvTooltipEntryProvider(acpMessageBroker, new OneShotTimer()));
            foreach (IToolTipEntryProvider provider in tooltipEntryProviders)
            {
                provider.TooltipTextChanged += TooltipProviderOnTooltipTextChanged;
            }
        }

        private void TooltipProviderOnTooltipTextChanged(object sender, EventArgs eventArgs)
        {
            // While the status is Custom the tooltip belongs to the external status provider, so
            // provider changes are ignored until the status changes back.
            if (systrayIconStatusProvider.SystrayIconStatus == SystrayIconStatus.Custom)
            {
                return;
            }
            CreateAndSetToolTipText();
        }

        private void CreateAndSetToolTipText()
        {
            string tooltipText = CreateNotifyIconTooltipText();
            SetNotifyIconToolTipText(NotifyIcon, tooltipText);
        }

        /// <summary>
        /// Set the text for the tooltip. By default the text has a maximum length of 64. The maximum can be exceeded
        /// using this undocumented method.
        /// </summary>
        private void SetNotifyIconToolTipText(NotifyIcon notifyIcon, string tooltipText)
        {
            // The tooltip is cut to 127 characters; the Windows tray tooltip buffer holds 128
            // characters including the terminating null. Newlines between provider lines count
            // towards this length.
            if (tooltipText.Length > 127)
            {
                logger.Value.Warn("Length of tooltip ({0}) exceeded limit of {1} characters and will be cut: {2}", tooltipText.Length, 127, tooltipText);
                tooltipText = tooltipText.Substring(0, 127);
            }

            // Writes the NotifyIcon's private "text" field directly, bypassing the public Text
            // setter and its shorter length limit.
            Type type = typeof(NotifyIcon);
            FieldInfo fieldInfo = type.GetField("text", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo addedField = type.GetField("added", BindingFlags.NonPublic | BindingFlags.Instance);

            // If either private field is missing in the WinForms version in use, the tooltip is
            // left unchanged and an error is logged.
            if (fieldInfo == null || addedField == null)
            {
                logger.Value.Error("Error while setting notification tooltip text.");
                return;
            }

            fieldInfo.SetValue(notifyIcon, tooltipText);
            // UpdateIcon is invoked only when the private "added" flag is true. Before the icon
            // has been added, the stored text takes effect when the icon is later shown.
            if ((bool)addedField.GetValue(notifyIcon))
            {
                type.GetMethod("UpdateIcon", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(notifyIcon, new object[] { true });
            }
        }

        private void ShowBalloonTip(string strToDisplay)
        {
            // Balloon tips are suppressed while Spotlight is active, and empty text is refused
            // with a warning.
            if (spotlightDetector.IsActive())
            {
                logger.Value.Debug("Not possible to show balloon tip because Spotlight is active.");
                return;
            }
            if (string.IsNullOrEmpty(strToDisplay))
            {
                logger.Value.Warn("ShowBalloonTip - string for tooltip is empty");
                return;
            }
            // Resource variables in the text are expanded against this assembly's resources before
            // display.
            strToDisplay = ExpandResourceVariables(strToDisplay);
            NotifyIcon.BalloonTipTitle = string.Empty;
            NotifyIcon.BalloonTipText = strToDisplay;
            NotifyIcon.BalloonTipIcon = ToolTipIcon.None;
            logger.Value.Info("showing balloon tooltip: " + strToDisplay);
            // Passes 5000 milliseconds as the balloon timeout.
            NotifyIcon.ShowBalloonTip((int)TimeSpan.FromSeconds(5).TotalMilliseconds);
        }

        private string ExpandResourceVariables(string text)
        {
            // Null or empty input yields an empty string without calling the expander.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            return ResourceStringExpander.Expand(ResourcesEvreBexSystray.ResourceManager, text);
        }

        private void RegisterOesettings()
        {
            // Every change to the launcher's "/oesettings" resource arrives at
            // OeSettingsNotificationHandler.
            acpMessageBroker.CreateSubscription<OeSettingsData>(new ResourceLocation("launcher", "/oesettings"),
                OeSettingsNotificationHandler);
        }

        private void OeSettingsNotificationHandler(Notification<OeSettingsData> notification)
        {
            // Notifications without a setting id are ignored. For the rest, the cached value of
            // that setting is cleared first, so the handlers that follow read the new value.
            if (notification == null || notification.Payload?.Data?.Id == null)
            {
                return;
            }

            OeSharedSettingsAccessor.Instance.ClearCache(notification.Payload.Data.Id);
            SetMixpanelProperties(notification);
            ApplyDefaultViewChangesOnContextMenu(notification);
        }

        private void SetMixpanelProperties(Notification<OeSettingsData> notification)
        {
            // Only the ExperimentId and ExperimentGroup settings are mirrored into the tracker's
            // common properties.
            if (notification.Payload.Data.Id != "ExperimentId" && notification.Payload.Data.Id != "ExperimentGroup")
            {
                return;
            }

            // A DELETE removes the property. Any other verb sets it only when a value is present,
            // so a non-DELETE without a value leaves the old property in place.
            if (notification.Verb == "DELETE")
            {
                var mixpanelEventTracker = OeMixpanelEventTracker.Instance;
                ((IDictionary<string, object>)mixpanelEventTracker.CommonProperties).Remove(notification.Payload.Data.Id);
            }
            else if (notification.Payload.Data.Attributes?.Value != null)
            {
                var mixpanelEventTracker = OeMixpanelEventTracker.Instance;
                ((IDictionary<string, object>)mixpanelEventTracker.CommonProperties)[notification.Payload.Data.Id] = notification.Payload.Data.Attributes.Value;
            }
        }

        private void ApplyDefaultViewChangesOnContextMenu(Notification<OeSettingsData> notification)
        {
            // A DefaultView change does not rebuild the menu at once; it requests a fresh AV
            // status and rebuilds when that update arrives.
            if (notification.Payload.Data.Id != "DefaultView")
            {
                return;
            }

            // Subscribes for a single update; the handler unsubscribes itself first.
            avStatusDataProvider.AvStatusUpdateReceived += AvStatusDataProvider_AvStatusUpdateReceived;
            avStatusDataProvider.RequestAvStatus();
        }

        private void AvStatusDataProvider_AvStatusUpdateReceived(object sender, EventArgs<AvStatusData> e)
        {
            // Unsubscribes before rebuilding so later AV updates do not trigger further rebuilds.
            // The provider list is then cleared and refilled under the new DefaultView rule.
            avStatusDataProvider.AvStatusUpdateReceived -= AvStatusDataProvider_AvStatusUpdateReceived;

            ContextMenuEntryProviders.Clear();
            InializeContextMenuProviders();
            ReloadContextMenuItems();
        }

        private void ReloadContextMenuItems()
        {
            // Takes the same lock as ContextMenu_Opening so this rebuild cannot interleave with
            // one started by opening the menu.
            lock (NotifyIcon.ContextMenuStrip.Items)
            {
                RemoveAllMenuItems();
                AddContextMenuItems();
            }
        }

        private void ExecuteGuiOpenAction()
        {
            // A visible launcher window is only restored. Otherwise the default view is opened
            // with "systemTrayIcon" as the source passed to the views request.
            if (((ILauncherWindow)mainWindow).IsVisible)
            {
                RestoreGui();
                return;
            }
            
            ShowDefaultView("systemTrayIcon");            
        }
    }
}
