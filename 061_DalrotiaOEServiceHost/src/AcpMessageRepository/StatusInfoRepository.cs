/*
 * Computes one overall protection state from a user's services and serves it at the launcher's
 * /device-states location, both on request and as pushed notifications. ReadAll answers for the
 * active session's user. When the guard state can be checked and the guard is not running, ReadAll
 * first marks that user's antivirus model as needing action and returns a resource that carries an
 * enable action. In every other case, and on each currentstatus change raised by the service model
 * storage, the state is derived from all of the user's service models in a fixed priority order.
 * Change notifications are built only when the broker reports subscribers for that location.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.AvConnector;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.ServiceHost.Properties;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IResourceRepository<StatusInformation>))]
    public class StatusInfoRepository : BaseResourceRepository<StatusInformation>
    {
        /// <summary>
        /// State strings sent in StatusInformation.State; Deployment is reported while any service
        /// is being deployed.
        /// </summary>
        private const string NotProtected = "not protected";
        private const string Protected = "protected";
        private const string None = "none";
        private const string Deployment = "deployment";

        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IAcpMessageBroker messageBroker;
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly ISessionManager sessionManager;
        private readonly IAvAvailabiliyProvider avAvailabiliyProvider;
        private readonly IErrorCodeLocalizedStringMapper errorCodeLocalizedStringMapper;

        [ImportingConstructor]
        public StatusInfoRepository(IServiceModelListStorage serviceModelListStorage,
            IAcpMessageBroker messageBroker,
            IGlobalResourceProvider globalResourceProvider,
            ISessionManager sessionManager,
            IAvAvailabiliyProvider avAvailabiliyProvider,
            IErrorCodeLocalizedStringMapper errorCodeLocalizedStringMapper)
        {
            this.errorCodeLocalizedStringMapper = errorCodeLocalizedStringMapper;
            this.serviceModelListStorage = serviceModelListStorage;
            this.messageBroker = messageBroker;
            this.globalResourceProvider = globalResourceProvider;
            this.sessionManager = sessionManager;
            this.avAvailabiliyProvider = avAvailabiliyProvider;
            // This subscription drives the pushed updates; the handler filters by property name
            // itself.
            this.serviceModelListStorage.ServiceModelHtmlPropertyChanged += ServiceModelHtmlPropertyChanged;
            RegisterResourceRepository();
        }

        public override List<Resource<StatusInformation>> ReadAll(string filter)
        {
            // check available
            if (avAvailabiliyProvider.CanGetAvState() && !avAvailabiliyProvider.IsGuardRunning())
            {
                var msgStateIsOff = errorCodeLocalizedStringMapper.GetLocalizedAvErrorMessage(AvActionIds.Get);
                var serviceModel = serviceModelListStorage.GetServiceModel(sessionManager.GetActiveSession().UserSid, "antivirus");
                // The storage may return no antivirus model, in which case the status update is
                // skipped.
                serviceModel?.UpdateCurrentStatus(ServiceModel.Status.UserActionNecessary, msgStateIsOff, false);
                return new List<Resource<StatusInformation>> { GetResourceRegardingAvGuardIsOff() };
            }
            var serviceModels = serviceModelListStorage.GetServiceModelDictionary(sessionManager.GetActiveSession().UserSid);
            var resource = GetResourceRegardingServiceState(serviceModels);
            return new List<Resource<StatusInformation>> { resource };
        }

        private void RegisterResourceRepository()
        {
            globalResourceProvider.RegisterResourceRepository(
                this,
                new ResourceLocation { Host = "launcher", Path = "/device-states" });
        }

        private void ServiceModelHtmlPropertyChanged(object sender, ServiceModelHtmlPropertyChangedEventArgs args)
        {
            // Only currentstatus changes matter, compared case-insensitively; changes to any other
            // property produce no notification.
            if (!args.PropertyName.ToLower().Equals("currentstatus", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // Returning early when nobody subscribes avoids rebuilding the state on every change.
            if (!messageBroker.HasSubscribers(new ResourceLocation("launcher", "/device-states")))
            {
                return;
            }

            // Uses the user from the event, not the active session, so a notification can describe
            // another session's user.
            var serviceModels = serviceModelListStorage.GetServiceModelDictionary(args.UserSid);
            var resource = GetResourceRegardingServiceState(serviceModels);
            DispatchStatusInfoNotification(resource);
        }

        private Resource<StatusInformation> GetResourceRegardingAvGuardIsOff()
        {
            // The action tells the client to PUT Running to the AntiVirService windows-services
            // resource on the launcher host; the labels come from localized resources.
            var statusInformation = new StatusInformation()
            {
                DisplayText = errorCodeLocalizedStringMapper.GetLocalizedAvErrorMessage(AvActionIds.Get),
                ActionLabel = ResourcesEvreBexServiceHost.EnableNow,
                WaitingLabel = ResourcesEvreBexServiceHost.Enabling,
                State = NotProtected,
                Type = "acp",
                MixpanelActionName = "Start Guard service",
                Parameter = new StatusInformationMessage()
                {
                    Host = "launcher",
                    Path = "/windows-services/AntiVirService",
                    Verb = "PUT",
                    PayloadType = "windows-services",
                    Payload = new WindowsServiceState()
                    {
                        ServiceName = "AntiVirService",
                        Status = "Running"
                    }
                }
            };
            var resource = new Resource<StatusInformation>()
            {
                Type = "device-states",
                Attributes = statusInformation
            };
            return resource;
        }

        /// <summary>
        /// Priority order, where the first match wins: any restart required gives not protected;
        /// any deployment gives deployment; the first service needing user action gives not
        /// protected with its notification; an idle or repairing antivirus gives protected;
        /// everything else gives none with empty text. Example: an idle antivirus plus another
        /// service that is deploying yields deployment, not protected.
        /// </summary>
        private Resource<StatusInformation> GetResourceRegardingServiceState(ServiceModelDictionary serviceModels)
        {
            // Check restartrequired
            if (serviceModels.Any(s => s.Value.HasRestartRequiredState))
            {
                return GetStatusInfoResource(NotProtected, ResourcesEvreBexServiceHost.RestartRequired);
            }

            // Check deployment status
            if (serviceModels.Any(s => s.Value.IsDeploying))
            {
                return GetStatusInfoResource(Deployment, ResourcesEvreBexServiceHost.DeployInProgress);
            }

            // Check for warnings
            var warnings = serviceModels.Values.FirstOrDefault(service => service.CurrentStatus == ServiceModel.Status.UserActionNecessary);
            if (warnings != null)
            {
                // An empty or null notification falls back to the generic warning text.
                var notification = string.IsNullOrEmpty(warnings.Notification)
                        ? ResourcesEvreBexServiceHost.statusWarning
                        : warnings.Notification;

                // A warning whose text equals the localized guard-off message is returned as the
                // guard-off resource, so the client also receives the enable action.
                if (notification.Equals(errorCodeLocalizedStringMapper.GetLocalizedAvErrorMessage(AvActionIds.Get)))
                {
                    return GetResourceRegardingAvGuardIsOff();
                }

                return GetStatusInfoResource(NotProtected, notification);
            }

            ServiceModel antivirus;

            // TryingToRepair also counts as protected; without an antivirus model the result falls
            // through to none.
            if (serviceModels.TryGetValue("antivirus", out antivirus) && (antivirus.IsIdle || antivirus.CurrentStatus == ServiceModel.Status.TryingToRepair))
            {
                return GetStatusInfoResource(Protected, ResourcesEvreBexServiceHost.statusProtected);
            }

            return GetStatusInfoResource(None, string.Empty);
        }

        private void DispatchStatusInfoNotification(Resource<StatusInformation> resource)
        {
            // Posted to /device-states on the launcher host, with the resource as the data of a
            // single-resource document.
            var notification = Notification.Create("POST",
                "/device-states",
                "launcher",
                new SingleResourceDocument<StatusInformation>
                {
                    Data = resource
                });
            messageBroker.DispatchNotification(notification);
        }

        private Resource<StatusInformation> GetStatusInfoResource(string state, string displayText)
        {
            var statusInformation = new StatusInformation()
            {
                DisplayText = displayText,
                State = state
            };
            var resource = new Resource<StatusInformation>()
            {
                Type = statusInformation.GetAcpTypeName(),
                Attributes = statusInformation
            };
            return resource;
        }
    }
}
