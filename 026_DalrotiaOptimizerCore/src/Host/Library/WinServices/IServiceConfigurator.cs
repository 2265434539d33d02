/*
 * Reads a service's configuration into a ServiceInfo and changes its startup type, both by service
 * name.
 */
namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IServiceConfigurator
    {
        ServiceInfo GetServiceInfo(string ServiceName);

        void ChangeServiceStartType(string serviceName, ServiceStartupType startType);
    }
}
