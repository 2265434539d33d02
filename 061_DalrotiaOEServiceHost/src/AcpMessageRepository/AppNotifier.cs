/*
 * Sends "launcher" notifications on "/apps?filter[usersid]=<sid>" through the message broker when
 * service models or app instances change. Service model creation, update, html property change and
 * removal become POST, PUT, PUT and DELETE for the user named in the event. App instance creation
 * and change become POST and PUT sent separately to every valid session's user, because the detail
 * information is built per user. Every payload is a single-resource document of
 * AppDetailInformation, and deletes carry only id and type.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IAppNotifier))]
    public class AppNotifier : IAppNotifier
    {
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IAppInformationCreator appInformationCreator;
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly ISessionManager sessionManager;
        private readonly IAppInstancesResolver appInstancesResolver;

        [ImportingConstructor]
        public AppNotifier(IServiceModelListStorage serviceModelListStorage, IAppInformationCreator appInformationCreator, IAcpMessageBroker acpMessageBroker, ISessionManager sessionManager, IAppInstancesResolver appInstancesResolver)
        {
            this.serviceModelListStorage = serviceModelListStorage;
            this.appInformationCreator = appInformationCreator;
            this.acpMessageBroker = acpMessageBroker;
            this.sessionManager = sessionManager;
            this.appInstancesResolver = appInstancesResolver;
            
            serviceModelListStorage.ServiceModelCreated += ServiceModelCreated;
            serviceModelListStorage.ServiceModelHtmlPropertyChanged += OnServiceModelHtmlPropertyChanged;
            serviceModelListStorage.ServiceModelRemoved += ServiceModelRemoved;
            serviceModelListStorage.ServiceModelUpdated += ServiceModelChanged;

            appInstancesResolver.AppInstanceCreated += (sender, args) => OnAppInstanceChanged(args.Value, "POST");
            appInstancesResolver.AppInstanceChanged += (sender, args) => OnAppInstanceChanged(args.Value, "PUT");
        }

        private void OnAppInstanceChanged(ResolvedAppInstance appInstance, string verb)
        {
            // Nothing is sent when the session list is null; invalid sessions are skipped, and the
            // payload is rebuilt for each remaining user sid.
            sessionManager.GetAllSessions()?.ForEach(
                session =>
                {
                    if (!session.IsValid) return;

                    // Dereferences appInstance.App, so this expects the resolved instance and its
                    // app to be non-null.
                    DispatchNotification(session.UserSid, verb, GetAppInformationResource(appInstance, session.UserSid));
                });
        }

        private void ServiceModelChanged(object sender, ServiceModelCreatedEventArgs e)
        {
            UpdateServiceModel(e.UserSid, e.ServiceModel);
        }

        private void ServiceModelCreated(object sender, ServiceModelCreatedEventArgs e)
        {
            // Creation notifications go out only when someone is subscribed to this user's apps
            // location; updates and deletes are dispatched without this check.
            if (acpMessageBroker.HasSubscribers(new ResourceLocation("launcher", $"/apps?filter[usersid]={e.UserSid}")))
            {
                DispatchNotification(e.UserSid, "POST", GetAppInformationResource(e.ServiceModel));
            }
        }

        private void OnServiceModelHtmlPropertyChanged(object sender, ServiceModelHtmlPropertyChangedEventArgs args)
        {
            UpdateServiceModel(args.UserSid, args.ServiceModel);
        }

        /// <summary>
        /// Public so other code can push an update directly; a null service model is ignored.
        /// </summary>
        public void UpdateServiceModel(string userSid, ServiceModel serviceModel)
        {
            if (serviceModel != null)
            {
                DispatchNotification(userSid, "PUT", GetAppInformationResource(serviceModel));
            }
        }

        private void ServiceModelRemoved(object sender, ServiceModelRemovedEventArgs e)
        {
            // The delete payload identifies the app by the service identifier only.
            DispatchNotification(e.UserSid, "DELETE", GetServiceModelPayloadForDelete(e.ServiceIdentifier));
        }

        private void DispatchNotification(string userSid, string httpMethod, SingleResourceDocument<AppDetailInformation> payload)
        {
            // This location must stay identical to the one checked in ServiceModelCreated, or the
            // subscriber check and the dispatched notification would refer to different locations.
            var notification = Notification.Create(httpMethod, "/apps?filter[usersid]=" + userSid, "launcher", payload);
            acpMessageBroker.DispatchNotification(notification);
        }

        private SingleResourceDocument<AppDetailInformation> GetAppInformationResource(ResolvedAppInstance appInstance, string userSid)
        {
            return new SingleResourceDocument<AppDetailInformation>
            {
                Data = new Resource<AppDetailInformation>
                {
                    Id = appInstance.App.Prototype,
                    Type = typeof(AppDetailInformation).GetAcpTypeName(),
                    Attributes = appInformationCreator.GetAppDetailInformation(appInstance.App, appInstance.License, userSid)
                }
            };
        }

        private SingleResourceDocument<AppDetailInformation> GetAppInformationResource(ServiceModel serviceModel)
        {
            return new SingleResourceDocument<AppDetailInformation>
            {
                Data = appInformationCreator.GetAppInfoResource(serviceModel),
            };
        }

        private SingleResourceDocument<AppDetailInformation> GetServiceModelPayloadForDelete(string serviceId)
        {
            return new SingleResourceDocument<AppDetailInformation>
            {
                Data = new Resource<AppDetailInformation>
                {
                    Id = serviceId,
                    Type = typeof(AppDetailInformation).GetAcpTypeName()
                }
            };
        }
    }
}
