/*
 * Holds quick action resources in an in-memory list and raises the base repository's created,
 * updated and deleted events as the list changes. Add appends without checking for an existing id,
 * so adding an id twice yields two entries. UpdateResource changes the first match and throws when
 * there is none.
 */
using System.Collections.Generic;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources;
using QuickAction = Dalrotia.Acp.Resources.QuickAction;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Acp
{
	public class QuickActionRepository : BaseResourceRepository<QuickAction>
	{
		private readonly List<Resource<QuickAction>> _quickActions;

		public QuickActionRepository()
		{
			_quickActions = new List<Resource<QuickAction>>();
		}

		public override List<Resource<QuickAction>> ReadAll(string filter)
		{
			// The filter is ignored and the live list itself is returned.
			return _quickActions;
		}

		public void Add(string id, QuickAction quickAction)
		{
			var resource = new Resource<QuickAction>
			{
				Id = id,
				Type = typeof (QuickAction).GetAcpTypeName(),
				Attributes = quickAction
			};

			_quickActions.Add(resource);
			OnCreated(new CreatedEventArgs<QuickAction>(quickAction, resource.Id, resource.Type));
		}

		public override void Delete(string id)
		{
			foreach (var quickAction in _quickActions)
			{
				if (quickAction.Id == id)
				{
					_quickActions.Remove(quickAction);
					OnDeleted(new DeletedEventArgs(quickAction.Id, typeof (QuickAction).GetAcpTypeName()));
					// Leaving the loop right after Remove keeps the enumerator from continuing
					// over a list that has just been changed.
					break;
				}
			}
		}

		public override void DeleteAll(string filter)
		{
			foreach (var quickAction in _quickActions)
			{
				// Deleted is raised for every entry before the list is cleared.
				OnDeleted(new DeletedEventArgs(quickAction.Id, typeof(QuickAction).GetAcpTypeName()));
			}

			_quickActions.Clear();
		}

		public void UpdateResource(string id, QuickAction quickAction)
		{
			var resource = _quickActions.Find(a => a.Id == id);
			if (resource == null) throw new System.Exception("Resource not available for update");

			resource.Attributes = quickAction;
			OnUpdated(new UpdatedEventArgs<QuickAction>(resource.Attributes, resource.Id, resource.Type));
		}
	}
}
