/*
 * Posts validated app events to the launcher's "/app-events" path through the message broker. Each
 * event is wrapped in a JSON:API resource with a fresh GUID id and the token in its meta. The
 * response is only logged.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Common;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
	[Export(typeof(IAppEventsSender))]
	public class AppEventsSender : IAppEventsSender
	{
		private readonly IAcpMessageBroker acpMessageBroker;
		private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

		[ImportingConstructor]
		public AppEventsSender(IAcpMessageBroker acpMessageBroker)
		{
			this.acpMessageBroker = acpMessageBroker;
		}

		public void SendEvent(AppEvents appEvents)
		{
			// Without an explicit token, the shared AppEventsToken.Token is used.
			SendEvent(appEvents, AppEventsToken.Token);
		}
		public void SendEvent(AppEvents appEvents , string token)
		{
			VerifyAppEvents(appEvents, token);

			var content = new Resource<AppEvents>
			{
				Id = Guid.NewGuid().ToString(),
				Type = "app-events",
				Attributes = appEvents,
				Meta = new JsonObjectWrapper(JsonSerializer.SerializeToString(GetAppEventMetaData(token)))
			};

			logger.Value.Debug("Send app-events " + appEvents.EventType);
			acpMessageBroker.DispatchRequest(Dalrotia.Acp.Messages.Request.Create("POST", "launcher", "/app-events", content),
				delegate (Dalrotia.Acp.Messages.Response response)
				{
					logger.Value.Debug($"Send app-events result: {response.StatusCode}");
				});
		}

		private static void VerifyAppEvents(AppEvents appEvents, string token)
		{
			// Checks run in order, so with an empty token and a null appEvents the exception names
			// "token"; empty strings also raise ArgumentNullException.
			if (string.IsNullOrEmpty(token))
			{
				throw new ArgumentNullException("token");
			}

			if (appEvents == null)
			{
				throw new ArgumentNullException("appEvents");
			}

			if (string.IsNullOrEmpty(appEvents.EventType))
			{
				throw new ArgumentNullException("EventType");
			}

			if (string.IsNullOrEmpty(appEvents.Name))
			{
				throw new ArgumentNullException("Name");
			}

			if (string.IsNullOrEmpty(appEvents.Service))
			{
				throw new ArgumentNullException("Service");
			}
		}

		private AppEventMetaData GetAppEventMetaData(string token)
		{
			AppEventMetaData appEventMetaData = new AppEventMetaData
			{
				Token = token
			};
			return appEventMetaData;
		}
	}
}
