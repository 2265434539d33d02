/*
 * Client side of boot apply, which adds started, progress and finished events to the shared
 * optimize, cancel and status calls.
 */
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootApplyServiceClient : IBootApplyServiceBase
	{
		event BootApplyStartedEventHandler OnStarted;

		event BootApplyProgressEventHandler OnProgress;

		event BootApplyFinishedEventHandler OnFinished;
	}
}
