/*
 * A service state inside a profile that also answers whether it may stop.
 */
namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IProfileServiceBase: IServiceBase
    {
        bool CanStop();
    }
}
