/*
 * Host side of boot time, which adds a Run call and a SystemIsReady event.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootTimeServiceHost : IBootTimeServiceBase
	{
		DefaultResponse Run(BootTimeRunArgs args);

        event BootTimeSystemIsReadyEventHandler SystemIsReady;
	}
}
