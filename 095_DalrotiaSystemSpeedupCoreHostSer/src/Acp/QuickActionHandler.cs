using System;
using System.Collections.Generic;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using ServiceStack.Text;
using QuickAction = Dalrotia.Acp.Resources.QuickAction;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Acp
{
	public class QuickActionHandler
	{
		private readonly QuickActionRepository _quickActionRepository;

		private readonly Dictionary<string, Action<string>> _actions = new Dictionary<string, Action<string>>();

		public QuickActionHandler(QuickActionRepository quickActionRepository, SpeedupActionRepository speedupActionRepository)
		{
			_quickActionRepository = quickActionRepository;

			speedupActionRepository.Created += (s, a) =>
			{
				// Ids added without a delegate are stored with a null value, so both checks are
				// needed before invoking.
				if (_actions.ContainsKey(a.CreatedResource.Id) && _actions[a.CreatedResource.Id] != null)
					_actions[a.CreatedResource.Id](a.CreatedResource.Command);
			};
		}

		public void Add(SpeedupQuickAction quickAction)
		{
			var acpQuickAction = ToAcpQuickAction(quickAction);
			_actions[quickAction.Id] = quickAction.Action;
			_quickActionRepository.Add(quickAction.Id, acpQuickAction);
		}

		private QuickAction ToAcpQuickAction(SpeedupQuickAction quickAction)
		{
			// Without a delegate, the caller's own verb, URI and payload are passed through
			// unchanged.
			if (quickAction.Action != null)
				return new QuickAction
				{
					ActionPayload = CreateActionPayload(quickAction.Id, quickAction.Command),
					Text = quickAction.Text,
					Order = quickAction.Order,
					ActionVerb = "POST",
					ActionUri = "acp://Speedup/speedupactions",
					Enabled = quickAction.Enabled,
					Tag = quickAction.Tag
				};

			return new QuickAction
			{
				Enabled = quickAction.Enabled,
				Text = quickAction.Text,
				Order = quickAction.Order,
				ActionVerb = quickAction.ActionVerb,
				ActionUri = quickAction.ActionUri,
				ActionPayload = quickAction.ActionPayload,
				Tag = quickAction.Tag
			};
		}

		public void Update(SpeedupQuickAction quickAction)
		{
			var acpQuickAction = ToAcpQuickAction(quickAction);
			_actions[quickAction.Id] = quickAction.Action;
			_quickActionRepository.UpdateResource(quickAction.Id, acpQuickAction);
		}

		private JsonObject CreateActionPayload(string id, string command)
		{
			var singleResourceDocument = new SingleResourceDocument<SpeedupAction>
			{
				Data = new Resource<SpeedupAction>
				{
					Type = typeof (SpeedupAction).GetAcpTypeName(),
					Attributes = new SpeedupAction
					{
						Command = command,
						Id = id
					}
				}
			};

			// Serializing and then parsing turns the typed document into the JsonObject form that
			// QuickAction.ActionPayload takes.
			return JsonObject.Parse(JsonSerializer.SerializeToString(singleResourceDocument));
		}
	}
}
