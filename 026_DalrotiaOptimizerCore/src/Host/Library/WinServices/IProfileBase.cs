/*
 * Shared base of profiles: a name and an activation progress event.
 */
namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IProfileBase
    {
        string Name { get; }

        event ActivationProgressHandler ActivationProgress;
    }
}
