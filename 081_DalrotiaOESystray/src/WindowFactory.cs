/*
 * Builds the launcher main window and the handlers that process URIs, protocol commands and open
 * actions. Each handler is built once and kept in a static field, so repeated calls share the same
 * instances and ignore the arguments passed after the first build. Create fixes the order: the URI
 * handler is registered with the URI opener, the lazily created web GUI window gets that URI
 * handler, and only then is the protocol handler initialized with the window and the call message
 * handler wired to it. GetOpenActionHandler reuses the same cached URI handler and needs a window
 * that Create has already returned.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using System;
using Dalrotia.Acp;
using Dalrotia.OE.Ui;
using UriLauncherFactory = Dalrotia.OE.MiniGui.UriLauncherFactory; // (build) the MiniGui (020) holds it

namespace Dalrotia.OE.Systray
{
    /// <summary>
    /// The window factory.
    /// </summary>
    public class WindowFactory
    {
        /// <summary>
        /// Shared by the URI handler, the protocol URI handler and the call message handler; every
        /// path obtains it through GetAoeProtocolHandler.
        /// </summary>
        private static IAoeProtocolHandler theAoeProtocolHandler;

        private static IAoeProtocolParser theAoeProtocolParser;

        private static UriHandler theUriHandler;

        private static AoeUriHandler theAoeUriHandler;

        private static AoeCallMessageHandler theAoeCallMessageHandler;

        private static IOpenActionHandler theOpenActionHandler;

        public static ILauncherMainWindow Create(
            IMessageBroker messageBroker,
            IAcpMessageBroker acpMessageBroker,
            IGlobalResourceProvider globalResourceProvider,
            IBackendConnectionStateProvider backendConnectionStateProvider,
            IViewsRequester viewsRequester,
            IUriOpener uriOpener,
            IConnectWebAccessorFactory connectWebAccessorFactory,
            ISynchronizedAcpRequester synchronizedAcpRequester,
            IAppEventsSender appEventsSender)
        {
            var uriHandler = GetUriHandler(messageBroker, viewsRequester, acpMessageBroker, uriOpener, connectWebAccessorFactory);
            // The opener receives the handler before any window exists, so URIs it opens from here
            // on go through the cached handler chain.
            uriOpener.SetUriHandler(uriHandler);

            // Returns the same instance already built inside GetUriHandler, so initializing it
            // below also affects URI handling.
            var aoeProtocolHandler = GetAoeProtocolHandler(messageBroker, viewsRequester, acpMessageBroker, uriOpener, connectWebAccessorFactory);
            var launcherMainWindow = CreateWebGuiWindow(acpMessageBroker, uriHandler, synchronizedAcpRequester, appEventsSender);
            // Runs after the window is created because the protocol handler needs the window,
            // while the window itself needed the URI handler first.
            aoeProtocolHandler.Initialize(launcherMainWindow);

            // Built only on the first Create; a later Create with a new window keeps the handler
            // tied to the first window.
            CreateAoeCallMessageHandler(messageBroker, launcherMainWindow, viewsRequester, acpMessageBroker, uriOpener, connectWebAccessorFactory);

            return launcherMainWindow;
        }

        public static IOpenActionHandler GetOpenActionHandler(
            IMessageBroker messageBroker,
            IViewsRequester viewsRequester,
            ILauncherMainWindow launcherMainWindow,
            IAcpMessageBroker acpMessageBroker,
            IUriOpener uriOpener,
            IConnectWebAccessorFactory connectWebAccessorFactory,
            IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager)
        {
            // Once built, later calls return the cached handler and ignore the window and browser
            // manager passed in.
            if (theOpenActionHandler != null)
            {
                return theOpenActionHandler;
            }

            var openExecutorProvider = new OpenActionExecutorProvider(GetUriHandler(messageBroker, viewsRequester, acpMessageBroker, uriOpener, connectWebAccessorFactory), launcherMainWindow, embeddedWebBrowserWindowsManager);
            theOpenActionHandler = new OpenActionHandler(openExecutorProvider);

            return theOpenActionHandler;
        }

        private static IUriHandler GetUriHandler(IMessageBroker messageBroker, IViewsRequester viewsRequester, IAcpMessageBroker acpMessageBroker, IUriOpener uriOpener, IConnectWebAccessorFactory connectWebAccessorFactory)
        {
            if (theUriHandler == null)
            {
                // Building the URI handler also builds, or reuses, the protocol handler and its
                // URI handler.
                theUriHandler = new UriHandler(GetAoeUriHandler(GetAoeProtocolHandler(messageBroker, viewsRequester, acpMessageBroker, uriOpener, connectWebAccessorFactory)), UriLauncherFactory.Create());
            }

            return theUriHandler;
        }

        private static IAoeUriHandler GetAoeUriHandler(IAoeProtocolHandler aoeProtocolHandler)
        {
            if (theAoeUriHandler == null)
            {
                theAoeUriHandler = new AoeUriHandler(aoeProtocolHandler, GetAoeProtocolParser());
            }

            return theAoeUriHandler;
        }

        private static IAoeProtocolHandler GetAoeProtocolHandler(IMessageBroker messageBroker, IViewsRequester viewsRequester, IAcpMessageBroker acpMessageBroker, IUriOpener uriOpener, IConnectWebAccessorFactory connectWebAccessorFactory)
        {
            if (theAoeProtocolHandler == null)
            {
                // All command handlers and executors are built here once with the first caller's
                // broker, opener and views requester; later calls return this instance.
                theAoeProtocolHandler = new AoeProtocolHandler(
                    viewsRequester,
                    new AcceptRemoteCommandHandler(new FileDownloaderFactory(), new ProcessStarter(), SystemIOWrapper.Instance, messageBroker),
                    new LicenseChangeHandler(messageBroker, DeviceInformation.Instance, new System.Lazy<ILogger>(() => LoggerFacade.GetLogger(typeof(LicenseChangeHandler).FullName))),
                    new DeployInstallActionExecutor(uriOpener, new DeployRequestSender(messageBroker, OeMixpanelEventTracker.Instance)),
                    new SpecialActionExecutor(acpMessageBroker),
                    connectWebAccessorFactory,
                    acpMessageBroker);
            }

            return theAoeProtocolHandler;
        }

        private static IAoeProtocolParser GetAoeProtocolParser()
        {
            if (theAoeProtocolParser == null)
            {
                theAoeProtocolParser = new AoeProtocolParser();
            }

            return theAoeProtocolParser;
        }

        private static void CreateAoeCallMessageHandler(IMessageBroker messageBroker, ILauncherMainWindow launcherMainWindow, IViewsRequester viewsRequester, IAcpMessageBroker acpMessageBroker, IUriOpener uriOpener, IConnectWebAccessorFactory connectWebAccessorFactory)
        {
            if (theAoeCallMessageHandler == null)
            {
                // The protocol parser is the same cached instance that GetAoeUriHandler uses.
                theAoeCallMessageHandler = new AoeCallMessageHandler(
                    GetAoeProtocolHandler(messageBroker, viewsRequester, acpMessageBroker, uriOpener, connectWebAccessorFactory),
                    messageBroker,
                    launcherMainWindow,
                    GetAoeProtocolParser());
            }
        }

        private static ILauncherMainWindow CreateWebGuiWindow(IAcpMessageBroker acpMessageBroker, IUriHandler uriHandler, ISynchronizedAcpRequester synchronizedAcpRequester, IAppEventsSender appEventsSender)
        {
            // Creates a new LazyWebguiHost on every call; unlike the handlers, the window is not
            // cached.
            return new LazyWebguiHost(acpMessageBroker, uriHandler, synchronizedAcpRequester, appEventsSender);
        }
    }
}
