/*
 * Host side, which adds Initialize to the shared power mode calls.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IPowerModeServiceHost : IPowerModeServiceBase
	{
		DefaultResponse Initialize();
	}
}
