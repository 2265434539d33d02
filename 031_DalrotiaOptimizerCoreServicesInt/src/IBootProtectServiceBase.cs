/*
 * Single-call boot protect contract: Run takes arguments and returns a BootProtectResponse.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IBootProtectServiceBase
    {
        BootProtectResponse Run(BootProtectRunArgs args);
    }
}
