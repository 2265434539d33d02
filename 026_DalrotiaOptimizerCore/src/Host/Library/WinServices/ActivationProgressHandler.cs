/*
 * Callback signature carrying a profile, a percentage, a start flag and a service.
 */
namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public delegate void ActivationProgressHandler(IProfileBase sender, int percentage, bool start, IServiceBase service);
}
