/*
 * Keeps users' service models and the launcher informed about the soonest-expiring non-free
 * license on the device. Several triggers all call SendRenewal, which asks the launcher for
 * non-free licenses: a daily periodic timer, the first logon, a systray login message, a backend
 * license subscription and app-instance relationship changes. The soonest license is found and
 * stamped onto each logged-on user's matching service model, either directly or, for a bundle,
 * through each paid app that the backend lists for it. Every stamped model is then recorded in a
 * shared list under a lock. A one-shot timer later re-sends the notifications so the days-left
 * count stays current.
 */
using Dalrotia.Acp.Resources.ConnectClient;
using Dalrotia.Acp.Resources.ConnectServices;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.ServiceHost.AcpMessageRepository.Extensions;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;
using EventArgs = System.EventArgs;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IRenewalNotifier))]
    public class RenewalNotifier : IRenewalNotifier
    {
        /// <summary>
        /// Created on first use, so no logger is resolved unless a message is actually written.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IMessageBroker messageBroker;
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly ISessionManager sessionManager;
        private readonly IUiTabRepository uiTabRepository;
        private readonly IOneShotTimer renewalTimer;
        private readonly IRenewalLogic renewalLogic;
        private readonly IAppImageHelper appImageHelper;
        private readonly IExpiringLicenseReader expiringLicenseReader;
        private readonly IPeriodicTimer periodicTimer;
        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;
        private readonly IAppNotifier appNotifier;
        private readonly IRemoteResource<AppInstance> backendAppInstances;
        private readonly IRemoteResource<App> backendApps;

        private readonly object lockObject = new object();
        /// <summary>
        /// Service models currently flagged as expiring, one per (service identifier, user SID)
        /// pair; always read or changed under lockObject because the timer callback and thread-pool
        /// work touch it concurrently.
        /// </summary>
        private readonly List<ExpiringServiceData> expiringServiceModels = new List<ExpiringServiceData>();

        /// <summary>
        /// Set once a license response has been turned into service-model updates; OnLogOn checks
        /// it to decide whether a logon still needs to trigger a renewal pass.
        /// </summary>
        private bool initialSendRenewalDone = false;

        /// <summary>
        /// Acronym and expiration date of the last license whose old renewal data was cleared,
        /// compared by ClearOldRenewalInformation to avoid clearing again for the same license.
        /// </summary>
        private DateTime lastSoonestExpirationDate = DateTime.MaxValue;
        private string lastAcronymFromExpiringLicense;

        [ImportingConstructor]
        public RenewalNotifier(
            IMessageBroker messageBroker,
            IServiceModelListStorage serviceModelListStorage,
            ISessionManager sessionManager,
            IUiTabRepository uiTabRepository,
            IOneShotTimer renewalTimer,
            IAcpMessageBroker acpMessageBroker,
            IRenewalLogic renewalLogic,
            IAppImageHelper appImageHelper,
            IExpiringLicenseReader expiringLicenseReader,
            IPeriodicTimer periodicTimer,
            IBackendDeviceIdProvider backendDeviceIdProvider,
            IAppNotifier appNotifier,
            IRemoteResource<AppInstance> backendAppInstances,
            IRemoteResource<App> backendApps)
        {
            this.messageBroker = messageBroker;
            this.serviceModelListStorage = serviceModelListStorage;
            this.sessionManager = sessionManager;
            this.uiTabRepository = uiTabRepository;
            this.renewalTimer = renewalTimer;
            this.acpMessageBroker = acpMessageBroker;
            this.renewalLogic = renewalLogic;
            this.appImageHelper = appImageHelper;
            this.expiringLicenseReader = expiringLicenseReader;
            this.periodicTimer = periodicTimer;
            this.backendDeviceIdProvider = backendDeviceIdProvider;
            this.appNotifier = appNotifier;
            this.backendAppInstances = backendAppInstances;
            this.backendApps = backendApps;

            // Daily refresh so days-left counts and expirations are re-evaluated even when no
            // other trigger fires.
            this.periodicTimer.Elapsed += (sender, e) => SendRenewal();
            this.periodicTimer.Start(TimeSpan.FromDays(1));

            this.renewalTimer.Elapsed += RenewalTimerElapsed;
            this.sessionManager.LogOn += OnLogOn;

            // The systray message descriptors are registered before the handler below subscribes
            // to one of their message names.
            MessageSerializer.RegisterMessages(SystrayMessages.MessageDescriptors);

            this.messageBroker.RegisterMessageHandler((message, session, acl) => this.SendRenewal(), "SYSTRAY.SUCCESSFULLY_LOGGED_IN", null);

            // Any change to the backend's license collection re-runs the whole renewal pass.
            this.acpMessageBroker.CreateSubscription(new ResourceLocation("backend", "/v2/licenses"), notification => this.SendRenewal());
            this.backendAppInstances.ResourceRelationshipsChanged += (sender, args) => SendRenewal();
        }

        private void OnLogOn(object sender, SessionChangedEventArgs sessionChangedEventArgs)
        {
            // A logon triggers a pass only until one has completed; the handler then unsubscribes,
            // so later logons rely on the other triggers.
            if (!this.initialSendRenewalDone)
            {
                SendRenewal();
                this.sessionManager.LogOn -= OnLogOn;
            }
        }

        /// <summary>
        /// Re-sends each tracked model's notification so its days-left value advances, then re-arms
        /// the timer for the next occurrence of the expiration time of day.
        /// </summary>
        private void RenewalTimerElapsed(object sender, System.EventArgs e)
        {
            // Stays MinValue when the list is empty, which makes RestartRenewalTimer leave the
            // timer stopped.
            var soonestExpirationDate = DateTime.MinValue;

            lock (this.lockObject)
            {
                foreach (var expiringServiceModel in this.expiringServiceModels)
                {
                    var serviceModel = expiringServiceModel.ServiceModel;
                    var userSid = expiringServiceModel.UserSid;

                    this.uiTabRepository.Refresh(userSid);
                    this.appNotifier.UpdateServiceModel(userSid, serviceModel);
                    SendNotification(serviceModel, userSid, expiringServiceModel.Acronym);
                    // Overwritten on every iteration, so the value passed on is the expiration
                    // date of the last entry in the list.
                    soonestExpirationDate = serviceModel.LicenseExpirationDate;
                }
            }

            RestartRenewalTimer(soonestExpirationDate);
        }

        public void SendRenewal()
        {
            // The launcher request is sent only after the device id resolves; if it cannot be
            // obtained, a warning is logged and nothing else happens.
            this.backendDeviceIdProvider.GetDeviceIdAsync(
                deviceId => this.acpMessageBroker.DispatchRequest(
                    Request.Create("GET", "launcher", "/licenses?filter[type]!=free"),
                    (CollectionResponseHandler<LicenseInformation>)HandleAcpDeviceLicenseResponse),
                exception => this.logger.Value.Warn($"Unable to get device id: {exception.Message}"));
        }

        private void HandleAcpDeviceLicenseResponse(CollectionResponse<LicenseInformation> response)
        {
            // The response is handled on a thread-pool thread, so the broker's callback returns at
            // once.
            ThreadPool.QueueUserWorkItem(o =>
            {
                var expiringLicenseData = GetSoonestExpiringLicenseData(response);
                // No usable license (error response or nothing expiring): every tracked model is
                // reset and each logged-on user's tabs are refreshed.
                if (expiringLicenseData == null)
                {
                    ClearRenewalInformationOnServiceModels(string.Empty);
                    foreach (var session in this.sessionManager.GetAllSessions().Where(session => !string.IsNullOrEmpty(session.UserSid)))
                    {
                        this.uiTabRepository.Refresh(session.UserSid);
                    }

                    return;
                }

                var acronym = expiringLicenseData.Attributes.ServiceId;
                var soonestExpirationDate = expiringLicenseData.Attributes.GetExpirationDateAsUtc();

                // Stale data from a previously expiring license is dropped before the new one is
                // applied.
                ClearOldRenewalInformation(acronym, soonestExpirationDate);
                DistinguishLicenseType(expiringLicenseData.Attributes, soonestExpirationDate);
            });
        }

        private void DistinguishLicenseType(LicenseInformation licenseInformation, DateTime expirationDate)
        {
            // A license without a bundle id maps to one app prototype and is applied directly;
            // otherwise the bundle's apps must first be fetched from the backend.
            if (licenseInformation.BundleId == null)
            {
                Update(licenseInformation.AppPrototype, expirationDate, licenseInformation.ServiceName, false, licenseInformation.ServiceId);
                this.initialSendRenewalDone = true;
                return;
            }

            var request = Request.Create("GET", "backend",
                    $"/v2/apps/{licenseInformation.ServiceId}");

            // Catch.All wraps the thread-pool work so an exception while handling the bundle
            // response does not escape on that thread.
            this.acpMessageBroker.DispatchRequest(request, (ResponseHandler)(response => ThreadPool.QueueUserWorkItem(Catch.All(o =>
                HandleAcpBundledAppsResponse(Response<App>.ConvertFrom(response), expirationDate, licenseInformation.ServiceName, licenseInformation.ServiceId)))));
        }

        private void ClearOldRenewalInformation(string acronymFromExpiringLicense, DateTime soonestExpirationDate)
        {
            // Both the acronym and the date must differ from the last cleared values; changing
            // only one of them leaves existing entries in place.
            if (acronymFromExpiringLicense != this.lastAcronymFromExpiringLicense && soonestExpirationDate != this.lastSoonestExpirationDate)
            {
                ClearRenewalInformationOnServiceModels(acronymFromExpiringLicense);
                this.lastSoonestExpirationDate = soonestExpirationDate;
                this.lastAcronymFromExpiringLicense = acronymFromExpiringLicense;
            }
        }

        private Resource<LicenseInformation> GetSoonestExpiringLicenseData(CollectionResponse<LicenseInformation> response)
        {
            // 404 and 403 are logged as warnings, any other failure as an error; either way null
            // is returned and the caller treats it as "nothing expiring".
            if (response.Payload == null || response.Payload.IsError())
            {
                this.HandleResponseError(response, 
                    "Could not receive license information from backend.", 
                    response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.Forbidden);
                return null;
            }

            return this.expiringLicenseReader.GetSoonestExpiringLicense(response);
        }

        /// <summary>
        /// Stamps the license on matching service models and re-arms the timer from this expiration
        /// date.
        /// </summary>
        private void Update(string serviceIdentifier, DateTime expirationDate, string expiringBundleName, bool bundle, string acronym)
        {
            UpdateExpirationDateAndTabs(expiringBundleName, expirationDate, serviceIdentifier, bundle, acronym);

            RestartRenewalTimer(expirationDate);
        }

        internal void HandleAcpBundledAppsResponse(
            Response<App> response, DateTime expirationDate, string expiringBundleName, string bundleId)
        {
            // On an error response initialSendRenewalDone stays false, so the next logon still
            // triggers a pass.
            if (response.Payload == null || response.Payload.IsError())
            {
                return;
            }

            // Each non-free app in the bundle gets its own Update, all sharing the bundle's name,
            // expiration date and id; each call restarts the timer with the same date.
            foreach (var app in response.GetRelatedResources("apps","apps", this.backendApps))
            {
                if (app.Attributes.LicenseType != LicenseType.Free)
                {
                    Update(app.Attributes.Prototype, expirationDate, expiringBundleName, true, bundleId);
                }
            }

            this.initialSendRenewalDone = true;
        }

        /// <summary>
        /// Only the time of day of the expiration is used. Example: expiring at 08:00 with now
        /// 10:00 gives 24h - 2h = 22h; expiring at 14:00 gives 4h. Five seconds are added so the
        /// timer fires just after that time.
        /// </summary>
        private void RestartRenewalTimer(DateTime expirationDate)
        {
            // MinValue means nothing to schedule; the running timer is left as it is.
            if (expirationDate == DateTime.MinValue)
            {
                return;
            }

            this.renewalTimer.Stop();

            TimeSpan left;
            var utcNow = DateTime.UtcNow;

            if (expirationDate.TimeOfDay < utcNow.TimeOfDay)
            {
                left = TimeSpan.FromDays(1) - (utcNow.TimeOfDay - expirationDate.TimeOfDay);
            }
            else
            {
                left = expirationDate.TimeOfDay - utcNow.TimeOfDay;
            }

            this.renewalTimer.Start(left + TimeSpan.FromSeconds(5));
        }

        private void UpdateExpirationDateAndTabs(
            string expiringBundleName, DateTime expirationDate, string serviceIdentifier, bool bundle, string acronym)
        {
            var newEntries = new List<ExpiringServiceData>();
            // Sessions without a user SID are skipped, since service models are stored per user.
            foreach (var session in this.sessionManager.GetAllSessions())
            {
                if (!string.IsNullOrEmpty(session.UserSid))
                {
                    var serviceModel = this.serviceModelListStorage.GetServiceModel(session.UserSid, serviceIdentifier);
                    if (serviceModel != null)
                    {
                        serviceModel.ExpiringBundleName = expiringBundleName;
                        serviceModel.LicenseExpirationDate = expirationDate;
                        // ExpiringBundleId is set only for bundle licenses; a single-app license
                        // keeps whatever bundle id the model already had.
                        if (bundle)
                        {
                            serviceModel.ExpiringBundleId = acronym;
                        }

                        newEntries.Add(new ExpiringServiceData
                        {
                            Acronym = acronym, 
                            ServiceModel = serviceModel, 
                            UserSid = session.UserSid
                        });

                        // Tab refresh and notification happen outside the lock; only the shared
                        // list needs it.
                        this.uiTabRepository.Refresh(session.UserSid);
                        SendNotification(serviceModel, session.UserSid, acronym);
                    }
                }
            }

            lock (this.lockObject)
            {
                foreach (var newEntry in newEntries)
                {
                    // Prevents duplicate entries when the same service is stamped again for the
                    // same user, for example by several bundle responses.
                    if (!this.expiringServiceModels.Any(t => t.ServiceModel.ServiceIdentifier == newEntry.ServiceModel.ServiceIdentifier && t.UserSid == newEntry.UserSid))
                    {
                        this.expiringServiceModels.Add(newEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Resets every tracked model to "not expiring" (MaxValue date, empty bundle fields),
        /// notifies the launcher for each, then empties the list; the acronym only becomes the
        /// notification's resource id.
        /// </summary>
        private void ClearRenewalInformationOnServiceModels(string acronym)
        {
            lock (this.lockObject)
            {
                foreach (var entry in this.expiringServiceModels)
                {
                    var serviceModel = entry.ServiceModel;
                    var userSid = entry.UserSid;

                    serviceModel.LicenseExpirationDate = DateTime.MaxValue;
                    serviceModel.ExpiringBundleName = string.Empty;
                    serviceModel.ExpiringBundleId = string.Empty;

                    SendNotification(serviceModel, userSid, acronym);
                }

                this.expiringServiceModels.Clear();
            }
        }

        /// <summary>
        /// Publishes one model's state to the launcher, scoped to a user by the usersid filter.
        /// </summary>
        private void SendNotification(ServiceModel serviceModel, string userSid, string acronym)
        {
            var licenseInformationDocument = new SingleResourceDocument<LicenseInformation>
            {
                Data = new Resource<LicenseInformation>
                {
                    Id = acronym,
                    Type = "licenses",
                    Attributes = new LicenseInformation
                    {
                        DaysLeft = this.renewalLogic.GetDaysLeft(serviceModel.LicenseExpirationDate),
                        Icon = serviceModel.Icon == null ? AppImageHelper.IconPlaceHolderPath : this.appImageHelper.GetServiceIconPath(serviceModel.Icon.Name),
                        ServiceName = string.IsNullOrEmpty(serviceModel.ExpiringBundleName) ? serviceModel.ServiceName : serviceModel.ExpiringBundleName,
                        BundleId = serviceModel.ExpiringBundleId
                    }
                }
            };

            var notification = Notification.Create<LicenseInformation>(
                this.renewalLogic.ServiceModelWillExpire(serviceModel) ? "PUT" : "DELETE",
                "/expiring-licenses?filter[usersid]=" + userSid,
                "launcher",
                licenseInformationDocument);

            this.acpMessageBroker.DispatchNotification(notification);
        }

        private void HandleResponseError<T>(CollectionResponse<T> response, string errorMessage, bool logAsWarning)
        {
            // Without error details in the payload only the status code is logged.
            if (response.Payload?.Errors == null)
            {
                LogErrorMessage(logAsWarning, $"{errorMessage} Statuscode: {response.StatusCode}");
                return;
            }

            LogErrorMessage(logAsWarning, $"{errorMessage} Statuscode: {response.StatusCode}. Errors: {response.Payload.GetErrorMessage()}");
        }

        private void LogErrorMessage(bool logAsWarning, string logMessage)
        {
            if (logAsWarning)
            {
                this.logger.Value.Warn(logMessage);
            }
            else
            {
                this.logger.Value.Error(logMessage);
            }
        }
    }
}
