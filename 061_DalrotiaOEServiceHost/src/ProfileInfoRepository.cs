/*
 * Serves user profile data as an ACP resource registered at host "launcher", path "/profiles".
 * Reads are passed to a remote users resource. Each returned resource has its Type rewritten to
 * the ACP name of ProfileInfoData before it leaves this class. Changes are pushed as well: a
 * change event from the remote resource, or a successful authentication that triggers an
 * asynchronous fetch, ends in a "POST" notification for one profile through the ACP broker.
 * Profiles without attributes are never announced.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Net;
    using Dalrotia.Acp;
    using Dalrotia.Acp.Extensions;
    using Dalrotia.Acp.Messages;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.Acp.Resources.ConnectClient;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.AcpMessageProvider;
    using Dalrotia.OE.WinCore.RemoteResources;

    [Export(typeof(IResourceRepository<ProfileInfoData>))]
    public class ProfileInfoRepository : BaseResourceRepository<ProfileInfoData>
    {
        /// <summary>
        /// Used both as the registered resource path and as the path of outgoing notifications, so
        /// the two stay aligned.
        /// </summary>
        private const string ProfileInfoResourcePath = "/profiles";
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IRemoteResource<ProfileInfoData> usersRemoteResource;
        private readonly IAcpOauthValidator acpOauthValidator;

        [ImportingConstructor]
        public ProfileInfoRepository(IAcpMessageBroker acpMessageBroker,
                                     IGlobalResourceProvider globalResourceProvider,
                                     IRemoteResource<ProfileInfoData> usersRemoteResource,
                                     IAcpOauthValidator acpOauthValidator)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.globalResourceProvider = globalResourceProvider;
            this.usersRemoteResource = usersRemoteResource;
            // Remote changes are forwarded as notifications for as long as this repository lives.
            this.usersRemoteResource.ResourceChanged += this.OnUserChanged;

            this.acpOauthValidator = acpOauthValidator;
            this.acpOauthValidator.AuthenticationChanged += this.OnAuthenticationChanged;

            this.RegisterResourceRepository();
        }

        /// <summary>
        /// The filter is ignored: every user the remote resource returns is listed, and null is
        /// returned when it returns nothing.
        /// </summary>
        public override List<Resource<ProfileInfoData>> ReadAll(string filter)
        {
            return this.GetAllUsers();
        }

        private void OnUserChanged(object sender, EventArgs<Resource<ProfileInfoData>> eventArgs)
        {
            if (eventArgs?.Value == null)
            {
                return;
            }

            this.ChangeResourceType(eventArgs.Value);
            this.SendProfileUpdateNotification(eventArgs.Value);
        }

        /// <summary>
        /// Only a change to authenticated starts a fetch. Losing authentication sends nothing.
        /// </summary>
        private void OnAuthenticationChanged(object sender, AcpOAuthEventArgs args)
        {
            if (args.IsAuthenticated)
            {
                this.UpdateUserAsync();
            }
        }

        private List<Resource<ProfileInfoData>> GetAllUsers()
        {
            var users = this.usersRemoteResource.GetAll()?.Data;
            // Types are rewritten in place on the returned objects before the list is handed out.
            users?.ForEach(this.ChangeResourceType);
            return users;
        }

        private void UpdateUserAsync()
        {
            this.usersRemoteResource.GetAllAsync(HandleUserResponse);
        }

        /// <summary>
        /// Sets the resource's type to the ACP name derived from ProfileInfoData, whatever type the
        /// remote resource gave it.
        /// </summary>
        private void ChangeResourceType(Resource<ProfileInfoData> profileResource)
        {
            profileResource.Type = typeof(ProfileInfoData).GetAcpTypeName();
        }

        private void RegisterResourceRepository()
        {
            // The host and path identify this repository within the global resource provider.
            var uri = new ResourceLocation
                      {
                          Host = "launcher",
                          Path = ProfileInfoResourcePath
                      };

            this.globalResourceProvider.RegisterResourceRepository<ProfileInfoData>(this, uri);
        }

        private void SendProfileUpdateNotification(Resource<ProfileInfoData> profileInfoResource)
        {
            // A resource without attributes is not announced.
            if (profileInfoResource?.Attributes == null)
            {
                return;
            }

            // The notification wraps the single profile as a JSON:API-style single-resource
            // document.
            var notification = Notification.Create(
                "POST",
                ProfileInfoResourcePath,
                "launcher",
                new SingleResourceDocument<ProfileInfoData> { Data = profileInfoResource });

            this.acpMessageBroker.DispatchNotification(notification);
        }

        /// <summary>
        /// Non-OK responses are dropped silently, so a failed fetch after login sends no
        /// notification.
        /// </summary>
        private void HandleUserResponse(CollectionResponse<ProfileInfoData> response)
        {
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return;
            }

            // Only the first profile in the collection is announced. An empty or null payload
            // sends nothing.
            var user = response.Payload?.Data?.FirstOrDefault();

            if (user != null)
            {
                this.ChangeResourceType(user);
                this.SendProfileUpdateNotification(user);
            }
        }
    }
}
