/*
 * Publishes license information per user at path /licenses on host launcher and keeps clients
 * current through notifications. ReadAll requires a usersid filter and builds one resource for
 * each distinct license and app pair among the resolved app instances, optionally keeping apps the
 * app information creator cannot describe. The constructor wires four event sources: a new app
 * instance leads to POST, while changed app-instance relationships, license changes and
 * device-license changes lead to PUT. Each event becomes one resource per user of a valid session,
 * sent through the message broker; resources that come out null are dropped.
 */
namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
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
    using Dalrotia.Acp.Resources.Common;
    using Dalrotia.Acp.Resources.ConnectClient;
    using Dalrotia.Acp.Resources.ConnectServices;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.AcpMessageProvider;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
    using Dalrotia.OE.WinCore.RemoteResources;
    using Dalrotia.OE.WinCore.Utility;

    using EventArgs = System.EventArgs;

    [Export(typeof(IResourceRepository<LicenseInformation>))]
    public class LicensesRepository : BaseResourceRepository<LicenseInformation>
    {
        /// <summary>
        /// The logger is created on first use rather than at construction.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public LicensesRepository(
            IGlobalResourceProvider globalResourceProvider, 
            IAppInstancesResolverForLicenses appInstancesResolverForLicenses, 
            IAppInformationCreator appInformationCreator,
            ISessionManager sessionManager,
            IAcpMessageBroker acpMessageBroker,
            IRemoteResource<License> licenseRemoteResource,
            IRemoteResource<DeviceLicense> deviceLicenseRemoteResource,
            IExpirationLogic expirationLogic)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.appInformationCreator = appInformationCreator;
            this.sessionManager = sessionManager;
            this.acpMessageBroker = acpMessageBroker;
            this.licenseRemoteResource = licenseRemoteResource;
            this.deviceLicenseRemoteResource = deviceLicenseRemoteResource;
            this.expirationLogic = expirationLogic;
            this.appInstancesResolverForLicenses = appInstancesResolverForLicenses;
            // The method string chosen here becomes the method of every notification the event
            // produces.
            this.appInstancesResolverForLicenses.AppInstanceCreated += 
                (sender, args) => this.OnAppInstanceProviderEvent(args.Value, "POST");
            this.appInstancesResolverForLicenses.AppInstanceRelationshipsChanged += 
                (sender, args) => this.OnAppInstanceProviderEvent(args.Value, "PUT");
            this.licenseRemoteResource.ResourceChanged += 
                (sender, args) => this.OnLicenseChange(args.Value, "PUT");
            this.deviceLicenseRemoteResource.ResourceChanged +=
                (sender, args) => this.OnLicenseChange(args.Value, "PUT");
            this.RegisterResourceRepository();
        }

        public override List<Resource<LicenseInformation>> ReadAll(string filter)
        {
            var filterParameter = AcpRequestParameterParser.Parse(filter);
            this.CheckFilter(filter, filterParameter);
            var userSid = filterParameter.First(f => f.Property.Equals("usersid")).Value;
            // Only the exact value 1 enables unknown apps; a missing parameter or a value such as
            // true leaves it false.
            bool isIncludeUnknownApps = filterParameter.FirstOrDefault(f => f.Property.Equals("include_unknown_apps"))?.Value == "1";
            // When the resolver returns null, the null-conditional passes null on, and ReadAll
            // returns null rather than an empty list.
            return this.CreateLicenseInformation(this.appInstancesResolverForLicenses.GetAll()?.ToList(), userSid, isIncludeUnknownApps);
        }

        /// <summary>
        /// Generic over LicenseBase so License and DeviceLicense change events share one path; app
        /// details are looked up per user, so each active user gets a payload of their own.
        /// </summary>
        private void OnLicenseChange<T>(Resource<T> license, string httpMethod) where T : LicenseBase
        {
            foreach (string userSid in this.GetAllActiveUserSids())
            {
                this.DispatchNotification(userSid, httpMethod, CreateLicenseInformationResource(license, userSid));
            }
        }

        private void OnAppInstanceProviderEvent(ResolvedAppInstance resolvedAppInstance, string httpMethod)
        {
            // Both checks run before the user loop, so an incomplete instance produces no
            // notification and only one warning.
            if (resolvedAppInstance.License == null)
            {
                this.logger.Value.Warn("App-instance can not be handled, because license is not available.");
                return;
            }

            if (resolvedAppInstance.App == null)
            {
                this.logger.Value.Warn("App-instance can not be handled, because app is not available.");
                return;
            }

            foreach (string userSid in this.GetAllActiveUserSids())
            {
                // Unknown apps are never included for events: if the creator cannot describe the
                // app, the payload is null and DispatchNotification skips it.
                this.DispatchNotification(userSid, httpMethod, this.CreateLicenseInformationResource(resolvedAppInstance, userSid, false));
            }
        }

        private IEnumerable<string> GetAllActiveUserSids()
        {
            // Evaluated lazily on each enumeration, so every event sees the sessions that are
            // valid at that moment.
            return this.sessionManager.GetAllSessions().Where(session => session.IsValid).Select(session => session.UserSid);
        }

        /// <summary>
        /// Returns null when the resolver gave null. Instances lacking App or License are skipped.
        /// The rest are grouped by the concatenated license AppId and app Id strings, and only the
        /// last of each group is kept, so three instances of the same pair yield one resource taken
        /// from the third. Pairs whose app cannot be described come back null and are removed.
        /// </summary>
        private List<Resource<LicenseInformation>> CreateLicenseInformation(
            IEnumerable<ResolvedAppInstance> resolvedAppInstances, 
            string usersid,
            bool includeUnknownApps)
        {
            if (resolvedAppInstances == null)
            {
                return null;
            }

            return resolvedAppInstances
                .Where(a => a.App != null && a.License != null)
                .GroupBy(resolvedAppInstance => resolvedAppInstance.License.AppId + resolvedAppInstance.App.Id)
                .Select(group => group.Last())
                .Select(instance => this.CreateLicenseInformationResource(instance, usersid, includeUnknownApps))
                .Where(resource => resource != null)
                .ToList();
        }

        /// <summary>
        /// Used for license change events; the resource id is the remote resource's id, not
        /// LicenseId.
        /// </summary>
        private Resource<LicenseInformation> CreateLicenseInformationResource<T>(Resource<T> license, string userSid) where T : LicenseBase
        {
            return this.CreateLicenseInformationResource(
                license.Attributes, 
                license.Id, 
                this.appInformationCreator.GetAppDetailInformation(license, userSid));
        }

        private Resource<LicenseInformation> CreateLicenseInformationResource(
            ResolvedAppInstance resolvedAppInstance, 
            string userSid, 
            bool includeUnknownApps)
        {
            var app = this.appInformationCreator.GetAppDetailInformation(resolvedAppInstance.App, resolvedAppInstance.License, userSid);
            // With includeUnknownApps, a minimal app record built from the instance's own id and
            // name replaces a null result, so the license is still listed.
            if (app == null && includeUnknownApps)
            {
                app = new AppDetailInformation { Id = resolvedAppInstance.App.Id, DisplayText = resolvedAppInstance.App.Name };
            }

            return this.CreateLicenseInformationResource(
                resolvedAppInstance.License, 
                resolvedAppInstance.License.LicenseId, 
                app);
        }

        /// <summary>
        /// Returns null when app is null. Otherwise the id joins license id and app id, so license
        /// L1 with app A7 becomes L1A7, which keeps one license used by several apps distinct.
        /// </summary>
        private Resource<LicenseInformation> CreateLicenseInformationResource(LicenseBase license, string licenseId, Dalrotia.Acp.Resources.ConnectClient.AppInformation app)
        {
            if (app == null)
            {
                this.logger.Value.Warn("License Information can not be created, because app information is null. License id: " + licenseId);
                return null;
            }

            // Converted to UTC because ExpirationLogic measures against DateTime.UtcNow; the raw
            // ExpirationDate is still copied into the attributes unchanged.
            DateTime expirationDate = license.GetExpirationDateAsUtc();
            this.LogLicenseInformation(licenseId, license.Type, (int)license.Subscription, app?.Id, app?.DisplayText);
            // The type name comes from LicenseBase for every resource, whatever the concrete
            // license class. DaysLeft is always computed for LicenseType.License, but for other
            // types only while WillExpire holds. So a non-License type ending in 45 days shows 0,
            // while one ending in 10.5 days shows 10 + 1 = 11.
            return new Resource<LicenseInformation>
                       {
                           Id = licenseId + app?.Id,
                           Type = typeof(LicenseBase).GetAcpTypeName(),
                           Attributes = new LicenseInformation
                                            {
                                                ExpirationDate = license.ExpirationDate,
                                                Subscription = license.Subscription,
                                                Type = license.Type,
                                                SubscriptionType = license.SubscriptionType,
                                                Expired = license.Expired,
                                                DevicesLimit = license.DevicesLimit,
                                                Runtime = license.Runtime,
                                                RuntimeUnit = license.RuntimeUnit,
                                                IsBetaOtc = license.IsBetaOtc,
                                                RenewalLink = license.RenewalLink,
                                                CampaignAcronym = license.CampaignAcronym,
                                                DaysLeft =
                                                    license.Type == LicenseType.License ||
                                                    this.expirationLogic.WillExpire(expirationDate) ?
                                                        this.expirationLogic.GetDaysLeft(expirationDate) : 0,
                                                App = app
                                            }
                       };
        }

        /// <summary>
        /// A null payload is ignored. The path repeats the usersid filter that ReadAll expects, so
        /// a notification for sid S1 targets /licenses?filter[usersid]=S1.
        /// </summary>
        private void DispatchNotification(string userSid, string httpMethod, Resource<LicenseInformation> payload)
        {
            if (payload == null)
            {
                return;
            }

            var notification = Notification.Create(
                httpMethod,
                "/licenses?filter[usersid]=" + userSid,
                "launcher",
                new SingleResourceDocument<LicenseInformation> { Data = payload });
            this.acpMessageBroker.DispatchNotification(notification);
        }

        private void RegisterResourceRepository()
        {
            this.globalResourceProvider.RegisterResourceRepository(
                this,
                new ResourceLocation
                    {
                        Host = "launcher",
                        Path = "/licenses"
                    });
        }

        private void LogLicenseInformation(string licenseId, LicenseType licenseType, int subscription, string appId, string appName)
        {
            // Writes debug output for each resource built, with the subscription shown as its
            // integer value.
            this.logger.Value.Debug(
                $"License information. Id: '{licenseId}' Type: '{licenseType}' Subscription: '{subscription}'. App Id: '{appId}' Name: '{appName}'");
        }

        private void CheckFilter(string filter, List<AcpRequestParameter> filterParameter)
        {
            // Throws a BadRequest ResourceReadException when usersid is absent, which lets ReadAll
            // call First without a guard.
            if (!filterParameter.Any(f => f.Property.Equals("usersid")))
            {
                throw new ResourceReadException(
                    HttpStatusCode.BadRequest,
                    new Error { Title = "Filter has wrong format", Detail = "Wrong filter: " + filter + ", filter should look like: usersid=<userid>." });
            }
        }

        /// <summary>
        /// These fields are declared after the methods and are all set once in the constructor.
        /// </summary>
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IAppInstancesResolverForLicenses appInstancesResolverForLicenses;
        private readonly IAppInformationCreator appInformationCreator;
        private readonly ISessionManager sessionManager;
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IRemoteResource<License> licenseRemoteResource;
        private readonly IRemoteResource<DeviceLicense> deviceLicenseRemoteResource;
        private readonly IExpirationLogic expirationLogic;
    }
}
