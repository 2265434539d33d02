/*
 * A profile that has been applied, can be deactivated and reports each service's earlier state by
 * name.
 */
namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IActiveProfile : IProfileBase
    {
        bool IsPermanent { get; }
        void Deactivate();
        IServiceBase GetPreviousServiceState(string serviceName);
    }
}
