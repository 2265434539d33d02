/*
 * Contract with one Run call taking BootProtectRunArgs and returning BootProtectResponse.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootProtectServiceBase
    {
        BootProtectResponse Run(BootProtectRunArgs args);
    }
}
