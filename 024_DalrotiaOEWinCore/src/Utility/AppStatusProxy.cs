namespace Dalrotia.OE.WinCore.Utility
{
    #region Usings
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;

    using Dalrotia.Acp;
    using Dalrotia.Acp.Messages;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.Acp.Resources;
    using Dalrotia.OE.WinCore.AcpMessageProvider;
    using Dalrotia.OE.WinCore.Interface;

    #endregion

    /// <summary>
    /// Acp proxy for app status resources.
    /// </summary>
    public class AppStatusProxy
    {
        #region Constants

        private const string AppStateSection = @"app_state";

        private const string TimeoutAttribute = @"time_out";

        private const string StatusAttribute = @"status";

        private const string WarningStatus = @"action_required";

        /// <summary>
        /// The timestamps carry no zone designator and are interpreted as UTC.
        /// </summary>
        private const string TimeStampFormat = @"yyyy-MM-ddTHH:mm:ss";

        #endregion

        #region Data members

        /// <summary>
        /// The ACP message broker.
        /// </summary>
        private readonly IAcpMessageBroker acpMessageBroker;

        /// <summary>
        /// The original resource location.
        /// </summary>
        private readonly ResourceLocation originalResourceLocation;

        /// <summary>
        /// The name of this ACP proxy.
        /// </summary>
        private readonly string proxyHostName;

        /// <summary>
        /// The one-shot timer helper.
        /// </summary>
        private readonly IOneShotTimer oneShotTimer;

        /// <summary>
        /// The last response from the list app_status request.
        /// </summary>
        private CollectionResponse<AppStatus> lastResponse;

        /// <summary>
        /// The last response from the app_status notification request.
        /// </summary>
        private Notification<AppStatus> lastStatusNotfication;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AppStatusProxy"/> class.
        /// </summary>
        /// <param name="acpMessageBroker">
        /// The ACP message broker.
        /// </param>
        /// <param name="originalResourceLocation">
        /// The original resource location.
        /// </param>
        /// <param name="proxyHostName">
        /// The host name of this proxy.
        /// </param>
        /// <param name="oneShotTimer">
        /// The one-shot timer.
        /// </param>
        public AppStatusProxy(
            ResourceLocation originalResourceLocation, 
            string proxyHostName, 
            IAcpMessageBroker acpMessageBroker, 
            IOneShotTimer oneShotTimer)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.oneShotTimer = oneShotTimer;
            this.originalResourceLocation = originalResourceLocation;
            this.proxyHostName = proxyHostName;

            // The elapsed handler is attached before any request or notification can start the
            // timer.
            this.oneShotTimer.Elapsed += this.OneShotTimerOnElapsed;

            // register proxy for reading the app status resource
            this.acpMessageBroker.RegisterResource(
                new ResourceLocation(proxyHostName, originalResourceLocation.Path), 
                (CollectionRequest<AppStatus> request) => this.RequestHandler(request));

            // subscribe to the original app status resource
            this.acpMessageBroker.CreateSubscription(
                originalResourceLocation, 
                (Notification<AppStatus> notification) => this.NotificationHandler(notification));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets default request time span.
        /// </summary>
        public TimeSpan DefaultRequestTimeSpan { get; set; } = TimeSpan.FromSeconds(15);

        #endregion
        
        #region Methods

        /// <summary>
        /// Handles when the one shot timer has elapsed. The current status is
        /// requested from the original provider; if that fails or the timeout
        /// has passed, the cached status gets reset with a warning status.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="eventArgs">
        /// The event args.
        /// </param>
        private void OneShotTimerOnElapsed(object sender, EventArgs eventArgs)
        {
            var appStatusValue = (string)null;
            // The request blocks the timer callback for up to DefaultRequestTimeSpan.
            var requester = new SynchronizedAcpRequester(this.acpMessageBroker);

            try
            {
                // Send a request to the original provider to get a more current status
                var response =
                    requester.RequestCollection<AppStatus>(
                        Request.Create(@"GET", this.originalResourceLocation.Host, this.originalResourceLocation.Path),
                        this.DefaultRequestTimeSpan);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    appStatusValue = WarningStatus;
                }
                else
                {
                    var appStatus =
                        response.Payload?.Data?.FirstOrDefault(a => a.Attributes.Section == AppStateSection)?.Attributes;

                    if (appStatus != null)
                    {
                        var timeout = GetTimeoutFromAppStatus(appStatus);

                        // A null timeout makes this lifted comparison false, so a status without a
                        // parseable time_out falls through to reading its status value rather than
                        // to the warning.
                        if (timeout?.TotalMilliseconds <= 0)
                        {
                            appStatusValue = WarningStatus;
                        }
                        else
                        {
                            // If the status attribute is absent, appStatusValue stays null and no
                            // reset follows.
                            appStatus.Value.TryGetValue(StatusAttribute, out appStatusValue);
                        }

                        // The timer is rearmed only for a deadline still in the future. A missing
                        // or lapsed deadline leaves it stopped, so later requests are forwarded
                        // instead of served from the cache.
                        if (timeout?.TotalMilliseconds > 0)
                        {
                            this.oneShotTimer.Start(timeout.Value);
                        }
                    }

                    // The cache is replaced only by an OK response. Failed replies and read
                    // exceptions keep the older cached response, which is then reset below.
                    this.lastResponse = response;
                }
            }
            catch (ResourceReadException)
            {
                // A failed read is treated like an expired deadline, and the cached status is
                // marked as needing user action.
                appStatusValue = WarningStatus;
            }

            // Null here means nothing is reset or resent. That happens when an OK response has no
            // app_state entry, or when its entry has no status attribute.
            if (appStatusValue != null)
            {
                // Resets the status of last response
                var appStatus =
                    this.lastResponse?.Payload?.Data?.FirstOrDefault(
                        a => a.Attributes.Section == AppStateSection)?.Attributes;

                this.ResetAppStatus(appStatus, appStatusValue);

                // Resets the status of last status notification
                this.ResetAppStatus(lastStatusNotfication?.Payload?.Data?.Attributes, appStatusValue);

                // Resend the notification with the new status
                if (this.lastStatusNotfication != null)
                {
                    this.ResendNotificaiton(this.lastStatusNotfication);
                }
            }
        }

        /// <summary>
        /// Resends the notification with the new status after the one shot timer elapsed.
        /// </summary>
        /// <param name="notification">
        /// The notification to resend.
        /// </param>
        private void ResendNotificaiton(Notification notification)
        {
            var notification1 = Notification.Clone(notification);
            // Receivers see the proxy, not the original provider, as the sender, just as with
            // forwarded notifications.
            notification1.Sender = this.proxyHostName;
            this.acpMessageBroker.DispatchNotification(notification1);
        }

        /// <summary>
        /// Sets the status of the app status to the given value and removes its timeout.
        /// </summary>
        /// <param name="appStatus">
        /// The app status attributes.
        /// </param>
        /// <param name="newStatus">
        /// The new status value.
        /// </param>
        private void ResetAppStatus(AppStatus appStatus, string newStatus)
        {
            if (appStatus != null)
            {
                var attributes = appStatus.Value;

                attributes[StatusAttribute] = newStatus;
                // Dropping time_out makes GetTimeoutFromAppStatus return null for this entry, so
                // the reset status is not taken as an active deadline again.
                attributes.Remove(TimeoutAttribute);

                // The dictionary is written back so the change lands in the attributes even if the
                // getter returns a copy.
                appStatus.Value = attributes;
            }
        }

        /// <summary>
        /// The request handler.
        /// </summary>
        /// <param name="request">
        /// The request.
        /// </param>
        private void RequestHandler(CollectionRequest<AppStatus> request)
        {
            // The cached reply is used only while a deadline is pending and a response exists.
            // Otherwise the request goes to the original provider, whose reply refills the cache.
            if (this.oneShotTimer.IsRunning && this.lastResponse != null)
            {
                // Retrieve last response from provider first and serve request
                var response = Response.Clone(this.lastResponse);
                // The cached reply carries the Id of the request that produced it. It must take
                // the current request's Id so the broker matches it to this caller.
                response.Id = request.Id;

                this.acpMessageBroker.HandleResponse(response);
            }
            else
            {
                this.ForwardRequestToOriginalProvider(request);
            }
        }

        /// <summary>
        /// Sends a request to the original provider of the app status resource.
        /// </summary>
        /// <param name="request">
        /// The request to forward.
        /// </param>
        private void ForwardRequestToOriginalProvider(CollectionRequest<AppStatus> request)
        {
            var requestToOriginalProvider = Request.Create(
                request.Verb, 
                this.originalResourceLocation.Host, 
                request.Path, 
                request.Payload);

            this.acpMessageBroker.DispatchRequest(requestToOriginalProvider, delegate(CollectionResponse<AppStatus> collectionResponse)
            {
                // Unlike the timer path, this caches the forwarded reply whatever its status code.
                this.lastResponse = collectionResponse;

                // Serve original response
                var proxyResponse = Response.CreateCollection(request.Id, collectionResponse.StatusCode, collectionResponse.Payload);
                this.acpMessageBroker.HandleResponse(proxyResponse);

                // Reset timer when a response from the original provider has been received
                var appStatus =
                    collectionResponse.Payload?.Data?.FirstOrDefault(
                        a => a.Attributes.Section == AppStateSection);
                // Only an app_state entry can carry the deadline that drives the timer. Other
                // replies leave the timer as it is.
                if (appStatus != null)
                {
                    this.ResetTimerFromAppStatus(appStatus.Attributes);
                }
            });
        }

        /// <summary>
        /// Notification handler for forwarding subscribed events to acp system.
        /// </summary>
        /// <param name="notification">
        /// The notification.
        /// </param>
        private void NotificationHandler(Notification<AppStatus> notification)
        {
            // Update current response
            var appStatus = notification.Payload?.Data;
            // A PUT only replaces an entry whose section is already cached. If nothing is cached,
            // or the section is new, the cache is left unchanged.
            if (notification.Verb == @"PUT" && appStatus != null)
            {
                var lastData = this.lastResponse?.Payload?.Data?.FirstOrDefault(
                    a => a.Attributes.Section == appStatus.Attributes?.Section);
                if (lastData != null)
                {
                    this.lastResponse.Payload.Data.Remove(lastData);
                    this.lastResponse.Payload.Data.Add(appStatus);
                }
            }

            // Reset timer
            if (appStatus?.Attributes?.Section == AppStateSection)
            {
                // Only app_state notifications are kept, because the elapsed handler resends the
                // last one with the reset status.
                this.lastStatusNotfication = notification;
                this.ResetTimerFromAppStatus(appStatus.Attributes);
            }

            // Forward notification to acp system
            var notif = Notification<AppStatus>.ConvertFrom(Notification.Clone(notification));
            // The sender is rewritten so subscribers of the proxy resource see the proxy as the
            // origin.
            notif.Sender = this.proxyHostName;
            this.acpMessageBroker.DispatchNotification(notif);
        }

        /// <summary>
        /// Evalutes app status attributes and resets the timer.
        /// </summary>
        /// <param name="appStatus">
        /// The app status attributes.
        /// </param>
        private void ResetTimerFromAppStatus(AppStatus appStatus)
        {
            // Stopping first means an earlier deadline cannot fire after a newer status has
            // replaced it. It also leaves the timer stopped when the new status has no time_out.
            this.oneShotTimer.Stop();

            var timeout = GetTimeoutFromAppStatus(appStatus);
            if (timeout != null)
            {
                if (timeout.Value.TotalMilliseconds <= 0)
                {
                    // A deadline already passed is clamped to 1 ms, so the elapsed handler runs
                    // almost at once and refetches. For example, a time_out 5 s in the past gives
                    // -5000 ms, which becomes 1 ms.
                    timeout = TimeSpan.FromMilliseconds(1);
                }

                this.oneShotTimer.Start(timeout.Value);
            }
        }

        /// <summary>
        /// Gets the Timeout TimeSpan from the timeout value (string) in the Resource AppStatus object.
        /// </summary>
        /// <param name="appStatus">
        /// The app status attributes.
        /// </param>
        /// <returns>Returns the Timeout TimeSpan</returns>
        private TimeSpan? GetTimeoutFromAppStatus(AppStatus appStatus)
        {
            var timeoutString = (string)null;
            appStatus.Value.TryGetValue(TimeoutAttribute, out timeoutString);

            if (timeoutString == null)
            {
                return null;
            }

            var timeoutTime = DateTimeFromDate(timeoutString);
            if (!timeoutTime.HasValue)
            {
                return null;
            }

            // The result is the time left until the deadline and is negative once the deadline has
            // passed. For example, a time_out 90 s after the current UTC time yields 00:01:30.
            return timeoutTime.GetValueOrDefault().Subtract(DateTime.UtcNow);
        }

        /// <summary>
        /// Converts a string to a Nullable DateTime
        /// </summary>
        /// <param name="date">The string to convert</param>
        /// <returns>Returns a Nullable DateTime</returns>
        public static DateTime? DateTimeFromDate(string date)
        {
            var dateTimeValue = default(DateTime);
            // Any text not exactly in TimeStampFormat, such as one with fractional seconds or a
            // zone suffix, yields null. Callers then treat it as having no timeout.
            if (date != null &&
                DateTime.TryParseExact(
                    date, 
                    TimeStampFormat, 
                    CultureInfo.InvariantCulture, 
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, 
                    out dateTimeValue))
            {
                return dateTimeValue;
            }

            return null;
        }

        #endregion
    }
}
