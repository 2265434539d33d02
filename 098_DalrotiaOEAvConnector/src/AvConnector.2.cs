/*
 * Reads antivirus activity events through the ACP message broker and publishes the activity store
 * as the "antivirus" /activities resource. AvEventDatabaseReader builds query-string filters and
 * sends GET requests through the broker. It blocks for up to ten seconds waiting for the callback,
 * then turns the returned WinAvEvent attributes into ServiceEvent objects. InternalAvEndpoint
 * registers a ResourceProvider for that host and path when it is constructed. Its Close method
 * stops repository monitoring and unregisters the resource.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.AvConnector.Extensions;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.AvConnector
{
	internal class AvEventDatabaseReader
	{
		readonly IAcpMessageBroker acpMessageBroker;
		readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

		public AvEventDatabaseReader(IAcpMessageBroker acpMessageBroker)
		{
			this.acpMessageBroker = acpMessageBroker;
		}

		public List<ServiceEvent> GetFilteredEvents()
		{
			return GetNewerFilteredEvents(0);
		}

		public List<ServiceEvent> GetNewerFilteredEvents(long lastId)
		{
			// Asks for only the first page of at most 100 events whose id is above lastId, so
			// newer events beyond those 100 are not returned by this call.
			var filter = "page[size]=100&page[number]=1&filter[event_id]>" + lastId;
			var winAvEvents = GetWinAvEventByFilter(filter);
			return GetServiceEventsFromResponse(winAvEvents);
		}

		List<AcpMessageData<WinAvEvent>> GetWinAvEventByFilter(string filter)
		{
			var avEvents = new List<AcpMessageData<WinAvEvent>>();
			// The broker answers through a callback, and this handle lets the method block until
			// that callback signals.
			var eventHandle = new AutoResetEvent(false);

			var request = Request.Create("GET", "antivirus", "/activities?" + filter);

			acpMessageBroker.DispatchRequest<WinAvEvent>(request, response =>
			{
				// A non-OK status or null data leaves the list empty, so callers see no events
				// instead of an error.
				if (response.StatusCode == HttpStatusCode.OK && response.Payload.Data != null)
				{
					avEvents = response.Payload.Data;
				}
				eventHandle.Set();
			});

			// If ten seconds pass without a callback, a warning is logged and the list is returned
			// as it stands at that moment.
			var finishedWithoutTimeout = eventHandle.WaitOne(TimeSpan.FromSeconds(10));

			if (!finishedWithoutTimeout)
			{
				logger.Value.Warn("Getting events with filter '{0}' timed out.", filter);
			}

			return avEvents;
		}

		List<ServiceEvent> GetServiceEventsFromResponse(List<AcpMessageData<WinAvEvent>> winAvEvents)
		{
			var avEvents = new List<ServiceEvent>();
			var formatter = new EventMessageFormatter();
			winAvEvents.ForEach(winavEvent =>
				{
					var serviceEvent = winavEvent.Attributes.ToServiceEvent();
					formatter.UpdateEventMessage(serviceEvent);
					avEvents.Add(serviceEvent);
				});
			return avEvents;
		}

		/// <summary>
		/// Searches the database for the last entry of an executed scan.
		/// </summary>
		public AvLastScanResultData GetLastScanResult()
		{
			// Asks for a single ScanFinished entry from the scan-start module type.
			var filter = string.Format("page[size]=1&page[number]=1&filter[module_id]={0}&filter[title_id]={1}", (int)AvEvent.ModuleType.ScanStartType, (int)AvEvent.MessageTitle.ScanFinished);
			var events = GetWinAvEventByFilter(filter);

			if (!events.Any())
			{
				// With no finished scan, the result has timestamp 0 and zeroed counts.
				return new AvLastScanResultData(0, new AvScanResultData());
			}

			var avEvent = events[0].Attributes;
			return new AvLastScanResultData(avEvent.DateAsUnixTimeStamp, GetScanResultData(avEvent.Parameters));
		}

		/// <summary>
		/// Index 0 is not read, and indices 1 to 4 hold files, folders, malware and errors. A value
		/// that does not parse becomes 0, and a list with fewer than five entries throws.
		/// </summary>
		AvScanResultData GetScanResultData(IList<string> parameterValues)
		{
			int files, folders, malware, errors;
			int.TryParse(parameterValues[1], out files);
			int.TryParse(parameterValues[2], out folders);
			int.TryParse(parameterValues[3], out malware);
			int.TryParse(parameterValues[4], out errors);
			return new AvScanResultData { Files = files, Folders = folders, Malware = malware, Errors = errors };
		}

		internal ServiceEvent GetLastEvent()
		{
			// Without a filter, this takes the first entry of the first page.
			var avEvents = GetWinAvEventByFilter("page[size]=1&page[number]=1");

			if (!avEvents.Any())
			{
				return null;
			}

			// Unlike GetNewerFilteredEvents, this does not pass the event through
			// EventMessageFormatter.
			return avEvents[0].Attributes.ToServiceEvent();
		}

		/// <summary>
		///  With module "Scanner" you always get the last event of a user triggered scan,
		///  so we do not want to have these scans showed at the startscreen
		/// </summary>
		public ServiceEvent GetLastStatusRelevantEvent()
		{
			// The "!=" filter leaves out every event of the scanner module type.
			var filter = string.Format("page[size]=1&page[number]=1&filter[module_id]!={0}", (int)AvEvent.ModuleType.ScannerType);
			var avEvents = GetWinAvEventByFilter(filter);

			if (!avEvents.Any())
			{
				return null;
			}

			return avEvents[0].Attributes.ToServiceEvent();
		}
	}

	[Export(typeof(InternalAvEndpoint))]
	public class InternalAvEndpoint : IEndpoint
	{
		readonly IAvEventRepository avEventRepository;
		readonly IAcpMessageBroker acpMessageBroker;
		readonly ResourceProvider<WinAvEvent> avEventProvider;
		readonly string registrationId;

		[ImportingConstructor]
		public InternalAvEndpoint(IAvEventRepository avEventRepository, IAcpMessageBroker acpMessageBroker)
		{
			this.avEventRepository = avEventRepository;
			this.acpMessageBroker = acpMessageBroker;

			var location = new ResourceLocation
			{
				Host = RemoteHost,
				Path = "/activities"
			};

			avEventProvider = new ResourceProvider<WinAvEvent>(this.avEventRepository, location, this.acpMessageBroker);

			// The returned id is kept so that Close can unregister the handler.
			registrationId = this.acpMessageBroker.RegisterResource(location, avEventProvider.HandleMessage);
		}

		#region Implementation of IEndpoint

		public string RemoteHost
		{
			get { return "antivirus"; }
		}
		#endregion

		public void Close()
		{
			avEventRepository.StopDatabaseMonitoring();
			// The id is only unregistered when registration returned one.
			if (registrationId != null)
			{
				acpMessageBroker.UnregisterResource(registrationId);
			}
		}
	}
}
