/*
 * Client side, which adds OpenShortcut with its own argument type to the shared disk optimizer
 * calls.
 */
using Dalrotia.Optimizer.Common.Library;
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IDiskOptimizerServiceClient : IDiskOptimizerServiceBase
	{
		DefaultResponse OpenShortcut(DiskOptimizerOpenShortcutArgs args);
	}
}
