/*
 * Opens a welcome page in the launcher UI once, when a user logs on. This happens only for users
 * whose registry experiment group is the control group, and only while shared settings do not
 * record the page as opened. If the user's launcher executions resource is already registered, the
 * open request is sent at once. Otherwise the handler subscribes to resource notifications and
 * sends the request when that resource is posted. A successful response marks the page as opened
 * and sends an analytics event, which stops later logons from repeating it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IWelcomeNotificationHandler))]
    public class WelcomeNotificationHandler : IWelcomeNotificationHandler
    {
        private readonly ISessionManager sessionManager;
        private readonly IRegistryAccess registryAccess;
        private readonly IAcpMessageBroker messageBroker;
        private readonly ISystemIOWrapper systemIoWrapper;
        /// <summary>
        /// Id of the single pending resource subscription. A second logon before the first resolves
        /// overwrites it.
        /// </summary>
        private string subscriptionId;
        private readonly string registryPath = @"HKEY_CLASSES_ROOT\{80b8c23c-16e0-4cd8-bbc3-cecec9a78b79}";
        private readonly string registryValue = "ExperimentGroup";
        private const string ExecutionPath = "/executions";
        private const string SharedSettingsName = "WelcomePageOpened";

        [ImportingConstructor]
        public WelcomeNotificationHandler(ISessionManager sessionManager, IRegistryAccess registryAccess,
            IAcpMessageBroker messageBroker, ISystemIOWrapper systemIoWrapper)
        {
            this.sessionManager = sessionManager;
            this.registryAccess = registryAccess;
            this.messageBroker = messageBroker;
            this.systemIoWrapper = systemIoWrapper;
            this.sessionManager.LogOn += SessionManagerOnLogOn;
        }

        private void SessionManagerOnLogOn(object sender, SessionChangedEventArgs e)
        {
            // The opened check runs first, so the registry is read only while the page has not
            // been opened.
            if (WelcomePageAlreadyOpened() || !IsUserInControlGroup())
                return;

            if (!messageBroker.IsResourceRegistered(new ResourceLocation(WinCore.Interface.Acp.Hosts.LauncherUi(e.UserSession.UserSid), ExecutionPath)))
            {
                SubscribeOnExecutionsResource(e);
                return;
            }

            SendOpenRequest(e);
        }

        private bool IsUserInControlGroup()
        {
            var experimentGroup = registryAccess.GetValue(registryPath, registryValue);
            // Upper-casing makes the match case-insensitive, so "control" and "Control" both
            // count.
            return experimentGroup.ToUpper().Equals("CONTROL");
        }

        private void SubscribeOnExecutionsResource(SessionChangedEventArgs e)
        {
            // Watches the broker's own /resources and captures this logon's event args, so the
            // eventual request targets the session that logged on.
            subscriptionId = messageBroker.CreateSubscription<ResourceLocation>(new ResourceLocation(messageBroker.HostName, "/resources"),
                notification => NotificationHandler(notification, e));
        }

        internal void NotificationHandler(Dalrotia.Acp.Messages.JsonApi.Notification<ResourceLocation> notification, SessionChangedEventArgs e)
        {
            // Only a POST announcing exactly this user's /executions resource triggers the
            // request. Other notifications are ignored, and the subscription stays in place.
            if (notification.Verb == "POST" && notification.Payload.Data.Attributes.Equals(new ResourceLocation(WinCore.Interface.Acp.Hosts.LauncherUi(e.UserSession.UserSid), ExecutionPath)))
            {
                SendOpenRequest(e);
                // The subscription is one-shot: it is removed after the first matching
                // notification.
                messageBroker.RemoveSubscription(subscriptionId);
                subscriptionId = String.Empty;
            }
        }

        private void SendOpenRequest(SessionChangedEventArgs e)
        {
            var request = GetRequest(e.UserSession.UserSid);

            messageBroker.DispatchRequest(request, ResponseHandler);
        }

        private bool WelcomePageAlreadyOpened()
        {
            var isOpened = OeSharedSettingsAccessor.Instance.Get(SharedSettingsName);

            // Only the text "true", in any case, counts as opened. Null, empty or any other value
            // means not opened.
            return !String.IsNullOrEmpty(isOpened) && isOpened.ToLower().Equals("true");
        }

        private Dalrotia.Acp.Messages.JsonApi.Request<List<OpenActionData>> GetRequest(string userSid)
        {
            var attributeList = new List<OpenActionData>()
            {
                new OpenActionData()
                {
                    Type = "Embedded",
                    Value = new OpenActionData.ValueData()
                    {
                        ExternalWindow = true,
                        ExternalWindowPosition = WindowPosition.Left,
                        ExternalWindowId = "WelcomePage",
                        Uri = GetWelcomePageUriFile()
                    }
                }
            };

            var request = Dalrotia.Acp.Messages.Request.Create("POST", WinCore.Interface.Acp.Hosts.LauncherUi(userSid), ExecutionPath,
                new Dalrotia.Acp.Messages.JsonApi.Resource<List<OpenActionData>>()
                {
                    Type = "executions",
                    Attributes = attributeList,
                });
            return request;
        }

        private string GetWelcomePageUriFile()
        {
            const string fileName = "welcome.html";
            // The path is pages\<culture>\welcome.html under the installation directory, for
            // example pages\de-DE\welcome.html. When that file is missing, the en-US path is used
            // without checking that it exists.
            var localWelcomePageUriFile = OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\" +
                    OeProductInfo.Instance.Culture.Name + @"\" + fileName);
            if (!systemIoWrapper.FileExists(localWelcomePageUriFile))
            {
                return OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\en-US\" + fileName);
            }
            return localWelcomePageUriFile;
        }

        private void ResponseHandler(Dalrotia.Acp.Messages.Response response)
        {
            // On failure nothing is stored, so the page is tried again at the next logon.
            if (!response.StatusCode.IsSuccess())
            {
                LoggerFacade.GetCurrentClassLogger().Warn(string.Format("Can not open welcome page. Error response: {0}", response.StatusCode));
                return;
            }

            OeSharedSettingsAccessor.Instance.Set(SharedSettingsName, true.ToString());

            var eventData = new Dictionary<string, object>()
            {
                {"PopupWindow", "WelcomePage"}
            };

            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Popup Shown", eventData);
        }
    }
}
