/*
 * Serves the "/app-statuses" resource under the host "launcher.proxy.antivirus" on behalf of the
 * "antivirus" provider. Requests are answered from the cached response while the one-shot timer
 * runs. Otherwise they are forwarded to "antivirus", or answered with a guard-down status when the
 * AV is installed but not connected. Notifications from "antivirus" refresh the cache, are re-sent
 * under the proxy's sender name, and may arm the one-shot timer from a "time_out" timestamp; when
 * that timer fires, the status is read again and rewritten. Launcher resource notifications track
 * whether the AV is registered, and its removal starts a periodic check that posts a guard-down
 * notification.
 */
using ITimeoutTimer = Dalrotia.OE.WinCore.Interface.ITimeoutTimer;
using Dalrotia.Acp.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.Common;
using Dalrotia.OE.AvConnector;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public class AvAppStatusProxy : IAvAppStatusProxy
    {
        private const string AppStateSection = "app_state";
        private const string TimeoutAttribute = "time_out";
        private const string StatusAttribute = "status";
        private const string WarningStatus = "action_required";
        /// <summary>
        /// Timestamps have no fractional seconds and no zone suffix; DateTimeFromDate reads them as
        /// UTC.
        /// </summary>
        private const string TimeStampFormat = "yyyy-MM-ddTHH:mm:ss";

        private const string AppStatusesPath = "/app-statuses";

        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IOneShotTimer oneShotTimer;
        private readonly ITimeoutTimer serviceCheckTimer;
        private readonly IErrorCodeLocalizedStringMapper errorCodeLocalizedStringMapper;
        private readonly IAvAvailabiliyProvider avAvailabiliyProvider;
        private readonly Dalrotia.OE.WinCore.AcpMessageProvider.ISynchronizedAcpRequester synchronizedAcpRequester;
        /// <summary>
        /// Last collection response from "antivirus". It is replayed to requesters while the
        /// one-shot timer runs, its app_state entry is rewritten in place by ResetAppStatus, and
        /// its entries are replaced by PUT notifications.
        /// </summary>
        private CollectionResponse<AppStatus> lastResponse;
        /// <summary>
        /// Last notification whose section is app_state. It is rewritten and resent when the
        /// one-shot timer fires.
        /// </summary>
        private Notification<AppStatus> lastStatusNotfication;
        /// <summary>
        /// Id under which the launcher lists the antivirus "/app-statuses" resource. A non-empty
        /// value alone makes IsAvConnectedToAcp return true.
        /// </summary>
        private string avResourceId;
        /// <summary>
        /// Set by every notification from "antivirus". It is cleared only when the launcher deletes
        /// the tracked resource.
        /// </summary>
        private bool avNotificationReceived;

        public AvAppStatusProxy(IAcpMessageBroker acpMessageBroker, IOneShotTimer oneShotTimer,
            ITimeoutTimer serviceCheckTimer, IErrorCodeLocalizedStringMapper errorCodeLocalizedStringMapper,
            IAvAvailabiliyProvider avAvailabiliyProvider, Dalrotia.OE.WinCore.AcpMessageProvider.ISynchronizedAcpRequester synchronizedAcpRequester)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.oneShotTimer = oneShotTimer;
            this.serviceCheckTimer = serviceCheckTimer;
            this.errorCodeLocalizedStringMapper = errorCodeLocalizedStringMapper;
            this.avAvailabiliyProvider = avAvailabiliyProvider;
            this.synchronizedAcpRequester = synchronizedAcpRequester;

            oneShotTimer.Elapsed += OneShotTimerOnElapsed;
            serviceCheckTimer.Elapsed += OnServiceCheckTimer;
            // Requests addressed to the proxy host arrive at RequestHandler.
            acpMessageBroker.RegisterResource<AppStatus>(new ResourceLocation("launcher.proxy.antivirus", AppStatusesPath),
                request => RequestHandler(request));
            // Notifications from the real provider go to NotificationHandler.
            acpMessageBroker.CreateSubscription(new ResourceLocation("antivirus", AppStatusesPath),
                (Notification<AppStatus> notification) => NotificationHandler(notification));
            // The launcher's resource registry reports when the AV provider registers (POST) or
            // unregisters (DELETE).
            acpMessageBroker.CreateSubscription(new ResourceLocation
            {
                Host = "launcher",
                Path = "/resources"
            }, new NotificationHandler<ResourceLocation>(OnResourcesNotification));

            // A one-time synchronous lookup catches a registration that happened before the
            // subscription above existed.
            InitializeAvAppStatusResourceId();
        }

        private void InitializeAvAppStatusResourceId()
        {
            // This is a blocking GET with a 30-second timeout. Any exception is only logged and
            // leaves avResourceId null, so the AV counts as disconnected until a registry POST or
            // an AV notification arrives.
            try
            {
                var resourcesResponse =
                    synchronizedAcpRequester.RequestCollection<ResourceLocation>(Request.Create("GET", "launcher", "/resources"),
                        TimeSpan.FromSeconds(30));
                var avResource =
                    resourcesResponse?.Payload?.Data?.FirstOrDefault(
                        rl =>
                            rl?.Attributes?.Host == "antivirus" &&
                            rl?.Attributes?.Path == AppStatusesPath);
                if (avResource != null)
                {
                    avResourceId = avResource.Id;
                }
            }
            catch (Exception ex)
            {
                LoggerFacade.GetCurrentClassLogger().Error(ex, "Error initializing av resource id");
            }
        }

        private void OnResourcesNotification(Notification<ResourceLocation> notification)
        {
            var resourceLocation = notification?.Payload?.Data?.Attributes;

            // A POST for antivirus "/app-statuses" records the id and stops the service check,
            // because the AV is present.
            if (resourceLocation != null && notification.Verb == "POST" && resourceLocation.Host == "antivirus" &&
                resourceLocation.Path == AppStatusesPath)
            {
                avResourceId = notification.Payload.Data.Id;
                serviceCheckTimer.Stop();
            }
            else if (notification?.Payload?.Data != null && notification.Verb == "DELETE" &&
                     notification.Payload.Data.Id == avResourceId)
            {
                avNotificationReceived = false;
                avResourceId = null;
                serviceCheckTimer.Start(TimeSpan.FromSeconds(5), TimeSpan.FromMinutes(15));
            }
        }

        private void OnServiceCheckTimer(object sender, EventArgs args)
        {
            // This acts only while the AV is still disconnected and no status timeout is pending.
            // The timer stops itself, so each start of the service check dispatches at most one
            // guard-down notification.
            if (!IsAvConnectedToAcp() && !oneShotTimer.IsRunning)
            {
                serviceCheckTimer.Stop();

                acpMessageBroker.DispatchNotification(CreateGuardDownStatusNotification());
            }
        }

        private bool IsAvConnectedToAcp()
        {
            // The AV counts as connected if the registry id is known or any AV notification has
            // arrived since the last DELETE.
            return !string.IsNullOrEmpty(avResourceId) || avNotificationReceived;
        }

        private Notification CreateGuardDownStatusNotification()
        {
            return Notification.Create("POST", AppStatusesPath, "launcher.proxy.antivirus",
                GetGuardDownPayload());
        }

        private Response CreateGuardDownStatusResponse(string id)
        {
            return Response.Create(id, HttpStatusCode.OK, GetGuardDownPayload());
        }

        private SingleResourceDocument<AppStatus> GetGuardDownPayload()
        {
            // Builds an app_state entry with status action_required, systray_state not_ok and the
            // localized guard-down text as display_text.
            return new SingleResourceDocument<AppStatus>
            {
                Data = new Resource<AppStatus>
                {
                    Type = "app-statuses",
                    Attributes = new AppStatus
                    {
                        Section = AppStateSection,
                        RawValue =
                            new Acp.Common.JsonObjectWrapper(
                                "{\"action_id\": 6, \"action_required_count\": 1, \"display_text\": \"" +
                                errorCodeLocalizedStringMapper.GetLocalizedAvErrorMessage(AvActionIds.AVAIL_PROT_STATE_GUARDDOWN) +
                                "\", \"last_event_date\": \"1900-01-01T00:00:00\", \"last_event_id\": 0, \"status\": \"action_required\", \"systray_state\": \"not_ok\"}")
                    }
                }
            };
        }

        /// <summary>
        /// Runs when a status's time_out has been reached. A connected AV is queried again; a
        /// disconnected one is reported as guard-down.
        /// </summary>
        private void OneShotTimerOnElapsed(object sender, EventArgs eventArgs)
        {
            if (IsAvConnectedToAcp())
            {
                var status = default(string);

                try
                {
                    const int statusRequestTimeoutSeconds = 15;
                    // This is a synchronous GET to "antivirus" that waits at most 15 seconds.
                    var response = synchronizedAcpRequester.RequestCollection<AppStatus>(Request.Create("GET", "antivirus",
                        AppStatusesPath), TimeSpan.FromSeconds(statusRequestTimeoutSeconds));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var appStatus = response.Payload?.Data?.FirstOrDefault(a => a.Attributes.Section == AppStateSection)?.Attributes;

                        if (appStatus != null)
                        {
                            var timeout = GetTimeoutFromAppStatus(appStatus);

                            // An expired time_out forces action_required. Otherwise the provider's
                            // own status value is used, which stays null if the attribute is
                            // absent.
                            if (timeout != null && timeout.Value.TotalMilliseconds <= 0)
                            {
                                status = WarningStatus;
                            }
                            else
                            {
                                appStatus.Value.TryGetValue(StatusAttribute, out status);
                            }

                            // A time_out still in the future re-arms the timer and raises
                            // UpdateStart. A missing or past one raises UpdateEnd.
                            if (timeout != null && timeout.Value.TotalMilliseconds > 0)
                            {
                                oneShotTimer.Start(timeout.Value);
                                UpdateStart.SafeInvoke(this, EventArgs.Empty);
                            }
                            else if (timeout == null || timeout.Value.TotalMilliseconds <= 0)
                            {
                                UpdateEnd.SafeInvoke(this, EventArgs.Empty);
                            }
                        }

                        // Only OK responses are cached, including ones without an app_state entry.
                        lastResponse = response;
                    }
                    else
                    {
                        // A non-OK reply or a ResourceReadException marks the status
                        // action_required.
                        status = WarningStatus;
                    }
                }
                catch (ResourceReadException)
                {
                    status = WarningStatus;
                }

                // Status is null only when an OK reply lacked an app_state entry or its status
                // attribute; in that case nothing is rewritten or resent.
                if (status != null)
                {
                    // The cached response and the last notification are edited in place. Their
                    // time_out is dropped, and the notification is sent out again with the new
                    // status.
                    var lastState = lastResponse?.Payload?.Data?.FirstOrDefault(a => a.Attributes.Section == AppStateSection)?.Attributes;
                    ResetAppStatus(lastState, status);
                    ResetAppStatus(lastStatusNotfication?.Payload?.Data?.Attributes, status);
                    if (lastStatusNotfication != null)
                    {
                        ResendNotificaiton(lastStatusNotfication);
                    }
                }
            }
            else
            {
                // A disconnected AV gets its cached statuses marked action_required, and a
                // guard-down notification is dispatched in place of resending the last one.
                var lastState = lastResponse?.Payload?.Data?.FirstOrDefault(a => a.Attributes.Section == AppStateSection)?.Attributes;
                ResetAppStatus(lastState, WarningStatus);
                ResetAppStatus(lastStatusNotfication?.Payload?.Data?.Attributes, WarningStatus);

                acpMessageBroker.DispatchNotification(CreateGuardDownStatusNotification());
            }
        }

        private void ResendNotificaiton(Notification notification)
        {
            // The clone, not the stored notification, gets the proxy host as sender.
            var notificationWithNewSender = Notification.Clone(notification);
            notificationWithNewSender.Sender = "launcher.proxy.antivirus";
            acpMessageBroker.DispatchNotification(notificationWithNewSender);
        }

        /// <summary>
        /// Sets the status attribute and removes time_out. A null status is ignored.
        /// </summary>
        private void ResetAppStatus(AppStatus appStatus, string newStatus)
        {
            if (appStatus != null)
            {
                var currentValue = appStatus.Value;
                currentValue[StatusAttribute] = newStatus;
                currentValue.Remove(TimeoutAttribute);
                appStatus.Value = currentValue;
            }
        }

        private void RequestHandler(CollectionRequest<AppStatus> request)
        {
            // While a timeout is pending, the cached response is replayed under the request's id
            // without contacting "antivirus".
            if (oneShotTimer.IsRunning && lastResponse != null)
            {
                var clonedResponse = Response.Clone(lastResponse);
                clonedResponse.Id = request.Id;
                acpMessageBroker.HandleResponse(clonedResponse);
            }
            else
            {
                // If the AV is not installed, the request gets no response at all.
                if (!avAvailabiliyProvider.IsInstalled())
                {
                    return;
                }

                // A disconnected AV outside Windows startup gets a synthetic guard-down reply.
                // During startup, or when connected, the request is forwarded.
                if (!IsAvConnectedToAcp() && !avAvailabiliyProvider.IsWindowsStarting())
                {
                    var response = CreateGuardDownStatusResponse(request.Id);
                    response.Id = request.Id;
                    acpMessageBroker.HandleResponse(response);
                }
                else
                {
                    ForwardRequestToOriginalProvider(request);
                }
            }
        }

        private void ForwardRequestToOriginalProvider(CollectionRequest<AppStatus> request)
        {
            // The request is re-issued to "antivirus" with the same verb, path and payload. The
            // callback caches the reply, answers the original requester under its id, and arms the
            // timer from the app_state entry.
            var requestToOriginalProvider = Request.Create<CollectionResourceDocument<AppStatus>>(request.Verb, "antivirus",
                request.Path, request.Payload);
            acpMessageBroker.DispatchRequest<AppStatus>(requestToOriginalProvider,
                collectionResponse =>
                {
                    lastResponse = collectionResponse;

                    var copiedCollectionResponse = Response.CreateCollection<AppStatus>(request.Id,
                        collectionResponse.StatusCode, collectionResponse.Payload);
                    acpMessageBroker.HandleResponse(copiedCollectionResponse);

                    var appStatus =
                        collectionResponse.Payload?.Data?.FirstOrDefault(a => a.Attributes.Section == AppStateSection);
                    if (appStatus != null)
                    {
                        RestartTimerForAppStatus(appStatus.Attributes);
                    }
                });
        }

        private void NotificationHandler(Notification<AppStatus> notification)
        {
            var appStatus = notification.Payload?.Data;
            var dispatchNotification = true;
            // Any notification from "antivirus" marks the AV as connected.
            avNotificationReceived = true;

            // A PUT swaps the cached entry with the same section so replayed responses stay
            // current. Sections not already cached are not added.
            if (notification.Verb == "PUT" && appStatus != null)
            {
                var replacedAppStatus =
                    lastResponse?.Payload?.Data?.FirstOrDefault(
                        a => a?.Attributes?.Section == appStatus?.Attributes?.Section);
                if (replacedAppStatus != null)
                {
                    lastResponse.Payload.Data.Remove(replacedAppStatus);
                    lastResponse.Payload.Data.Add(appStatus);
                }
            }

            // app_state notifications are stored. A notification carrying a parsable time_out
            // makes RestartTimerForAppStatus return true and is held back, to be resent by
            // OneShotTimerOnElapsed; one without a time_out is forwarded at once.
            if (appStatus?.Attributes?.Section == AppStateSection)
            {
                lastStatusNotfication = notification;

                dispatchNotification = !RestartTimerForAppStatus(appStatus.Attributes);
            }

            if (dispatchNotification)
            {
                var clonedNotification = Notification<AppStatus>.ConvertFrom(Notification.Clone(notification));
                clonedNotification.Sender = "launcher.proxy.antivirus";
                acpMessageBroker.DispatchNotification(clonedNotification);
            }
        }

        /// <summary>
        /// Returns true whenever the status has a parsable time_out, and starts or restarts the
        /// timer with the remaining time. A time already past is clamped to 1 ms so the timer fires
        /// at once. Without a time_out, a running timer is stopped, UpdateEnd is raised and false
        /// is returned. UpdateStart is raised only when the timer was not running.
        /// </summary>
        private bool RestartTimerForAppStatus(AppStatus appStatus)
        {
            var timeout = GetTimeoutFromAppStatus(appStatus);

            if (oneShotTimer.IsRunning)
            {
                if (timeout != null)
                {
                    if (timeout.Value.TotalMilliseconds <= 0)
                    {
                        timeout = TimeSpan.FromMilliseconds(1);
                    }
                    oneShotTimer.Stop();
                    oneShotTimer.Start(timeout.Value);

                    return true;
                }

                oneShotTimer.Stop();
                UpdateEnd.SafeInvoke(this, EventArgs.Empty);
            }
            else
            {
                if (timeout == null)
                {
                    return false;
                }

                if (timeout.Value.TotalMilliseconds <= 0)
                {
                    timeout = TimeSpan.FromMilliseconds(1);
                }
                oneShotTimer.Start(timeout.Value);
                UpdateStart.SafeInvoke(this, EventArgs.Empty);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the time left until time_out, negative if it has already passed, or null if the
        /// attribute is missing or unparsable. For example, a time_out 90 seconds after
        /// DateTime.UtcNow yields about 00:01:30.
        /// </summary>
        private TimeSpan? GetTimeoutFromAppStatus(AppStatus appStatus)
        {
            var timeout = default(string);
            appStatus?.Value?.TryGetValue(TimeoutAttribute, out timeout);
            if (timeout == null)
            {
                return null;
            }

            var dateTime = DateTimeFromDate(timeout);
            if (dateTime == null)
            {
                return null;
            }

            var timeSpan = dateTime.GetValueOrDefault().Subtract(DateTime.UtcNow);
            return timeSpan;
        }

        /// <summary>
        /// Parses exactly the "yyyy-MM-ddTHH:mm:ss" format with the invariant culture. The value is
        /// read as UTC and returned with Kind Utc; null or non-matching input yields null.
        /// </summary>
        public static DateTime? DateTimeFromDate(string date)
        {
            DateTime result;
            if (date != null && DateTime.TryParseExact(date, TimeStampFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal |
                    DateTimeStyles.AssumeUniversal, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Raised when the one-shot timer is armed with a future timeout.
        /// </summary>
        public event EventHandler UpdateStart;

        /// <summary>
        /// Raised when status timing ends: no time_out, or it has expired.
        /// </summary>
        public event EventHandler UpdateEnd;
    }
}
