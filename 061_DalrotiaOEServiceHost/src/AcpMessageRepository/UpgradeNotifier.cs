/*
 * Keeps each signed-in user's service models in step with the backend app instances for this
 * device, setting their upgradeable flag and upgrade text. Session changes, the retry timer, and
 * app-instance create, delete and relationship notifications all call TryUpdateLicenseInformation,
 * which first fetches the backend device id asynchronously. On success, the retry state is reset
 * and app instances filtered by that device are requested; a 2xx response with data is applied to
 * every valid session, and a UI tab refresh is queued for users whose flags changed. If the device
 * id can't be fetched, the class waits for the internet connection to return or retries on a timer
 * whose span doubles on each start.
 */
using ITimeoutTimer = Dalrotia.OE.WinCore.Interface.ITimeoutTimer;
using Dalrotia.Acp.Resources.Common;
using Dalrotia.Acp.Resources.ConnectServices;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.ServiceHost.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IUpgradeNotifier
    {
        void TryUpdateLicenseInformation();
    }

    [Export(typeof(IUpgradeNotifier))]
    public class UpgradeNotifier : IUpgradeNotifier
    {
        /// <summary>
        /// Logger is created on first use, not at construction.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly ISessionManager sessionManager;
        private readonly IUiTabRepository uiTabRepository;
        private readonly ITimeoutTimer retryTimer;
        private readonly IInternetConnectionMonitor internetConnectionMonitor;
        private readonly IRemoteResource<AppInstance> backendAppInstances;
        private readonly IRemoteResource<License> backendLicenses;
        private readonly IRemoteResource<DeviceLicense> backendDeviceLicenses;
        private readonly IRemoteResource<App> backendApps;

        /// <summary>
        /// Shared backoff state: ResetUpdateTimeSpan sets it to 12 seconds and GetRetryTimeSpan
        /// doubles it, so it only grows until the next successful device-id fetch.
        /// </summary>
        private TimeSpan retryTimeSpan;

        [ImportingConstructor]
        public UpgradeNotifier(IBackendDeviceIdProvider backendDeviceIdProvider, IServiceModelListStorage serviceModelListStorage, ISessionManager sessionManager, IUiTabRepository uiTabRepository, ITimeoutTimer retryTimer, IInternetConnectionMonitor internetConnectionMonitor, IRemoteResource<AppInstance> backendAppInstances, IRemoteResource<License> backendLicenses, IRemoteResource<DeviceLicense> backendDeviceLicenses, IRemoteResource<App> backendApps)
        {
            this.serviceModelListStorage = serviceModelListStorage;
            this.sessionManager = sessionManager;
            this.uiTabRepository = uiTabRepository;
            this.retryTimer = retryTimer;
            this.internetConnectionMonitor = internetConnectionMonitor;
            this.backendAppInstances = backendAppInstances;
            this.backendLicenses = backendLicenses;
            this.backendDeviceLicenses = backendDeviceLicenses;
            this.backendApps = backendApps;
            this.backendDeviceIdProvider = backendDeviceIdProvider;

            // Handlers are wired before the span is reset. A notification arriving during
            // construction may therefore start an update before the 12-second base is set.
            sessionManager.ActiveSessionChanged += OnActiveSessionChanged;
            retryTimer.Elapsed += (sender, args) => TryUpdateLicenseInformation();

            SubscribeForNotifications();
            ResetUpdateTimeSpan();
        }

        public void TryUpdateLicenseInformation()
        {
            backendDeviceIdProvider.GetDeviceIdAsync(BackendDeviceIdReceived, ErrorCallback);
        }

        /// <summary>
        /// Doubles before returning, so the first retry after a reset uses 24 seconds, then 48,
        /// then 96.
        /// </summary>
        private TimeSpan GetRetryTimeSpan()
        {
            retryTimeSpan = new TimeSpan(retryTimeSpan.Ticks * 2);

            return retryTimeSpan;
        }

        private void ResetUpdateTimeSpan()
        {
            retryTimeSpan = TimeSpan.FromSeconds(12);
        }

        /// <summary>
        /// Device-id failure path. With no connection, it waits for a status change instead of a
        /// timer. With a connection, it retries on the backoff timer.
        /// </summary>
        private void ErrorCallback(Exception exception)
        {
            retryTimer.Stop();

            if (internetConnectionMonitor.LastKnownStatus != InternetConnectionStatus.Ok)
            {
                // Removing before adding keeps exactly one subscription, even after repeated
                // failures.
                internetConnectionMonitor.StatusChanged -= InternetConnectionMonitorOnStatusChanged;
                internetConnectionMonitor.StatusChanged += InternetConnectionMonitorOnStatusChanged;
            }
            else
            {
                StartRetryTimer();
            }
        }

        private void StartRetryTimer()
        {
            // A running timer is left alone, so the span doubles once per start, not once per
            // failure.
            if (!retryTimer.IsRunning())
            {
                retryTimer.Start(TimeSpan.FromSeconds(4), GetRetryTimeSpan());
            }
        }

        /// <summary>
        /// Unsubscribes on the first Ok status so that only one update follows a reconnect; non-Ok
        /// changes keep it waiting.
        /// </summary>
        private void InternetConnectionMonitorOnStatusChanged(object sender, System.EventArgs eventArgs)
        {
            if (internetConnectionMonitor.LastKnownStatus == InternetConnectionStatus.Ok)
            {
                internetConnectionMonitor.StatusChanged -= InternetConnectionMonitorOnStatusChanged;

                TryUpdateLicenseInformation();
            }
        }

        private void OnActiveSessionChanged(object sender, ActiveSessionChangedEventArgs activeSessionChangedEventArgs)
        {
            // Switching to an invalid session (for example, no user logged on) does not trigger a
            // backend request.
            if (!activeSessionChangedEventArgs.NewActiveSession.IsValid)
            {
                return;
            }

            TryUpdateLicenseInformation();
        }

        private void SubscribeForNotifications()
        {
            // A delete refreshes the UI tabs of every session with a user SID, whether or not any
            // flag changes, and also runs the normal update. Both run on the thread pool so the
            // event handler returns quickly.
            backendAppInstances.ResourceDeleted += (sender, args) =>
            {
                ThreadPool.QueueUserWorkItem(o => HandleDeleteNotification());
                HandleAppInstanceNotification();
            };
            backendAppInstances.ResourceCreated += (sender, args) => HandleAppInstanceNotification();
            backendAppInstances.ResourceRelationshipsChanged += (sender, args) => HandleAppInstanceNotification();
        }

        private void HandleAppInstanceNotification()
        {
            ThreadPool.QueueUserWorkItem(o => TryUpdateLicenseInformation());
        }

        private void HandleDeleteNotification()
        {
            var validSessions = sessionManager.GetAllSessions().Where(s => !string.IsNullOrEmpty(s.UserSid));

            foreach (var session in validSessions)
            {
                uiTabRepository.Refresh(session.UserSid);
            }
        }

        /// <summary>
        /// Success path. It stops pending retries, restores the 12-second base, and drops any
        /// reconnect wait so a later status change doesn't start a second update.
        /// </summary>
        private void BackendDeviceIdReceived(string deviceId)
        {
            retryTimer.Stop();
            ResetUpdateTimeSpan();
            internetConnectionMonitor.StatusChanged -= InternetConnectionMonitorOnStatusChanged;

            SendAppInstanceRequest(deviceId, response =>
            {
                try
                {
                    // A non-2xx response is only logged; no retry is scheduled from here, so the
                    // next attempt comes from another trigger.
                    if ((int)response.StatusCode < 200 || (int)response.StatusCode >= 300)
                    {
                        logger.Value.Warn(GetResponseErrorMessage(response));
                        return;
                    }

                    if (response.Payload?.Data == null)
                    {
                        logger.Value.Error("Received app-instance response with empty payload, license information will not be updated.");
                        return;
                    }

                    UpdateLicenseInformation(response.Payload);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            });
        }

        /// <summary>
        /// Builds the warning text for a failed response, appending the payload's error description
        /// when the payload reports an error. Any exception while reading it leaves the base text.
        /// </summary>
        private string GetResponseErrorMessage(CollectionResponse<AppInstance> response)
        {
            var message = "Not possible to get License information.";
            try
            {
                if (response.Payload != null && response.Payload.IsError())
                {
                    message = message + " " + response.Payload.GetErrorMessage();
                }
            }
            catch
            {
                // ignored because we just wanted to try to get the message description - falling back to standard one
            }

            return message;
        }

        private void SendAppInstanceRequest(string backendDeviceId, Acp.CollectionResponseHandler<AppInstance> responseHandler)
        {
            // The filter is stored on the shared resource object before the request. For a device
            // id of abc, the query becomes filter[device]=abc.
            backendAppInstances.AdditionalGetRequestParameters = $"filter[device]={backendDeviceId}";
            backendAppInstances.GetAllAsync(responseHandler);
        }

        /// <summary>
        /// Applies one app-instance list to each valid session. Sessions without a service model
        /// dictionary are skipped. Each instance with a known app prototype updates that model's
        /// flag and, when a license is linked, its upgrade text. Models not seen in the list then
        /// get their flag cleared.
        /// </summary>
        private void UpdateLicenseInformation(CollectionResourceDocument<AppInstance> appInstanceDocument)
        {
            var appInstances = appInstanceDocument.Data;

            var validSessions = sessionManager.GetAllSessions().Where(s => s.IsValid);
            foreach (var session in validSessions)
            {
                var userSidHasChanged = false;
                var userId = session.UserSid;
                var serviceModelDictionary = serviceModelListStorage.GetServiceModelDictionary(userId);
                if (serviceModelDictionary == null)
                {
                    continue;
                }

                var processedServices = new List<string>();
                foreach (var appInstance in appInstances)
                {
                    var app = GetRelatedApp(appInstance);

                    if (string.IsNullOrEmpty(app?.Prototype))
                    {
                        continue;
                    }
                    // Recorded before the dictionary lookup, so a prototype with no model still
                    // counts as received when unlisted models are cleared.
                    processedServices.Add(app.Prototype);

                    ServiceModel serviceModel;
                    if (!serviceModelDictionary.TryGetValue(app.Prototype, out serviceModel))
                    {
                        logger.Value.Warn("Unable to get service model for {0}", app.Prototype);
                        continue;
                    }

                    userSidHasChanged |= UpdateUpgradeableFlag(app, appInstance?.Attributes, serviceModel);

                    var license = GetRelatedLicense(appInstance);
                    if (license != null)
                    {
                        SetUpgradeText(serviceModel, license, app);
                    }
                }

                userSidHasChanged |= SetUpgradeableFlagForNotReceivedServices(processedServices, serviceModelDictionary);

                // Only flag changes count toward this; upgrade-text updates alone do not queue a
                // refresh.
                if (userSidHasChanged)
                {
                    ThreadPool.QueueUserWorkItem(o => uiTabRepository.Refresh(userId));
                }
            }
        }

        /// <summary>
        /// Follows the first app relationship of the instance to the cached app resource. It
        /// returns null if the relationship, its id or the resource is missing.
        /// </summary>
        private App GetRelatedApp(Resource<AppInstance> appInstance)
        {
            var appResourceIdentifier = appInstance.GetRelationships("app")?.Data?.FirstOrDefault()?.Id;

            if (appResourceIdentifier != null)
            {
                return backendApps.Get(appResourceIdentifier)?.Attributes;
            }
            return null;
        }

        /// <summary>
        /// Follows the first license relationship. A type of device-licenses is resolved from the
        /// device-license resource, and any other type from the license resource. It returns null
        /// when there is no relationship.
        /// </summary>
        private LicenseBase GetRelatedLicense(Resource<AppInstance> appInstance)
        {
            var licenseResource = appInstance.GetRelationships("license")?.Data?.FirstOrDefault();
            if (licenseResource == null)
            {
                return null;
            }

            if (licenseResource.Type == "device-licenses")
            {
                var licenseResourceIdentifier = licenseResource.Id;

                return backendDeviceLicenses.Get(licenseResourceIdentifier)?.Attributes;
            } 

            var deviceLicenseResourceIdentifier = licenseResource.Id;

            return backendLicenses.Get(deviceLicenseResourceIdentifier)?.Attributes;
        }

        /// <summary>
        /// Returns true only when the computed flag differs from the stored one; a stored null
        /// always counts as a change.
        /// </summary>
        private bool UpdateUpgradeableFlag(App app, AppInstance appInstance, ServiceModel serviceModel)
        {
            var upgradeable = IsAppUpgradeable(appInstance, app);
            if(upgradeable == serviceModel.IsUpgradeable)
            {
                return false;
            }

            serviceModel.IsUpgradeable = upgradeable;
            return true;
        }

        /// <summary>
        /// Clears the flag to null on every model whose ServiceIdentifier is absent from the
        /// received prototypes. It returns true if at least one model was not already null.
        /// </summary>
        private bool SetUpgradeableFlagForNotReceivedServices(List<string> receivedServicesList, ServiceModelDictionary serviceModelDictionary)
        {
            var userSidHasChanged = false;
            foreach (var serviceModel in serviceModelDictionary.Values
                .Where(serviceModel => !receivedServicesList
                .Contains(serviceModel.ServiceIdentifier)))
            {
                if (serviceModel.IsUpgradeable != null)
                {
                    serviceModel.IsUpgradeable = null;
                    userSidHasChanged = true;
                }
            }

            return userSidHasChanged;
        }

        private void SetUpgradeText(ServiceModel serviceModel, LicenseBase license, App app)
        {
            // Trial licenses with days remaining get the formatted countdown; expired trials and
            // other license types fall back to the app's own upgrade text.
            if (license.Type == LicenseType.TrialLicense)
            {
                var daysLeft = GetDaysLeft(license.GetExpirationDateAsUtc());
                if (daysLeft > 0)
                {
                    serviceModel.UpgradeText = string.Format(ResourcesEvreBexServiceHost.DaysUntilTrialLicenseExpires, daysLeft);
                    return;
                }
            }

            serviceModel.UpgradeText = app.Resource.UpgradeText;
        }

        /// <summary>
        /// TimeSpan.Days truncates toward zero, then 1 is added. For example, 2 days 5 hours
        /// remaining gives 3, 3 hours remaining gives 1, and 30 hours past expiry gives -1 + 1 = 0.
        /// </summary>
        public int GetDaysLeft(DateTime licenseExpirationDate)
        {
            return (licenseExpirationDate - DateTime.UtcNow).Days + 1;
        }

        /// <summary>
        /// A missing instance counts as not inactive, so the app's own IsUpgradeable decides the
        /// result.
        /// </summary>
        private bool IsAppUpgradeable(AppInstance appInstance, App appAttributes)
        {
            return appInstance?.State != "inactive" && appAttributes.IsUpgradeable;
        }

        /// <summary>
        /// Logs with the exception attached and stops there; nothing is retried.
        /// </summary>
        private void HandleException(Exception e)
        {
            logger.Value.Error(e, "Error on updating License information");
        }
    }
}
