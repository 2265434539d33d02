/*
 * Sends one Mixpanel event built from the given arguments.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IMixpanelServiceBase
	{
		DefaultResponse SendEvent(MixpanelSendEventArgs args);
	}
}
