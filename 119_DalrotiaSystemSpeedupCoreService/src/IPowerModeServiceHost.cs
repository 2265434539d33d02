/*
 * Host-side power mode contract that adds an Initialize call.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IPowerModeServiceHost : IPowerModeServiceBase
    {
        DefaultResponse Initialize();
    }
}
