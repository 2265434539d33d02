/*
 * Client side of boot scan, which adds started, finished and progress events to the shared
 * analyze, cancel and status calls.
 */
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootScanServiceClient : IBootScanServiceBase
	{
		event BootScanStartedEventHandler OnStarted;

		event BootScanFinishedEventHandler OnFinished;

		event BootScanProgressEventHandler OnProgress;
	}
}
