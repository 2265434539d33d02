/*
 * Host side, which adds a Heartbeat call to event sending.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IMixpanelServiceHost : IMixpanelServiceBase
	{
		DefaultResponse Heartbeat();
	}
}
