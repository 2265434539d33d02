/*
 * Reads antivirus activity events from the ACP broker in two ways: a paged query and a pushed
 * subscription. The constructor subscribes to notifications for the activities resource, and each
 * POST notification carrying attributes raises EventCreated. ReadAsync requests events above a
 * given id and reports through its handler once, with the response or, on timeout or failure, an
 * empty list.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.AvConnector
{
    [Export(typeof(IEventReader))]
    public class EventReader : IEventReader
    {
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Only the first page is requested, so one read returns at most this many events, 100 by
        /// default.
        /// </summary>
        public int MaxPageSize { get; set; } = 100;

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

        [ImportingConstructor]
        public EventReader(IAcpMessageBroker acpMessageBroker)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.acpMessageBroker.CreateSubscription<WinAvEvent>(new ResourceLocation { Host = "antivirus", Path = "/activities" }, OnActivityNotification);
        }

        public event EventHandler<EventArgs<WinAvEvent>> EventCreated;

        public void ReadAsync(long lastEventId, ReadResultHandler resultHandler)
        {
            string queryParams = $"page[size]={MaxPageSize}&page[number]=1&filter[event_id]>{lastEventId}";
            var request = Request.Create("GET", "antivirus", "/activities?" + queryParams);
            OneShotTimer timeoutTimer = new OneShotTimer();

            timeoutTimer.Elapsed += (sender, args) =>
            {
                var timeoutCallback = resultHandler;
                // Whichever of the timer and the response runs first takes the handler and nulls
                // it, so the later one finds null and does not report again.
                resultHandler = null;
                timeoutCallback?.Invoke(new System.Collections.Generic.List<WinAvEvent>());
                timeoutTimer.Stop();
            };
            timeoutTimer.Start(Timeout);

            acpMessageBroker.DispatchRequest<WinAvEvent>(request, response =>
            {
                var callback = resultHandler;
                resultHandler = null;
                // The timer is stopped so it does not report an empty list after this response.
                timeoutTimer.Stop();

                if (response.StatusCode == HttpStatusCode.OK && response.Payload.Data != null)
                {
                    // Each returned resource is reduced to its attributes.
                    callback?.Invoke(response.Payload.Data.Select(r => r.Attributes).ToList());
                    return;
                }

                // On a non-OK status or missing data, an empty list is reported, as on a timeout.
                logger.Value.Warn($"Could not read av events. Status code: {response.StatusCode}");
                callback?.Invoke(new System.Collections.Generic.List<WinAvEvent>());
            });
        }

        private void OnActivityNotification(Notification<WinAvEvent> notification)
        {
            // Notifications with any other verb raise no event.
            if (notification.Verb == "POST")
            {
                if (notification?.Payload?.Data?.Attributes != null)
                {
                    EventCreated?.Invoke(this, new EventArgs<WinAvEvent>(notification.Payload.Data.Attributes));
                }
            }
        }
    }
}
