/*
 * Check, download and install return only a DefaultResponse; the typed status comes from
 * GetStatus.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IManualProductUpdateServiceBase
	{
		DefaultResponse Check();

        DefaultResponse Install();

        DefaultResponse Download();

        ManualProductUpdateGetStatusResponse GetStatus();
	}
}
