/*
 * Collects IPM messages from the backend, keeps them in local storage and serves them to readers.
 * New messages arrive in two ways: as POST notifications on backend /v2/ipms, subscribed in the
 * constructor, or from a GET on the same path. The GET runs every six hours while periodic
 * requests are enabled, or whenever Refresh is called directly. Both paths end in
 * OnNewIpmReceived, which gives the message a unique id, fills a missing expiration date, saves it
 * and raises the created event. Reads accept one fixed filter, and a delete raises an event only
 * when storage reports success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;

using Dalrotia.Acp;
using Dalrotia.OE.WinCore;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IIpmRepository))]
    public class IpmRepository : BaseResourceRepository<Ipm>, IIpmRepository
    {
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IIpmStorage ipmStorage;
        private readonly IIpmCounter ipmCounter;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public IpmRepository(IAcpMessageBroker acpMessageBroker, IIpmStorage ipmStorage, IIpmCounter ipmCounter)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.ipmStorage = ipmStorage;
            this.ipmCounter = ipmCounter;
            // Subscribing in the constructor makes pushed messages arrive from creation on, before
            // any Refresh has run.
            this.acpMessageBroker.CreateSubscription<Ipm>(
                new ResourceLocation("backend", "/v2/ipms"),
                OnReceiveNotification);
        }

        public override List<Resource<Ipm>> ReadAll(string filter)
        {
            CheckFilter(filter);
            return this.ipmStorage.ReadAll();
        }

        private static void CheckFilter(string filter)
        {
            // Only this exact string is accepted; a different parameter order, extra parameters or
            // another category all give 501 Not Implemented.
            if (filter != "filter[category]=ame_message")
            {
                throw new ResourceReadException(HttpStatusCode.NotImplemented, new[] { new Error
                {
                    Title = "Not implemented",
                    Detail = "/ipms repository can be used only with ?filter[category]=ame_message"
                } });
            }
        }

        public override void Delete(string id)
        {
            // A false result from storage becomes a 404 with no error entries, and no deleted
            // event is raised.
            if (!this.ipmStorage.Delete(id))
            {
                throw new ResourceDeleteException(HttpStatusCode.NotFound, new Error[] { });
            }

            this.OnDeleted(
                new DeletedEventArgs(id, typeof(Ipm).GetAcpTypeName()));
        }

        [Scheduled6hoursAction]
        public void RefreshIfPeriodicRequestEnabled()
        {
            if (OeSharedSettings.Ipm.PeriodicRequest.Enabled)
            {
                this.Refresh();
            }
        }

        public void Refresh()
        {
            var uri = "/v2/ipms";
            // The setting only appends the query test2=AME to the path; verb, host and handler
            // stay the same.
            if (OeSharedSettings.Ipm.PeriodicRequest.Bypass48HourAmeCheck)
            {
                uri += "?test2=AME";
            }
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher IPM request sent", null);
            this.acpMessageBroker.DispatchRequest<Ipm>(Request.Create("GET", "backend", uri),
                this.HandleIpmsResponse);
        }

        private void OnReceiveNotification(Notification<Ipm> notification)
        {
            // Only POST notifications add a message; notifications with any other verb are
            // ignored.
            if (notification.Verb == "POST")
            {
                OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher IPM notification received",
                    new Dictionary<string, object>
                    {
                        { "Id", notification.Payload?.Data?.Attributes.CampaignId },
                        { "Category", notification.Payload?.Data?.Attributes.Category }
                    });
                this.OnNewIpmReceived(notification.Payload?.Data);
            }
        }

        private void HandleIpmsResponse(CollectionResponse<Ipm> response)
        {
            // Only the first item of a successful response is used; a failed status or an empty or
            // null data list gives null, which is still tracked and then ends handling.
            var ameIpms = response.StatusCode.IsSuccess()
                ? response.Payload.Data?.FirstOrDefault()
                : null;
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher IPM response received",
                new Dictionary<string, object>
                {
                    { "IPM set", ameIpms != null },
                    { "Id", ameIpms?.Attributes.CampaignId },
                    { "Status Code", 
                        response.StatusCode },
                    { "Category", ameIpms?.Attributes.Category }
                });
            if (ameIpms == null)
            {
                return;
            }
            // Only messages from this polled response are counted; pushed notifications do not
            // pass through the counter.
            this.ipmCounter.CountIpmRecieved(ameIpms.Attributes.CampaignId);
            this.OnNewIpmReceived(ameIpms);
        }

        private void OnNewIpmReceived(Resource<Ipm> ipmResource)
        {
            if (ipmResource == null)
            {
                return;
            }

            var newIpmResource = this.CreatePatchedIpmResource(ipmResource);
            this.ipmStorage.Save(newIpmResource);

            this.OnCreated(new CreatedEventArgs<Ipm>(newIpmResource.Attributes, newIpmResource.Id, newIpmResource.Type));
        }

        private Resource<Ipm> CreatePatchedIpmResource(Resource<Ipm> ipmResource)
        {
            // The suffix gives each saved copy its own id, so two receipts with the same backend
            // id get different local ids.
            var newIpmResource = new Resource<Ipm>
            {
                Id = ipmResource.Id + "_" + UniqueIdProvider.Get(),
                Attributes = ipmResource.Attributes,
                Type = ipmResource.Type
            };

            if (string.IsNullOrEmpty(newIpmResource.Attributes.ExpirationDate))
            {
                this.logger.Value.Error("IPM received without expiration date (Category: " +
                                        newIpmResource.Attributes.Category + ", Campaign ID: " +
                                        newIpmResource.Attributes.CampaignId + ")");

                // A missing date is logged as an error and set to two days after now in UTC; for
                // example, a message received at 10:00 UTC gets an expiry of 10:00 UTC two days
                // later.
                newIpmResource.Attributes.ExpirationDate =
                    (DateTime.UtcNow + TimeSpan.FromDays(2)).ToIso8601WithUtcTimeZone();
            }

            return newIpmResource;
        }
    }
}
