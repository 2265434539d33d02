/*
 * Requests one-time login URLs from a communicator service and opens the returned address in the
 * default browser. Initialize maps three incoming command names to handlers and subscribes the
 * proxy to them, and CommunicatorProxy_MessageReceived routes each incoming message through that
 * map. When the backend is not connected, the request is wrapped in a retry action stored under a
 * tick-count id, and a registration page command carrying that id is dispatched. A later
 * registration-success message echoing the same id replays the request, while a failure or a
 * mismatch drops it. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.ServiceModel;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.MiniGui.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    public class OneTimeLoginUrlManager
    {
        private static Dalrotia.OE.WinCore.Interface.ILogger logger;
        /// <summary>
        /// Id of the pending registration retry; null before any store, empty string after a clear.
        /// </summary>
        private static string actionId;
        /// <summary>
        /// Retry stored by StoreRegistrationSuccessAction; only one can be pending, since each
        /// store replaces the previous one.
        /// </summary>
        private static Action registerSuccessAction;
        /// <summary>
        /// Maps command names to handlers; built once by the first Initialize with a non-null
        /// proxy. Its keys are also the subscription list, so subscribing and unsubscribing rely on
        /// it existing.
        /// </summary>
        private static Dictionary<string, Action<Dalrotia.OE.WinCore.Interface.Message>> messageMap;

        internal static Dalrotia.OE.Communicator.Interface.ICommunicatorClientProxy CommunicatorProxy { get; set; }

        /// <summary>Logger singleton</summary>
        public static Dalrotia.OE.WinCore.Interface.ILogger Logger
        {
            get
            {
                return OneTimeLoginUrlManager.logger ?? (OneTimeLoginUrlManager.logger = Dalrotia.OE.WinCore.Utility.LoggerFacade.GetCurrentClassLogger());
            }
        }

        internal static string ActionId
        {
            get
            {
                return OneTimeLoginUrlManager.actionId;
            }
        }

        /// <summary>
        /// A null proxy returns at once, leaving the current proxy and the map as they were.
        /// </summary>
        public static void Initialize(Dalrotia.OE.Communicator.Interface.ICommunicatorClientProxy communicatorProxy)
        {
            if (communicatorProxy == null)
                return;

            if (messageMap == null)
            {
                messageMap = new Dictionary<string, Action<Dalrotia.OE.WinCore.Interface.Message>>();
                messageMap["DEV.REGISTRATION.SUCCESSFUL"] = OnRegistrationSuccessful;
                messageMap["DEV.REGISTRATION.FAILED"] = OnRegistrationFailed;
                messageMap["AUTH.LOGIN.GENERATE_OTLU.SUCCESS"] = OpenOneTimeLoginUrl;
            }

            // The old proxy is detached first so the handler is never attached to two proxies; on
            // the first call CommunicatorProxy is null and this does nothing.
            UnscribeMessages(CommunicatorProxy);
            CommunicatorProxy = communicatorProxy;

            SubscribeForMessages(communicatorProxy);
            Dalrotia.OE.WinCore.MessageSerializer.RegisterMessage(Dalrotia.OE.MiniGui.OneTimeLoginUrlMessages.LoginGenerateOneTimeLoginUrlDescriptor);
            Dalrotia.OE.WinCore.MessageSerializer.RegisterMessages(Dalrotia.OE.WinCore.Interface.ShowRegistrationPageMessage.MessageDescriptors);
        }

        /// <summary>
        /// Dropping the pending retry keeps a later success message from replaying it.
        /// </summary>
        private static void OnRegistrationFailed(Dalrotia.OE.WinCore.Interface.Message obj)
        {
            OneTimeLoginUrlManager.ClearRegistrationAction();
        }

        /// <summary>
        /// The stored retry runs only for a registration-command message whose UniqueId equals the
        /// current ActionId.
        /// </summary>
        private static void OnRegistrationSuccessful(Dalrotia.OE.WinCore.Interface.Message msg)
        {
            var m = msg as Dalrotia.OE.WinCore.Message<Dalrotia.OE.WinCore.Interface.ShowRegistrationPageCommand>;
            if (m != null && m.Parameters.UniqueId == ActionId && registerSuccessAction != null)
            {
                var action = registerSuccessAction;
                // Cleared before invoking because the retry calls RequestOneTimeLoginUrl, which
                // may store a new action and id; clearing afterwards would wipe that new pending
                // state.
                OneTimeLoginUrlManager.ClearRegistrationAction();
                action();
                return;
            }

            // A success message of another type or id still discards the pending retry.
            OneTimeLoginUrlManager.ClearRegistrationAction();
        }

        private static void CommunicatorProxy_MessageReceived(object sender, Dalrotia.OE.WinCore.Interface.MessageReceivedEventArgs<Dalrotia.OE.WinCore.Interface.Message> e)
        {
            // Commands not in the map are ignored.
            if (messageMap.ContainsKey(e.Message.Command))
            {
                messageMap[e.Message.Command](e.Message);
            }
        }

        /// <summary>
        /// Sends subscription to the service for this consumer
        /// </summary>
        /// <param name="communicatorProxy">The communicator proxy.</param>
        private static void SubscribeForMessages(Dalrotia.OE.Communicator.Interface.ICommunicatorClientProxy communicatorProxy)
        {
            if (communicatorProxy == null)
                return;

            // The handler is attached even while disconnected, but subscriptions are sent only if
            // the proxy is connected at this moment.
            communicatorProxy.MessageReceived += CommunicatorProxy_MessageReceived;
            if (communicatorProxy.IsConnectedToCommunicator)
            {
                foreach (var messageKey in messageMap.Keys)
                {
                    communicatorProxy.SubscribeForMessage(messageKey);
                }
            }
        }

        /// <summary>
        /// Unsubscribes for messages.
        /// </summary>
        /// <param name="communicatorProxy">The communicator proxy.</param>
        public static void UnscribeMessages(Dalrotia.OE.Communicator.Interface.ICommunicatorClientProxy communicatorProxy)
        {
            if (communicatorProxy == null)
                return;

            communicatorProxy.MessageReceived -= CommunicatorProxy_MessageReceived;
            if (communicatorProxy.IsConnectedToCommunicator)
            {
                foreach (var messageKey in messageMap.Keys)
                {
                    communicatorProxy.TryUnsubscribeMessage(messageKey);
                }
            }
        }

        /// <summary>
        /// Sends the service URL request message.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="service">The service.</param>
        /// <param name="slider">The slider.</param>
        public static void SendServiceUrlRequestMessage(string section, string service, string slider)
        {
            // Uses the three-argument data form, while SendLightboxUrlRequestMessage uses the
            // two-argument form.
            var getServiceUrlMessage = new Dalrotia.OE.WinCore.Message<OneTimeLoginUrlData>(new Dalrotia.OE.WinCore.Interface.Message.MessageCommand("AUTH.LOGIN.GENERATE_OTLU"), new OneTimeLoginUrlData(section, service, slider));
            RequestOneTimeLoginUrl(getServiceUrlMessage);
        }

        /// <summary>
        /// Opens the dashboard profile.
        /// </summary>
        public static void OpenDashboardProfile()
        {
            SendLightboxUrlRequestMessage("dashboard", "my-profile");
        }

        /// <summary>
        /// Sends the lightbox URL request message
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="lightbox">The lightbox.</param>
        public static void SendLightboxUrlRequestMessage(string section, string lightbox)
        {
            var getLoginUrlMessage = new Dalrotia.OE.WinCore.Message<OneTimeLoginUrlData>(new Dalrotia.OE.WinCore.Interface.Message.MessageCommand("AUTH.LOGIN.GENERATE_OTLU"), new OneTimeLoginUrlData(section, lightbox));
            RequestOneTimeLoginUrl(getLoginUrlMessage);
        }

        /// <summary>
        /// Requests the one time login URL.
        /// </summary>
        /// <param name="getLoginUrlMessage">The get login URL message.</param>
        private static void RequestOneTimeLoginUrl(Dalrotia.OE.WinCore.Interface.Message getLoginUrlMessage)
        {
            // Without a connected proxy the request is dropped silently and nothing is opened.
            if (CommunicatorProxy == null || !CommunicatorProxy.IsConnectedToCommunicator)
                return;

            //no registration needed, so account exist already and we are authenticated
            if (CommunicatorProxy.BackendConnectionStatus == ConnectionState.Connected)
            {
                try
                {
                    // No URL is returned here; a reply with command
                    // AUTH.LOGIN.GENERATE_OTLU.SUCCESS is routed by messageMap to
                    // OpenOneTimeLoginUrl.
                    CommunicatorProxy.SendMessage(getLoginUrlMessage);
                }
                catch (FaultException faultEx)
                {
                    // Only FaultException is caught; the user is sent to the localized default
                    // login page instead.
                    Logger.Error(faultEx, "Unable to get one time login URI.");
                    Dalrotia.OE.WinCore.Utility.DefaultBrowser.Instance.OpenSecure(GetLocalizedDefaultUri());
                }
            }
            else
            {
                // The closure resends the same message object; the retry checks the backend status
                // again, so if it is still not connected the user is prompted again under a new
                // id.
                Action action = () => RequestOneTimeLoginUrl(getLoginUrlMessage);
                StoreRegistrationSuccessAction(action);

                // Must follow StoreRegistrationSuccessAction, since the command carries the
                // ActionId that call has just set.
                var registerMessage = new Dalrotia.OE.WinCore.Message<ShowRegistrationPageCommand>(new Dalrotia.OE.WinCore.Interface.Message.MessageCommand("DEV.SHOW_REGISTRATION_PAGE"), new ShowRegistrationPageCommand(OneTimeLoginUrlManager.ActionId, ResourcesEvreBexMiniGui.NeedRegistrationToUseTheService));
                // Dispatched for the currently logged-on user's session, identified by its SID.
                CommunicatorProxy.DispatchMessage(registerMessage, SessionUtils.GetLoggedOnUserSid());
            }
        }

        /// <summary>
        /// Opens the one time login URL.
        /// </summary>
        /// <param name="msg">The message.</param>
        public static void OpenOneTimeLoginUrl(Dalrotia.OE.WinCore.Interface.Message msg)
        {
            // Messages whose parameters are not a JsonObject, or are null, are ignored without
            // logging.
            var m = msg as Dalrotia.OE.WinCore.Message<ServiceStack.Text.JsonObject>;
            if (m != null && m.Parameters != null)
            {
                var uriString = m.Parameters["otlu"];
                Uri url;
                // Only an absolute URI is opened; an empty, null or relative value is logged
                // instead.
                if (!String.IsNullOrEmpty(uriString) && Uri.TryCreate(uriString, UriKind.Absolute, out url))
                {
                    Dalrotia.OE.WinCore.Utility.DefaultBrowser.Instance.OpenSecure(url);
                }
                else
                {
                    Logger.Error("Can't get URI (is '{0}')", uriString ?? "<null>");
                }
            }
        }

        /// <summary>
        /// Gets the localized URI to the account login page.
        /// </summary>
        /// <returns></returns>
        private static Uri GetLocalizedDefaultUri()
        {
            // For LanguageName "de" the path ends in /de with the fragment #auth/login; a missing
            // or empty setting falls back to "en".
            var lang = ConfigurationManager.AppSettings["LanguageName"];
            if (string.IsNullOrEmpty(lang))
            {
                lang = "en";
            }
            var defaultUri = new Uri(@"https://account.example/" + lang + "#auth/login");
            return defaultUri;
        }

        internal static void ClearRegistrationAction()
        {
            // An empty id cannot trigger a replay: even if a message echoed it, the action is
            // null.
            OneTimeLoginUrlManager.actionId = string.Empty;
            OneTimeLoginUrlManager.registerSuccessAction = null;
        }

        internal static void StoreRegistrationSuccessAction(Action action)
        {
            // The id is the tick count in milliseconds, so two stores within the same millisecond
            // get the same id.
            OneTimeLoginUrlManager.actionId = Environment.TickCount.ToString(CultureInfo.InvariantCulture);
            OneTimeLoginUrlManager.registerSuccessAction = action;
        }
    }
}
