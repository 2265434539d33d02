/*
 * Serves a single app-state status resource built from the most recent antivirus event, and raises
 * created or updated notifications as new events arrive. Start subscribes through the message
 * broker to antivirus activity notifications and to launcher resource notifications, and both
 * paths lead into OnNewStatusEvent. That method formats the event and caches it in lastAvEvent,
 * which ReadAll also reads. Stop removes both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    [SubstituteRepository(Host = "antivirus", Path = "/app-statuses")]
    [Export(typeof(IAvAppStatusesRepository))]
    public class AvAppStatusesRepository : BaseResourceRepository<AppStatus>, 
                                           IAvAppStatusesRepository, IStartStopable
    {
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IAvEventReader avEventReader;
        /// <summary>
        /// Cache shared by ReadAll and OnNewStatusEvent; while it is null, the next non-null event
        /// raises a created notification instead of an updated one.
        /// </summary>
        private WinAvEvent lastAvEvent;
        private string launcherResourcesSubscriptionId;
        private string avActivitiesSubscriptionId;

        [ImportingConstructor]
        public AvAppStatusesRepository(IAcpMessageBroker acpMessageBroker, IAvEventReader avEventReader)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.avEventReader = avEventReader;
        }

        public void Start()
        {
            SubscribeForLauncherResources();
            SubscribeForAvActivities();
        }

        public void Stop()
        {
            UnsubscribeFromResources();
        }
        
        public override List<Resource<AppStatus>> ReadAll(string filter)
        {
            // Fills the cache lazily from the reader, so if ReadAll runs before any notification,
            // the first later event is reported as updated rather than created.
            if (lastAvEvent == null)
            {
                lastAvEvent = avEventReader.GetLastAppStatusRelevantEvent();
            }

            if (lastAvEvent != null)
            {
                var appStatus = CreateAppStatusFromAvEvent(lastAvEvent);
                // Returns at most one resource, and its Id is freshly generated on each call
                // rather than taken from the event's EventId.
                return new List<Resource<AppStatus>>
                {
                    new Resource<AppStatus>()
                    {
                        Type = appStatus.GetAcpTypeName(),
                        Id = UniqueIdProvider.Get(),
                        Attributes = appStatus
                    }
                };
            }

            // Empty when the reader has no relevant event yet.
            return new List<Resource<AppStatus>>();
        }

        private AppStatus CreateAppStatusFromAvEvent(WinAvEvent winAvEvent)
        {
            return new AppStatus
            {
                Section = "app_state",
                Value = new Dictionary<string, string>
                {
                    {"display_text",
                        string.Format("{0}: {1}", FormatEventDateTime(winAvEvent.DateTime), winAvEvent.Title)
                    },
                }
            };
        }

        private string FormatEventDateTime(DateTime eventDateTime)
        {
            // An event from today shows only the short time ("t"); an event from any other day
            // shows the month-day pattern ("M"), both in the current UI culture.
            return eventDateTime.ToString(eventDateTime.Date == DateTime.Now.Date ? "t" : "M",
                System.Globalization.CultureInfo.CurrentUICulture);
        }

        private void SubscribeForAvActivities()
        {
            avActivitiesSubscriptionId = acpMessageBroker.CreateSubscription<WinAvEvent>(new ResourceLocation
            {
                Host = "antivirus",
                Path = "/activities"
            },
            notification=>OnNewStatusEvent(notification.Payload.Data.Attributes));
        }

        private void SubscribeForLauncherResources()
        {
            launcherResourcesSubscriptionId = acpMessageBroker
                .CreateSubscription<ResourceLocation>(new ResourceLocation
                {
                    Host = "launcher",
                    Path = "/resources"
                },
                notification =>
                {
                    // A launcher POST announcing the antivirus /activities resource prompts a
                    // re-read of the last event, so the status catches up.
                    if (NotificationIsAboutAvActivitiesCreation(notification))
                    {
                        OnNewStatusEvent(avEventReader.GetLastAppStatusRelevantEvent());
                    }
                });
        }

        private void UnsubscribeFromResources()
        {
            // Uses the ids stored by Start, so Stop expects Start to have run first.
            acpMessageBroker.RemoveSubscription(launcherResourcesSubscriptionId);
            acpMessageBroker.RemoveSubscription(avActivitiesSubscriptionId);
        }

        private bool NotificationIsAboutAvActivitiesCreation(Notification<ResourceLocation> notification)
        {
            // All three must match: the POST verb, the /activities path and the antivirus host.
            return notification.Verb == "POST" && notification.Payload.Data.Attributes.Path == "/activities"
                   && notification.Payload.Data.Attributes.Host == "antivirus";
        }

        private void OnNewStatusEvent(WinAvEvent winAvEvent)
        {
            // Null events leave the cache and listeners untouched.
            if (winAvEvent == null)
            {
                return;
            }
            
            var appStatus = CreateAppStatusFromAvEvent(winAvEvent);

            var schemaType = appStatus.GetAcpTypeName();
            // Notifications are keyed by the event's own EventId.
            var id = winAvEvent.EventId.ToString();
            if (lastAvEvent == null)
            {
                OnCreated(new CreatedEventArgs<AppStatus>(appStatus, id, schemaType));
            }
            else
            {
                OnUpdated(new UpdatedEventArgs<AppStatus>(appStatus, id, schemaType));
            }
            
            // The cache is updated only after notifying, so the null check above still sees the
            // previous event.
            lastAvEvent = winAvEvent;
        }
    }
}
