/*
 * Manual update contract: check, download and install, with the state read through GetStatus.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IManualProductUpdateServiceBase
    {
        DefaultResponse Check();

        DefaultResponse Install();

        DefaultResponse Download();

        ManualProductUpdateGetStatusResponse GetStatus();
    }
}
