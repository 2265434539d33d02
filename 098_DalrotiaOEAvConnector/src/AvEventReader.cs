/*
 * Reads antivirus activity events through the ACP message broker by sending GET requests to the
 * antivirus service's /activities endpoint, with page and filter query strings. Every query goes
 * through GetWinAvEventByFilter, which dispatches the request and blocks for up to ten seconds on
 * an AutoResetEvent until the callback has stored the response data. The public methods differ
 * only in the filter they build: events newer than an id, the latest scan-result event, the latest
 * event outside module 5, or simply the latest event. Results are returned either as raw
 * WinAvEvent attributes or as ServiceEvent objects with formatted messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.AvConnector.Extensions;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.AvConnector
{
    /// <summary>
    /// NonShared gives each importer its own reader instance.
    /// </summary>
    [Export(typeof (IAvEventReader))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AvEventReader : IAvEventReader
    {
        private readonly IAcpMessageBroker acpMessageBroker;

        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public AvEventReader(IAcpMessageBroker acpMessageBroker)
        {
            this.acpMessageBroker = acpMessageBroker;
        }

        public List<ServiceEvent> GetFilteredEvents()
        {
            return this.GetNewerFilteredEvents(0);
        }

        public List<ServiceEvent> GetNewerFilteredEvents(long lastId)
        {
            // Only the first page of at most 100 events is requested. For lastId 42 the query is
            // page[size]=100&page[number]=1&filter[event_id]>42, and GetFilteredEvents passes 0 to
            // get every id above zero.
            var filter = "page[size]=100&page[number]=1&" + "filter[event_id]>" + lastId;
            var winAvEvents = this.GetWinAvEventByFilter(filter);
            return this.GetServiceEventsFromResponse(winAvEvents);
        }

        private List<Resource<WinAvEvent>> GetWinAvEventByFilter(string filter)
        {
            var avEvents = new List<Resource<WinAvEvent>>();
            var eventHandle = new AutoResetEvent(false);

            var request = Request.Create("GET", "antivirus", "/activities?" + filter);
            // The callback sets the handle in every case, but it replaces the empty list only when
            // the status is OK and Data is non-null.
            this.acpMessageBroker.DispatchRequest<WinAvEvent>(request, response =>
            {
                if (response.StatusCode == HttpStatusCode.OK && response.Payload.Data != null)
                {
                    avEvents = response.Payload.Data;
                }

                eventHandle.Set();
            });

            // On timeout the method only logs and returns what avEvents holds, normally the empty
            // list, so callers see no events rather than an exception.
            if (!eventHandle.WaitOne(TimeSpan.FromSeconds(10)))
            {
                this.logger.Value.Warn("Getting events with filter '{0}' timed out.", filter);
            }

            return avEvents;
        }

        private List<ServiceEvent> GetServiceEventsFromResponse(List<Resource<WinAvEvent>> winAvEvents)
        {
            var avEvents = new List<ServiceEvent>();
            var formatter = new EventMessageFormatter();

            // One formatter fills each converted event's message, and events are added in response
            // order.
            winAvEvents.ForEach(winavEvent =>
            {
                var serviceEvent = winavEvent.Attributes.ToServiceEvent();
                formatter.UpdateEventMessage(serviceEvent);
                avEvents.Add(serviceEvent);
            });

            return avEvents;
        }

        public AvLastScanResultData GetLastScanResult()
        {
            // Only the first event on page one is requested for module 4 and title 0x122.
            var scanTitleId = 0x122;
            var filter = string.Format("page[size]=1&page[number]=1&filter[module_id]={0}&filter[title_id]={1}",
                4,
                scanTitleId);

            var winAvEvents = this.GetWinAvEventByFilter(filter);
            if (!winAvEvents.Any())
            {
                // With no matching event, the result has timestamp 0 and default scan counts.
                return new AvLastScanResultData(0, new AvScanResultData());
            }

            var winAvEvent = winAvEvents[0].Attributes;
            return new AvLastScanResultData(winAvEvent.DateAsUnixTimeStamp, this.GetScanResultData(winAvEvent.Parameters));
        }

        /// <summary>
        /// Parameters at indexes 1 to 4 hold the file, folder, malware and error counts, and index
        /// 0 is not read, so the list needs at least five entries. A value that fails to parse,
        /// such as "abc", leaves its count at 0.
        /// </summary>
        private AvScanResultData GetScanResultData(IList<string> parameterValues)
        {
            int files;
            int.TryParse(parameterValues[1], out files);

            int folders;
            int.TryParse(parameterValues[2], out folders);

            int malware;
            int.TryParse(parameterValues[3], out malware);

            int errors;
            int.TryParse(parameterValues[4], out errors);

            return new AvScanResultData
            {
                Files = files,
                Folders = folders,
                Malware = malware,
                Errors = errors
            };
        }

        internal WinAvEvent GetLastEvent()
        {
            // Without a module filter this returns the attributes of the first event on page one,
            // or null when none came back.
            return this.GetWinAvEventByFilter("page[size]=1&page[number]=1").Select(e => e.Attributes).FirstOrDefault();
        }

        public WinAvEvent GetLastStatusRelevantEvent()
        {
            // Events of module 5 are excluded, and null is returned when nothing else exists.
            var filter = string.Format("page[size]=1&page[number]=1&filter[module_id]!={0}", 5);
            var winAvEvents = this.GetWinAvEventByFilter(filter);
            if (!winAvEvents.Any())
            {
                return null;
            }

            return winAvEvents[0].Attributes;
        }

        public WinAvEvent GetLastAppStatusRelevantEvent()
        {
            return this.GetLastEvent();
        }
    }
}
