/*
 * Controls Windows services by name with System.ServiceProcess types: start, stop, query status
 * and start mode, set the start mode or delayed start, install, uninstall, and list services.
 */
using System.Collections.Generic;
using System.ServiceProcess;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IServicesBackend
    {
        bool StartService(string serviceName);
        bool StopService(string serviceName);
        /// <summary>
        /// Status and start mode come back through out parameters, and the bool result reports
        /// whether the query succeeded.
        /// </summary>
        bool GetServiceStatus(string serviceName, out ServiceControllerStatus serviceStatus);
        bool SetServiceStartMode(string serviceName, ServiceStartMode startMode);
        bool GetServiceStartMode(string serviceName, out ServiceStartMode startMode);
        bool DelayService(string serviceName, bool delayed);
        bool InstallService(string serviceName, ServiceStartMode startMode);
        bool UninstallService(string serviceName);
        string ShadowSuffix { get; set; }
        List<ServiceInfo> GetServices();
    }
}
