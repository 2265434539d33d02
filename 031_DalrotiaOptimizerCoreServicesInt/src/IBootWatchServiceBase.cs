/*
 * Single-call boot watch contract: Run takes an integer session id.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootWatchServiceBase
	{
		DefaultResponse Run(int sessionId);
	}
}
