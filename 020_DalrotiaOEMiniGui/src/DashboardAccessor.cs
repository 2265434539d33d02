/*
 * Opens the web dashboard by asking the communicator for a login link and then showing the
 * returned link in an embedded browser window or through the URI launcher. Calls such as
 * OpenDashboardMainPage build OpenDashboardParameters and pass them to OpenDashboard.
 * OpenDashboard sends an OTLU request when the proxy says the user can authenticate, and an ADLU
 * request otherwise. The reply arrives later as a message: CommunicatorProxy_MessageReceived looks
 * up its command in messageMap and runs the matching handler, which opens the link or falls back
 * to the localized default login page. Initialize must run first; until it stores a connected
 * proxy, OpenDashboard returns false and the administrator path does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.GUIHelpers;
using Dalrotia.OE.WinCore.Utility;
using ILauncherReadyInidicator = Dalrotia.OE.WinCore.ILauncherReadyInidicator; // (build) 121 holds a second copy

namespace Dalrotia.OE.MiniGui
{
    public partial class DashboardAccessor : IDashboardAccessor
    {
        /// <summary>
        /// Shared object behind Instance; null until the first read or until the internal setter
        /// replaces it.
        /// </summary>
        private static IDashboardAccessor instance;
        private readonly IUriLauncher uriLauncher;
        private readonly IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager;
        private readonly ILauncherReadyInidicator launcherReadyInidicator;
        /// <summary>
        /// Used only on the failure paths of OpenUri and of the two dashboard-opening methods.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Maps each command this object listens for to its handler. It is built once in
        /// Initialize, and its keys are also the subscription list used by SubscribeForMessages and
        /// UnscribeMessages.
        /// </summary>
        private Dictionary<string, Action<Message>> messageMap;
        /// <summary>
        /// Passed to the embedded browser window each time it is shown; stays null if SetUriHandler
        /// is never called.
        /// </summary>
        private IUriHandler uriHandler;

        internal DashboardAccessor(IUriLauncher uriLauncher, IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager, ILauncherReadyInidicator launcherReadyInidicator)
        {
            this.uriLauncher = uriLauncher;
            this.embeddedWebBrowserWindowsManager = embeddedWebBrowserWindowsManager;
            this.launcherReadyInidicator = launcherReadyInidicator;
        }

        /// <summary>
        /// Set by Initialize or the internal setter. While it is null, OpenDashboard returns false.
        /// </summary>
        internal ICommunicatorClientProxy CommunicatorProxy { get; set; }

        public static IDashboardAccessor Instance
        {
            get
            {
                // Created on the first read with the default launcher, embedded window manager and
                // ready indicator; later reads return that same object.
                return instance ?? (instance = new DashboardAccessor(UriLauncherFactory.Create(), new EmbeddedWebBrowserWindowsManager(), new LauncherReadyInidicator()));
            }

            internal set
            {
                instance = value;
            }
        }

        public void Initialize(ICommunicatorClientProxy communicatorProxy)
        {
            // A null proxy leaves the current proxy, map and subscriptions untouched.
            if (communicatorProxy == null)
            {
                return;
            }

            // The map is built only on the first call, so repeated Initialize calls keep the same
            // handler set.
            if (messageMap == null)
            {
                messageMap = new Dictionary<string, Action<Message>>
                {
                    ["AUTH.LOGIN.GENERATE_OTLU.SUCCESS"] = HandleOtluSuccessMessage,
                    ["AUTH.LOGIN.GENERATE_OTLU.ERROR"] = HandleOtluErrorMessage,
                    ["AUTH.LOGIN.GENERATE_ADLU.SUCCESS"] = HandleAdluSuccessMessage,
                    ["AUTH.LOGIN.GENERATE_ADLU.ERROR"] = HandleAdluErrorMessage,
                    ["SVC.EXTERNAL.OPENWEBRESOURCE"] = HandleOpenWebResource
                };
            }

            // Registers the descriptors for both login-link message families and for the
            // open-web-resource request; this runs on every call, not only the first.
            MessageSerializer.RegisterMessages(OneTimeLoginUrlMessages.MessageDescriptors);
            MessageSerializer.RegisterMessages(AnonymousDashboardLoginUrlMessages.MessageDescriptors);
            MessageSerializer.RegisterMessage(ServiceRequestMessages.OpenWebResourceDescriptor);

            // Detaches from the previous proxy first, which does nothing when that proxy is null.
            // Calling Initialize again, even with the same proxy, therefore does not leave the
            // handler attached twice.
            UnscribeMessages(CommunicatorProxy);

            CommunicatorProxy = communicatorProxy;
            SubscribeForMessages(communicatorProxy);
            // The embedded window manager gets the same proxy, after the subscriptions are in
            // place.
            embeddedWebBrowserWindowsManager.Initialize(communicatorProxy);
        }

        public void SetUriHandler(IUriHandler uriHandler)
        {
            this.uriHandler = uriHandler;
        }

        /// <summary>
        /// Both error replies fall back to the localized default login page in the secure browser;
        /// the message content is not read.
        /// </summary>
        private void HandleOtluErrorMessage(Message obj)
        {
            OpenDefaultUri();
        }

        private void HandleAdluErrorMessage(Message obj)
        {
            OpenDefaultUri();
        }

        private void CommunicatorProxy_MessageReceived(object sender, MessageReceivedEventArgs<Message> messageReceivedEventArgs)
        {
            // Commands without an entry in messageMap are ignored. Initialize builds messageMap
            // before it attaches this handler.
            if (messageMap.ContainsKey(messageReceivedEventArgs.Message.Command))
            {
                messageMap[messageReceivedEventArgs.Message.Command](messageReceivedEventArgs.Message);
            }
        }

        private void SubscribeForMessages(ICommunicatorClientProxy communicatorProxy)
        {
            if (communicatorProxy == null)
            {
                return;
            }

            communicatorProxy.MessageReceived += CommunicatorProxy_MessageReceived;
            // Per-command subscriptions are sent only while connected; when disconnected, only the
            // event handler is attached.
            if (communicatorProxy.IsConnectedToCommunicator)
            {
                foreach (var messageMapKey in messageMap.Keys)
                {
                    communicatorProxy.SubscribeForMessage(messageMapKey);
                }
            }
        }

        public void UnscribeMessages(ICommunicatorClientProxy communicatorProxy)
        {
            if (communicatorProxy == null)
            {
                return;
            }

            communicatorProxy.MessageReceived -= CommunicatorProxy_MessageReceived;
            // The messageMap check covers a call made before Initialize has built the map.
            if (communicatorProxy.IsConnectedToCommunicator && messageMap != null)
            {
                foreach (var messageMapKey in messageMap.Keys)
                {
                    // Unsubscribes from the same keys that SubscribeForMessages subscribed to.
                    communicatorProxy.TryUnsubscribeMessage(messageMapKey);
                }
            }
        }

        public bool OpenDashboard(OpenDashboardParameters parameters)
        {
            // Without a connected proxy nothing is sent and the caller gets false.
            if (CommunicatorProxy == null || !CommunicatorProxy.IsConnectedToCommunicator)
            {
                return false;
            }

            // Users the proxy reports as able to authenticate get an OTLU request; all others get
            // an ADLU request.
            var dashboardOpeningResult = (CanUserAuthenticate()
                ? OpenDashboardForAuthenticatedUser(parameters)
                : OpenDashboardForAnonymousUser(parameters));

            // True means only that the request was dispatched. The page opens later, when the
            // matching .SUCCESS message reaches its handler.
            return HandleOpeningDashboardResult(dashboardOpeningResult, parameters.Section);
        }

        private bool HandleOpeningDashboardResult(DashboardOpeningResult result, string section)
        {
            // A dispatch failure may show the local connection error page, and an exception opens
            // the default login page instead; both return false, and Success returns true.
            switch (result)
            {
                case DashboardOpeningResult.ConnectivityError:
                    HandleOpeningDashboardInternetFailure(section);
                    return false;
                case DashboardOpeningResult.GeneralError:
                    OpenDefaultUri();
                    return false;
                default:
                    return true;
            }
        }

        private void HandleOpeningDashboardInternetFailure(string section)
        {
            // With no section, no error page is shown.
            if (string.IsNullOrEmpty(section))
            {
                return;
            }

            var isOpenDashboard = section.Equals("dashboard", StringComparison.OrdinalIgnoreCase);
            var isOpenRegister = section.Equals("register", StringComparison.OrdinalIgnoreCase);
            var isOpenLogin = section.Equals("login", StringComparison.OrdinalIgnoreCase);
            var isOpenShop = section.Equals("appstore", StringComparison.OrdinalIgnoreCase);
            // Only these four sections, compared ignoring case, get the local error page. For
            // "Dashboard" it opens; for "afterinstall" nothing is shown and OpenDashboard just
            // returns false.
            if (isOpenDashboard || isOpenRegister || isOpenLogin || isOpenShop)
            {
                OpenConnectionErrorPage();
            }
        }

        private bool CanUserAuthenticate()
        {
            return CommunicatorProxy.CanUserAuthenticate();
        }

        public void OpenAfterInstallPage(Dictionary<string, string> extraParams)
        {
            // Targets the embedded window rather than the external browser; the result of
            // OpenDashboard is discarded.
            OpenDashboard(new OpenDashboardParameters
            {
                Section = "afterinstall",
                ExtraParams = extraParams,
                Target = "embedded"
            });
        }

        private void OpenDashboardForAdministrator(OpenDashboardParameters parameters, ulong administratorId)
        {
            // Same connection check as OpenDashboard, but it returns silently.
            if (CommunicatorProxy == null || !CommunicatorProxy.IsConnectedToCommunicator)
            {
                return;
            }

            // There is no anonymous fallback: if the user cannot authenticate, nothing is opened.
            if (CanUserAuthenticate())
            {
                // The administrator id goes into the OTLU request; the outcome is not passed back
                // to the caller.
                var dashboardOpeningResult = OpenDashboardForAuthenticatedUser(parameters, administratorId);
                HandleOpeningDashboardResult(dashboardOpeningResult, parameters.Section);
            }
        }

        public void OpenDashboardMainPage()
        {
            // The helpers below differ only in Section and Lightbox, and each discards the result
            // of OpenDashboard.
            OpenDashboard(new OpenDashboardParameters { Section = "dashboard" });
        }

        public void OpenDashboardProfile()
        {
            OpenDashboard(new OpenDashboardParameters { Section = "dashboard", Lightbox = "my-profile" });
        }

        public void OpenDashboardLoginPage()
        {
            OpenDashboard(new OpenDashboardParameters { Section = "login" });
        }

        public void OpenDashboardRegisterPage()
        {
            OpenDashboard(new OpenDashboardParameters { Section = "register" });
        }

        public void OpenDashboardInviteFriends()
        {
            OpenDashboard(new OpenDashboardParameters { Section = "dashboard", Lightbox = "share" });
        }

        public void OpenDashboardFeedback()
        {
            OpenDashboard(new OpenDashboardParameters { Section = "dashboard", Lightbox = "feedback" });
        }

        public void OpenAdministratorDashboardProfile(ulong administratorId)
        {
            OpenDashboardForAdministrator(new OpenDashboardParameters { Section = "dashboard" }, administratorId);
        }

        public void OpenConnectionErrorPage()
        {
            // The page is a file in the installation directory, opened through OpenLocalWebPage
            // rather than OpenSecureWebPage.
            var fileUri = GetUriForInternetConnectionFailPageLocalized();
            uriLauncher.OpenLocalWebPage(fileUri);
        }

        private void HandleOtluSuccessMessage(Message msg)
        {
            // The cast yields null for any other message type, and the handler then does nothing.
            var otluResponse = msg as Message<OneTimeLoginResponse>;
            if (otluResponse?.Parameters != null)
            {
                // The launcher is marked ready before the link is opened.
                SetLauncherReady(otluResponse.Parameters.Target);
                OpenUri(otluResponse.Parameters.OTLU, otluResponse.Parameters.Target, otluResponse.Parameters.WindowId);
            }
        }

        private void HandleAdluSuccessMessage(Message msg)
        {
            var adluResponse = msg as Message<AnonymousDashboardLoginResponse>;
            if (adluResponse?.Parameters != null)
            {
                SetLauncherReady(adluResponse.Parameters.Target);
                OpenUri(adluResponse.Parameters.ADLU, adluResponse.Parameters.Target, adluResponse.Parameters.WindowId);
                // Only the anonymous path starts polling for the user's registration, using the
                // token and timings from the reply.
                PeriodicallyCheckAnonymousUserRegistration(adluResponse);
            }
        }

        private void SetLauncherReady(string target)
        {
            // Any target other than exactly "embedded", including null, marks the launcher ready.
            if (target != "embedded")
            {
                launcherReadyInidicator.SetReady();
            }
        }

        private void HandleOpenWebResource(Message msg)
        {
            var msgOpenReq = msg as Message<OpenWebResourcePayload>;
            if (msgOpenReq?.Parameters != null)
            {
                // Only Section and ServiceId are taken from the request; the reply to the sender
                // depends on the result of OpenDashboard.
                var success = OpenDashboard(new OpenDashboardParameters { Section = msgOpenReq.Parameters.Section, Service = msgOpenReq.Parameters.ServiceId });
                if (success)
                {
                    // Both replies carry the request's Id.
                    CommunicatorProxy.DispatchMessage(Message.CreateResponse(msg.Id, "SVC.EXTERNAL.OPENWEBRESOURCE.SUCCESS"), null);
                }
                else
                {
                    CommunicatorProxy.DispatchMessage(Message.CreateResponse(msg.Id, "SVC.EXTERNAL.OPENWEBRESOURCE.ERROR"), null);
                }
            }
        }

        private void PeriodicallyCheckAnonymousUserRegistration(Message<AnonymousDashboardLoginResponse> message)
        {
            // No polling when the process owner's SID comes back null or empty.
            if (string.IsNullOrEmpty(SessionUtils.GetProcessOwnerUserSid()))
            {
                return;
            }

            // The second counts from the reply become TimeSpans; for example, 5 and 300 become
            // 00:00:05 and 00:05:00.
            CommunicatorProxy.PeriodicallyCheckAnonymousUserRegistration(message.Parameters.Token,
                TimeSpan.FromSeconds(message.Parameters.PollIntervalInSeconds),
                TimeSpan.FromSeconds(message.Parameters.PollTimeOutInSeconds));
        }

        private void OpenUri(string rawUri, string target, string windowId)
        {
            // A null, empty or relative link is logged and dropped; for null the log shows
            // "<null>".
            if (string.IsNullOrEmpty(rawUri) || !Uri.TryCreate(rawUri, UriKind.Absolute, out var uri))
            {
                logger.Value.Error("Can't get URI (is '{0}')", rawUri ?? "<null>");
                return;
            }

            // Embedded display needs the exact, case-sensitive target "embedded" and a manager;
            // everything else opens in the secure browser.
            if (target != null
                && target.Equals("embedded")
                && embeddedWebBrowserWindowsManager != null)
            {
                // Show runs on the UI thread while a briefly activated helper window is active
                // (see UiThreadHelper.InvokeFromActiveWindow).
                UiThreadHelper.InvokeFromActiveWindow(() => embeddedWebBrowserWindowsManager.Show(uri, uriHandler, windowId));
            }
            else
            {
                uriLauncher.OpenSecureWebPage(uri);
            }
        }

        private Uri GetDefaultUriForLoginPageLocalized()
        {
            // The product culture's short language form goes into the path of the fixed login
            // address.
            var language = OeProductInfo.Instance.Culture.GetShortLanguageWithDash();
            return new Uri($"https://my.portal.example/{language}#auth/login");
        }

        private Uri GetUriForInternetConnectionFailPageLocalized()
        {
            var culture = OeProductInfo.Instance.Culture;
            // For culture de-DE this is pages\de-DE\connection_error.html under the installation
            // directory.
            var filePath = OeProductInfo.Instance.MakeFullPathInInstallationDirectory($"pages\\{culture.Name}\\connection_error.html");
            var fallbackFilePath = OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\en-US\connection_error.html");

            // If the localized file is missing, the en-US copy is used; the existence of that copy
            // is not checked.
            if (!File.Exists(filePath))
            {
                return new Uri(fallbackFilePath, UriKind.Absolute);
            }

            return new Uri(filePath, UriKind.Absolute);
        }

        private DashboardOpeningResult OpenDashboardForAnonymousUser(OpenDashboardParameters parameters)
        {
            try
            {
                var adluMessage = CreateAdluMessage(parameters);
                var dispatchResult = CommunicatorProxy.SendMessageWithoutAuthentication(adluMessage, null);

                // A failed dispatch counts as a connectivity error; an exception thrown while
                // building or sending counts as a general error.
                return dispatchResult.Success ? DashboardOpeningResult.Success : DashboardOpeningResult.ConnectivityError;
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Unable to get dashboard Uri.");
                return DashboardOpeningResult.GeneralError;
            }
        }

        private void OpenDefaultUri()
        {
            uriLauncher.OpenSecureWebPage(GetDefaultUriForLoginPageLocalized());
        }

        private DashboardOpeningResult OpenDashboardForAuthenticatedUser(OpenDashboardParameters parameters,
            ulong? administratorId = null)
        {
            try
            {
                var otluMessage = CreateOtluMessage(parameters, administratorId);
                var dispatchResult = CommunicatorProxy.SendMessageWithAuthentication(otluMessage, null);

                // Same result mapping as the anonymous path, but the message is sent with
                // authentication.
                return dispatchResult.Success ? DashboardOpeningResult.Success : DashboardOpeningResult.ConnectivityError;
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Unable to get dashboard Uri.");
                return DashboardOpeningResult.GeneralError;
            }
        }

        private Message CreateAdluMessage(OpenDashboardParameters parameters)
        {
            // A fixed partner id, added only to ADLU requests.
            const string partnerId = "dalrotia";

            // Unlike the OTLU request, this one carries the device id and partner id and has no
            // administrator id.
            return Message.CreateRequest("AUTH.LOGIN.GENERATE_ADLU",
                new AnonymousDashboardLoginUrlData
                {
                    DeviceId = DeviceInformation.Instance.DeviceId,
                    Section = parameters.Section,
                    Service = parameters.Service,
                    Slider = parameters.Slider,
                    Lightbox = parameters.Lightbox,
                    ExtraParameters = parameters.ExtraParams,
                    Target = parameters.Target,
                    WindowId = parameters.WindowId,
                    PartnerId = partnerId
                });
        }

        private Message CreateOtluMessage(OpenDashboardParameters parameters, ulong? administratorId = null)
        {
            // AdministratorId is null except on the administrator path.
            return Message.CreateRequest("AUTH.LOGIN.GENERATE_OTLU",
                new OneTimeLoginUrlData
                {
                    Section = parameters.Section,
                    Service = parameters.Service,
                    Slider = parameters.Slider,
                    Lightbox = parameters.Lightbox,
                    AdministratorId = administratorId,
                    ExtraParameters = parameters.ExtraParams,
                    Target = parameters.Target,
                    WindowId = parameters.WindowId
                });
        }

        /// <summary>
        /// Outcome of sending a login-link request, read by HandleOpeningDashboardResult.
        /// </summary>
        private enum DashboardOpeningResult
        {
            Success,
            ConnectivityError,
            GeneralError
        }
    }
}
