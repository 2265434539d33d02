/*
 * Accepts created speedup actions only to raise Created, which QuickActionHandler listens for;
 * nothing is stored, and the resource is returned unchanged.
 */
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Acp
{
	public class SpeedupActionRepository : BaseResourceRepository<SpeedupAction>
	{
		public override Resource<SpeedupAction> Create(Resource<SpeedupAction> resource)
		{
			OnCreated(new CreatedEventArgs<SpeedupAction>(resource.Attributes, resource.Id, resource.Type));
			return resource;
		}
	}
}
