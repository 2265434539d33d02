/*
 * Turns an app-instance resource into display data (id, name, icon path, order and protection
 * status) for a direct response or a notification. The backend app is looked up by the id of the
 * instance's first "app" relationship. A missing app, a failed lookup or a bundle makes the result
 * null. Defaults are set first, then filled from the backend app's resource data and then from the
 * service model of the active session's user. Because of that order, backend name and icon win and
 * the service model fills only the gaps, except for Order.
 */
using Dalrotia.OE.WinCore;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    using Dalrotia.Acp.Resources.ConnectServices;

    /// <summary>
    /// Creates the AppInstanceData from a given Acp Resource.
    /// </summary>
    [Export(typeof(IAppInstanceDataCreator))]
    public class AppInstanceDataCreator : IAppInstanceDataCreator
    {
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly ISessionManager sessionManager;
        private readonly IAppImageHelper appImageHelper;
        private readonly IRemoteResource<App> backendApps;

        /// <summary>
        /// The logger is created on first use and records failed backend app lookups.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Initializes a new instance of the <see cref="AppInstanceDataCreator"/> class.
        /// </summary>
        /// <param name="serviceModelListStorage">Storage for service models</param>
        /// <param name="sessionManager">Manages sessions</param>
        /// <param name="appImageHelper">Helper for images of applications</param>
        /// <param name="backendApps">Backend app data</param>
        [ImportingConstructor]
        public AppInstanceDataCreator(IServiceModelListStorage serviceModelListStorage, ISessionManager sessionManager, IAppImageHelper appImageHelper, IRemoteResource<App> backendApps)
        {
            this.serviceModelListStorage = serviceModelListStorage;
            this.sessionManager = sessionManager;
            this.appImageHelper = appImageHelper;
            this.backendApps = backendApps;
        }

        /// <inheritdoc />
        public AppInstanceData CreateResponseData(Resource<AppInstance> appInstanceResource)
        {
            // For responses, the data id is the resource's own id.
            return this.CreateAppInstanceData(appInstanceResource.Id, appInstanceResource);
        }

        /// <inheritdoc />
        public AppInstanceNotificationData CreateNotificationData(Notification<AppInstance> notification, string deviceId)
        {
            // For notifications, the id and data come from the payload. The notification data is a
            // subset of the instance data plus the caller's device id, or null when no backend app
            // was found.
            var appInstanceData = this.CreateAppInstanceData(notification.Payload.Data.Id, notification.Payload.Data);

            return appInstanceData != null
                ? new AppInstanceNotificationData
                {
                    Name = appInstanceData.Name,
                    Order = appInstanceData.Order,
                    IconPath = appInstanceData.IconPath,
                    ProtectionStatus = appInstanceData.ProtectionStatus,
                    DeviceId = deviceId
                }
                : null;
        }

        private AppInstanceData CreateAppInstanceData(string appInstanceId, Resource<AppInstance> appInstance)
        {
            // A null result here means the lookup failed, the app was missing or the app is a
            // bundle.
            var backendAppData = this.GetBackendAppData(appInstance);

            if (backendAppData == null)
            {
                return null;
            }

            // Defaults: the placeholder icon and order 99 until a service model supplies an order.
            // The protection status is the instance's AppStatus, or an empty string.
            var appInstanceData = new AppInstanceData
            {
                Id = appInstanceId,
                ProtectionStatus = this.GetProtectionState(appInstance),
                IconPath = AppImageHelper.IconPlaceHolderPath,
                Order = 99
            };

            // The fallback step must run before the service-model step, because the latter keeps
            // an existing name and replaces the icon only while it still equals the placeholder.
            this.FillAppInstanceDataFromFallBack(appInstanceData, backendAppData);
            this.FillAppInstanceDataFromServiceModel(appInstanceData, backendAppData);

            return appInstanceData;
        }

        private void FillAppInstanceDataFromFallBack(AppInstanceData appInstanceData, App backendAppData)
        {
            if (backendAppData.Resource == null)
            {
                return;
            }

            // Name starts null, so a backend resource without a name leaves it null for the
            // service model to fill.
            appInstanceData.Name = backendAppData.Resource.Name ?? appInstanceData.Name;

            // Without a backend icon the placeholder stays, which lets the service model supply
            // the icon later.
            if (string.IsNullOrEmpty(backendAppData.Resource.Icon))
            {
                return;
            }

            // The spec says the icon path is relative but due to a bug in the backend implementation the path they set is the absolute windows path that is why we need to replace all backslash with nothing.
            appInstanceData.IconPath = backendAppData.Resource.Icon.Replace("\\", string.Empty);
        }

        private void FillAppInstanceDataFromServiceModel(AppInstanceData appInstanceData, App backendAppData)
        {
            // Without a valid session, the order stays 99 and the name and icon stay as the
            // fallback left them.
            var session = this.sessionManager.GetActiveSession();

            if (!session.IsValid)
            {
                return;
            }

            var service = this.serviceModelListStorage.GetServiceModel(session.UserSid, backendAppData.Prototype);

            if (service == null)
            {
                return;
            }

            // Order is always taken from the service model. For example, order 3 there replaces
            // the default 99.
            appInstanceData.Order = service.Order;

            // A backend name such as "X" is kept. Only a null or empty name is replaced by
            // ServiceName.
            if (string.IsNullOrEmpty(appInstanceData.Name))
            {
                appInstanceData.Name = service.ServiceName;
            }

            // Only use ccu.appData logo if it hasn't been set by the fallback data.
            if (appInstanceData.IconPath.Equals(AppImageHelper.IconPlaceHolderPath))
            {
                appInstanceData.IconPath = this.GetIconPath(service);
            }
        }

        private string GetProtectionState(Resource<AppInstance> appInstance)
        {
            return appInstance?.Attributes?.AppStatus ?? string.Empty;
        }

        private string GetIconPath(ServiceModel serviceModel)
        {
            // A service model without an icon leaves the placeholder path.
            if (serviceModel.Icon == null)
            {
                return AppImageHelper.IconPlaceHolderPath;
            }

            return this.appImageHelper.GetServiceIconPath(serviceModel.Icon.Name);
        }

        private App GetBackendAppData(Resource<AppInstance> appInstanceResource)
        {
            // With no "app" relationship the acronym is an empty string, which is still passed to
            // the lookup. Any exception from the lookup is caught below.
            var productAcronym = this.GetProductAcronym(appInstanceResource);

            try
            {
                var appResource = this.backendApps.Get(productAcronym);

                return this.IsAppABundle(appResource) ? null : appResource.Attributes;
            }
            catch (Exception exception)
            {
                // The failure is logged as a warning with the acronym, and null makes the caller
                // return null.
                this.logger.Value.Warn("Reading app with acronym '{0}' failed: {1}", productAcronym, exception);

                return null;
            }
        }

        private bool IsAppABundle(Resource<App> app)
        {
            // A null resource or null attributes count like a bundle, so both cases yield no
            // backend app.
            return app?.Attributes == null || app.Attributes.Type == AppType.Bundle;
        }

        private string GetProductAcronym(Resource<AppInstance> appInstanceResource)
        {
            var relationship = appInstanceResource.GetRelationships("app");

            if (relationship == null)
            {
                return string.Empty;
            }

            // Only the first relationship's id is used. An empty data list gives an empty acronym.
            if (!relationship.Data.Any())
            {
                return string.Empty;
            }

            return relationship.Data.First().Id;
        }
    }

    /// <summary>
    /// Contains data for an app instance.
    /// </summary>
    [DataContract(Name = "app-instances")]
    public class AppInstanceData
    {
        /// <summary>
        /// Gets or sets the app instance id.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the path to the app icon.
        /// </summary>
        [DataMember(Name = "icon")]
        public string IconPath { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        [DataMember(Name = "order")]
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the protection state.
        /// </summary>
        [DataMember(Name = "protection_status")]
        public string ProtectionStatus { get; set; }
    }
}
