/*
 * Exposes methods to page JavaScript through COM for reading and watching the deployment states of
 * the logged-on user's apps. GetDeployState makes a blocking collection request for the user's
 * apps and returns a JSON array of identifier and state pairs. SubscribeForDeployStateChange
 * registers one script callback plus a message-broker subscription, and each notification is
 * serialized to JSON and passed to that callback. Subscribe and Unsubscribe share the callback and
 * subscription-id fields, so only one subscription exists at a time.
 */
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using ServiceStack.Text;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

using ResourceLocation = Dalrotia.Acp.ResourceLocation;
namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// Handler to provide methods which can be called by JavaScript in the webpage
    /// </summary>
    [ComVisible(true)]
    public class EmbeddedWebBrowserScriptingCommandHandler
        : ScriptingCommandHandler, IEmbeddedWebBrowserScriptingCommandHandler
    {
        /// <summary>
        /// For a COM script object, invoking the member named [DispID=0] calls its default member,
        /// which for a JavaScript function object is the function itself.
        /// </summary>
        private const string DefaultMethodName = "[DispID=0]";
        private readonly IAcpMessageBroker messageBroker;
        private readonly ISynchronizedAcpRequester synchronizedAcpRequester;
        /// <summary>
        /// Upper bound on how long GetDeployState blocks while waiting for the launcher's response.
        /// </summary>
        private readonly TimeSpan requestTimeout = TimeSpan.FromSeconds(30);
        private object deploymentInformationCallback;
        private string subscriptionId;

        public EmbeddedWebBrowserScriptingCommandHandler(IUriHandler uriHandler, ISynchronizedAcpRequester synchronizedAcpRequester, IAcpMessageBroker messageBroker, IRegistryAccess registryAccess)
            : base(uriHandler, registryAccess)
        {
            this.messageBroker = messageBroker;
            this.synchronizedAcpRequester = synchronizedAcpRequester;
            MethodName = DefaultMethodName;
        }

        public string MethodName { get; set; }

        public bool SubscribeForDeployStateChange(object callback)
        {
            // Only one callback is kept. A second subscribe while one is active returns false and
            // leaves the existing callback and subscription in place.
            if (deploymentInformationCallback != null)
            {
                return false;
            }

            deploymentInformationCallback = callback;
            subscriptionId = messageBroker.CreateSubscription(CreateNotificationResourceLocation(), HandleDeployNotification);
            return true;
        }

        public void UnsubscribeForDeployStateChange()
        {
            // Clearing the callback first makes any notification that arrives before the broker
            // subscription is removed return early in HandleDeployNotification.
            deploymentInformationCallback = null;
            if (string.IsNullOrEmpty(subscriptionId) == false)
            {
                messageBroker.RemoveSubscription(subscriptionId);
                subscriptionId = null;
            }
        }


        public string GetDeployState()
        {
            var request = Request.Create("GET", "launcher", "/apps?filter[usersid]=" + SessionUtils.GetLoggedOnUserSid());
            CollectionResponse<AppDetailInformation> response = null;
            try {
            // Only ResourceReadException is caught and logged. In that case response stays null
            // and the method falls through to the empty array.
            response = synchronizedAcpRequester.RequestCollection<AppDetailInformation>(request, requestTimeout);
            } catch (ResourceReadException e)
            {
                Logger.Value.Error(e, "GetDeployState() was not able to retriev /apps?filter[usersid].");
            }

            if (response?.Payload?.Data != null)
            {
                return JsonSerializer.SerializeToString(response.Payload.Data.Select(CreateDeploymentInfo));
            }

            // A failed request and an empty result look the same to script, since both yield the
            // JSON text [].
            return "[]";
        }

        private DeploymentInfo CreateDeploymentInfo(Resource<AppDetailInformation> appInformantionResource)
        {
            var deploymentInfo = new DeploymentInfo
            {
                ServiceIdentifier = appInformantionResource.Id,
                State = appInformantionResource.Attributes.State
            };

            return deploymentInfo;
        }

        private ResourceLocation CreateNotificationResourceLocation()
        {
            return new ResourceLocation
            {
                Path = "/deployments?filter[usersid]=" + SessionUtils.GetLoggedOnUserSid(),
                Host = "launcher"
            };
        }

        private void HandleDeployNotification(Notification notification)
        {
            if (deploymentInformationCallback == null || notification == null)
            {
                return;
            }

            // Notifications whose conversion yields no attributes are dropped without calling the
            // script.
            var deploymentNotification = Notification<DeploymentInfo>.ConvertFrom(notification);
            if (deploymentNotification?.Payload?.Data?.Attributes != null)
            {
                var serializedJson = 
                    JsonSerializer.SerializeToString(deploymentNotification.Payload.Data.Attributes);
                ExecuteCallback(deploymentInformationCallback, new object[] { serializedJson });
            }
        }

        private void ExecuteCallback(object callback, object[] args)
        {
            // Makes a late-bound call through IDispatch using MethodName, with the serialized JSON
            // as the single argument.
            callback.GetType().InvokeMember(MethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, callback, args);
        }
    }
}
