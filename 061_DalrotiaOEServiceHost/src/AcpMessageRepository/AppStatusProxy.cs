/*
 * Sits between clients and the antivirus app-status provider. Requests to the proxy host's copy of
 * the provider's path are answered from a cached response, from a built guard-down status, or by
 * forwarding them to the original host. Notifications from the original host are re-sent with the
 * proxy as sender. The app_state section's time_out timestamp drives a one-shot timer: while it
 * runs, requests get the cache and app_state notifications can be held back, and when it fires the
 * provider is queried again. A second timer, armed when the launcher reports the antivirus
 * endpoint deleted, checks the guard and announces it down.
 */
using ITimeoutTimer = Dalrotia.OE.WinCore.Interface.ITimeoutTimer;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Caching.LiteDb;
using Dalrotia.Acp.Common;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources;
using Dalrotia.OE.AvConnector;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    /// <summary>
    /// UpdateStart and UpdateEnd carry the original provider's host name and mark the start and end
    /// of a window bounded by a future time_out.
    /// </summary>
    public interface IAppStatusProxy
    {
        event EventHandler<EventArgs<string>> UpdateStart;
        event EventHandler<EventArgs<string>> UpdateEnd;

        /// <summary>
        /// Limit for the blocking GET sent when the one-shot timer elapses; 15 seconds unless set.
        /// </summary>
        TimeSpan DefaultRequestTimeSpan { get; set; }
    }

    public class AppStatusProxy : IAppStatusProxy
    {
        /// <summary>
        /// Section name of the status entry whose time_out and status fields this proxy reads and
        /// rewrites.
        /// </summary>
        private const string AppStateSection = "app_state";
        private const string TimeoutAttribute = "time_out";
        private const string StatusAttribute = "status";
        private const string WarningStatus = "action_required";
        /// <summary>
        /// Exact layout expected for time_out values, read as UTC with no fractional seconds or
        /// zone suffix.
        /// </summary>
        private const string TimeStampFormat = "yyyy-MM-ddTHH:mm:ss";

        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly ResourceLocation originalResourceLocation;
        private readonly string proxyHostName;
        private readonly IOneShotTimer oneShotTimer;
        private readonly ITimeoutTimer serviceCheckTimer;
        private readonly IErrorCodeLocalizedStringMapper errorCodeLocalizedStringMapper;
        private readonly IAvAvailabiliyProvider avAvailabiliyProvider;
        /// <summary>
        /// Id of the launcher resource that announced the antivirus endpoint; only a DELETE with
        /// this id arms the service check timer.
        /// </summary>
        private string avResourceId = "0";
        /// <summary>
        /// Latest collection from the original provider, replayed to requesters while the one-shot
        /// timer runs and edited in place by PUT notifications and status resets.
        /// </summary>
        private CollectionResponse<AppStatus> lastResponse;
        /// <summary>
        /// Last notification carrying the app_state section, kept so its status can be rewritten
        /// and re-sent when the one-shot timer elapses.
        /// </summary>
        private Notification<AppStatus> lastStatusNotfication;

        public TimeSpan DefaultRequestTimeSpan { get; set; } = TimeSpan.FromSeconds(15);

        public AppStatusProxy(ResourceLocation originalResourceLocation, string proxyHostName, IAcpMessageBroker acpMessageBroker, IOneShotTimer oneShotTimer, ITimeoutTimer serviceCheckTimer, IErrorCodeLocalizedStringMapper errorCodeLocalizedStringMapper, IAvAvailabiliyProvider avAvailabiliyProvider)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.oneShotTimer = oneShotTimer;
            this.serviceCheckTimer = serviceCheckTimer;
            this.originalResourceLocation = originalResourceLocation;
            this.proxyHostName = proxyHostName;
            this.errorCodeLocalizedStringMapper = errorCodeLocalizedStringMapper;
            this.avAvailabiliyProvider = avAvailabiliyProvider;

            // Timer handlers are attached before the resource is registered, since request and
            // notification handling can start the one-shot timer.
            this.oneShotTimer.Elapsed += OneShotTimerOnElapsed;
            this.serviceCheckTimer.Elapsed += OnServiceCheckTimer;

            // Exposes the provider's path under the proxy host name, so requests sent there reach
            // RequestHandler instead of the provider.
            this.acpMessageBroker.RegisterResource<AppStatus>(new ResourceLocation(proxyHostName, originalResourceLocation.Path), request =>
            {
                RequestHandler(request);
            });
            this.acpMessageBroker.CreateSubscription<AppStatus>(originalResourceLocation, notification =>
            {
                NotificationHandler(notification);
            });
            this.SubscribeForEndpoints();
        }

        public event EventHandler<EventArgs<string>> UpdateStart;

        public event EventHandler<EventArgs<string>> UpdateEnd;

        private void SubscribeForEndpoints()
        {
            // Watches the launcher's resource list to learn when the antivirus endpoint is added
            // or removed.
            this.acpMessageBroker.CreateSubscription<ResourceLocation>(new ResourceLocation { Host = "launcher", Path = "/resources" }, this.OnResourcesNotification);
        }

        private void OnResourcesNotification(Notification<ResourceLocation> notification)
        {
            ResourceLocation rl = notification?.Payload?.Data?.Attributes;
            // A POST for an antivirus resource at the proxied path stops the guard check and keeps
            // the resource id for matching a later DELETE.
            if (rl != null && notification.Verb == "POST" && rl.Host == "antivirus" && rl.Path == this.originalResourceLocation.Path)
            {
                this.serviceCheckTimer.Stop();
                this.avResourceId = notification.Payload.Data.Id;
                return;
            }

            // A DELETE of any other id is ignored.
            if (notification?.Payload?.Data != null && notification.Verb == "DELETE" && notification.Payload.Data.Id == this.avResourceId)
            {
                this.serviceCheckTimer.Start(TimeSpan.FromSeconds(5), TimeSpan.FromMinutes(15));
            }
        }

        private void OnServiceCheckTimer(object sender, System.EventArgs args)
        {
            // Guard-down is reported only while no update window is running on the one-shot timer.
            if (!this.avAvailabiliyProvider.IsGuardRunning()
                && !this.oneShotTimer.IsRunning)
            {
                // Stopping before dispatching limits this to one guard-down notification per
                // arming of the timer.
                this.serviceCheckTimer.Stop();
                this.acpMessageBroker.DispatchNotification(this.CreateGuardDownStatusNotification());
            }
        }

        private Notification CreateGuardDownStatusNotification()
        {
            return Notification.Create("POST", "/app-statuses", "launcher.proxy.antivirus", GetGuardDownPayload());
        }

        private Response CreateGuardDownStatusResponse(string id)
        {
            return Response.Create(id, HttpStatusCode.OK, GetGuardDownPayload());
        }

        /// <summary>
        /// Builds a fixed app_state entry with status action_required and a localized guard-down
        /// message; it has no time_out, so it never starts the one-shot timer.
        /// </summary>
        private SingleResourceDocument<AppStatus> GetGuardDownPayload()
        {
            return new SingleResourceDocument<AppStatus>
            {
                Data = new Resource<AppStatus>
                {
                    Type = "app-statuses",
                    Attributes = new AppStatus
                    {
                        Section = AppStateSection,
                        RawValue = new JsonObjectWrapper("{" +
                                    "\"action_id\": 6, " +
                                    "\"action_required_count\": 1, " +
                                    $"\"display_text\": \"{this.errorCodeLocalizedStringMapper.GetLocalizedAvErrorMessage(AvActionIds.AVAIL_PROT_STATE_GUARDDOWN)}\", " +
                                    "\"last_event_date\": \"1900-01-01T00:00:00\", " +
                                    "\"last_event_id\": 0, " +
                                    "\"status\": \"action_required\", " +
                                    "\"systray_state\": \"not_ok\"}")
                    }
                }
            };
        }

        /// <summary>
        /// Runs when the time_out deadline passes. If the guard is still down, both cached
        /// app_state entries are marked action_required and a guard-down notification is sent
        /// without querying the provider.
        /// </summary>
        private void OneShotTimerOnElapsed(object sender, System.EventArgs eventArgs)
        {
            if (!this.avAvailabiliyProvider.IsGuardRunning())
            {
                this.ResetAppStatus(this.lastResponse?.Payload?.Data?.FirstOrDefault(a => a.Attributes.Section == AppStateSection)?.Attributes, WarningStatus);
                this.ResetAppStatus(this.lastStatusNotfication?.Payload?.Data?.Attributes, WarningStatus);
                this.acpMessageBroker.DispatchNotification(this.CreateGuardDownStatusNotification());
                return;
            }

            string status = null;
            // Otherwise the provider is queried synchronously to learn whether the update finished
            // or set a new deadline.
            SynchronizedAcpRequester acpRequester = new SynchronizedAcpRequester(this.acpMessageBroker);

            try
            {
                CollectionResponse<AppStatus> cr = acpRequester.RequestCollection<AppStatus>(Request.Create("GET", this.originalResourceLocation.Host, this.originalResourceLocation.Path), this.DefaultRequestTimeSpan);

                // A non-OK reply yields action_required and leaves lastResponse unchanged.
                if (cr.StatusCode != HttpStatusCode.OK)
                {
                    status = WarningStatus;
                }
                else
                {
                    AppStatus appStatus = cr.Payload?.Data?.FirstOrDefault(a => a.Attributes.Section == AppStateSection)?.Attributes;
                    if (appStatus != null)
                    {
                        TimeSpan? span = this.GetTimeoutFromAppStatus(appStatus);
                        // A time_out already in the past forces action_required. Otherwise the
                        // provider's own status field is used; if that field is missing, status
                        // stays null and nothing below is rewritten or re-sent.
                        if (span != null && span.Value.TotalMilliseconds <= 0)
                        {
                            status = WarningStatus;
                        }
                        else
                        {
                            appStatus.Value.TryGetValue(StatusAttribute, out status);
                        }

                        // A time_out 90 seconds ahead restarts the one-shot timer for 90 seconds
                        // and raises UpdateStart again; a missing or past time_out ends the window
                        // with UpdateEnd.
                        if (span != null && span.Value.TotalMilliseconds > 0L)
                        {
                            this.oneShotTimer.Start(span.Value);
                            this.UpdateStart.SafeInvoke(this, new EventArgs<string>(this.originalResourceLocation.Host));
                        }
                        else if (span == null || span.Value.TotalMilliseconds <= 0)
                        {
                            this.UpdateEnd.SafeInvoke(this, new EventArgs<string>(this.originalResourceLocation.Host));
                        }
                    }

                    this.lastResponse = cr;
                }
            }
            catch (ResourceReadException)
            {
                status = WarningStatus;
            }

            // Sets the status in both cached entries and drops their time_out, so later deadline
            // checks on them find none; the stored notification is then re-sent with the proxy as
            // sender.
            if (status != null)
            {
                this.ResetAppStatus(this.lastResponse?.Payload?.Data?.FirstOrDefault(a => a.Attributes.Section == AppStateSection)?.Attributes, status);
                this.ResetAppStatus(this.lastStatusNotfication?.Payload?.Data?.Attributes, status);

                if (this.lastStatusNotfication != null)
                {
                    this.ResendNotificaiton(this.lastStatusNotfication);
                }
            }
        }

        private void ResendNotificaiton(Notification notification)
        {
            Notification newNotification = Notification.Clone(notification);
            newNotification.Sender = this.proxyHostName;

            this.acpMessageBroker.DispatchNotification(newNotification);
        }

        /// <summary>
        /// Null entries are ignored, so callers can pass a cache that was never filled; Value is
        /// assigned back after the edit.
        /// </summary>
        private void ResetAppStatus(AppStatus appStatus, string newStatus)
        {
            if (appStatus != null)
            {
                var value = appStatus.Value;
                value[StatusAttribute] = newStatus;
                value.Remove(TimeoutAttribute);

                appStatus.Value = value;
            }
        }

        private void RequestHandler(CollectionRequest<AppStatus> request)
        {
            // While an update window runs, the cached response is replayed under the caller's
            // request id instead of querying the provider.
            if (this.oneShotTimer.IsRunning && this.lastResponse != null)
            {
                Response r = Response.Clone(this.lastResponse);
                r.Id = request.Id;
                this.acpMessageBroker.HandleResponse(r);
                return;
            }

            // When the antivirus is not installed, no response is sent at all.
            if (!this.avAvailabiliyProvider.IsInstalled())
            {
                return;
            }

            // A stopped guard outside Windows startup is answered directly with the built
            // guard-down status.
            if (!this.avAvailabiliyProvider.IsGuardRunning() && !this.avAvailabiliyProvider.IsWindowsStarting())
            {
                Response response = this.CreateGuardDownStatusResponse(request.Id);
                response.Id = request.Id;
                this.acpMessageBroker.HandleResponse(response);
                return;
            }

            this.ForwardRequestToOriginalProvider(request);
        }

        private void ForwardRequestToOriginalProvider(CollectionRequest<AppStatus> request)
        {
            // Keeps the verb, path and payload, retargeted from the proxy host to the original
            // host.
            Request newRequest = Request.Create(request.Verb, this.originalResourceLocation.Host, request.Path, request.Payload);

            this.acpMessageBroker.DispatchRequest<AppStatus>(newRequest, collectionResponse =>
            {
                // Each forwarded reply replaces the cache whatever its status code, and is
                // re-wrapped with the caller's request id before the timer is checked.
                this.lastResponse = collectionResponse;

                CollectionResponse<AppStatus> cr = Response.CreateCollection(request.Id, collectionResponse.StatusCode, collectionResponse.Payload);
                this.acpMessageBroker.HandleResponse(cr);

                Resource<AppStatus> appStatus = collectionResponse.Payload?.Data?.FirstOrDefault(a => a.Attributes.Section == AppStateSection);
                if (appStatus != null)
                {
                    this.RestartTimerForAppStatus(appStatus.Attributes);
                }
            });
        }

        private void NotificationHandler(Notification<AppStatus> notification)
        {
            Resource<AppStatus> appStatus = notification.Payload?.Data;
            bool forwardNotification = true;

            // A PUT swaps the cached entry of the same section for the new one, so replayed
            // responses stay current; sections absent from the cache are not added.
            if (notification?.Verb == "PUT" && appStatus != null)
            {
                Resource<AppStatus> resource = this.lastResponse?.Payload?.Data?.FirstOrDefault(a => a?.Attributes?.Section == appStatus?.Attributes?.Section);
                if (resource != null)
                {
                    this.lastResponse.Payload.Data.Remove(resource);
                    this.lastResponse.Payload.Data.Add(appStatus);
                }

            }

            // For app_state, the notification is stored and, if it starts or restarts the timer,
            // it is held back instead of forwarded.
            if (appStatus?.Attributes?.Section == AppStateSection)
            {
                this.lastStatusNotfication = notification;
                forwardNotification = !this.RestartTimerForAppStatus(appStatus.Attributes);
            }

            if (forwardNotification)
            {
                Notification<AppStatus> newNotification = Notification<AppStatus>.ConvertFrom(Notification.Clone(notification));
                newNotification.Sender = this.proxyHostName;

                this.acpMessageBroker.DispatchNotification(newNotification);
            }
        }

        /// <summary>
        /// Returns true when the one-shot timer was started or restarted. With the timer running, a
        /// time_out restarts it and a missing one stops it and raises UpdateEnd; with it stopped, a
        /// time_out starts it and raises UpdateStart. A past time_out, such as -10000 ms, is
        /// clamped to 1 ms so the elapsed handler runs almost at once.
        /// </summary>
        private bool RestartTimerForAppStatus(AppStatus appStatus)
        {
            TimeSpan? span = this.GetTimeoutFromAppStatus(appStatus);
            if (this.oneShotTimer.IsRunning)
            {
                if (span != null)
                {
                    if (span.Value.TotalMilliseconds <= 0)
                    {
                        span = TimeSpan.FromMilliseconds(1.0);
                    }

                    this.oneShotTimer.Stop();
                    this.oneShotTimer.Start(span.Value);
                    return true;
                }
                
                this.oneShotTimer.Stop();
                this.UpdateEnd.SafeInvoke(this, new EventArgs<string>(this.originalResourceLocation.Host));
                return false;
            }

            if (span == null)
            {
                return false;
            }
            // we MUST guarantee a positive timeout value
            if (span.Value.TotalMilliseconds <= 0)
            {
                span = TimeSpan.FromMilliseconds(1.0);
            }

            this.oneShotTimer.Start(span.Value);

            this.UpdateStart.SafeInvoke(this, new EventArgs<string>(this.originalResourceLocation.Host));
            return true;
        }

        /// <summary>
        /// Returns the time left until time_out against the current UTC clock, negative once
        /// passed, or null when the field is absent or does not parse.
        /// </summary>
        private TimeSpan? GetTimeoutFromAppStatus(AppStatus appStatus)
        {
            appStatus.Value.TryGetValue(TimeoutAttribute, out string timeoutValue);
            if (timeoutValue == null)
            {
                return null;
            }

            DateTime? time = DateTimeFromDate(timeoutValue);
            if (time == null)
            {
                return null;
            }
            return time.Value - DateTime.UtcNow;
        }
        /// <summary>
        /// Null input, a trailing zone letter or fractional seconds give null; the result is kept
        /// in UTC so subtracting DateTime.UtcNow is consistent.
        /// </summary>
        public static DateTime? DateTimeFromDate(string date)
        {
            if (date != null && DateTime.TryParseExact(date, TimeStampFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime parsedDateTime))
            {
                return parsedDateTime;
            }

            return null;
        }
    }
}
