/*
 * Service control contract: lists services, starts and stops them, reads and sets start mode,
 * toggles delayed start, and installs or uninstalls them, with bool results.
 */
using System.Collections.Generic;
using System.ServiceProcess;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IServicesBackend
    {
        List<ServiceInfo> GetServices();
        bool StartService(string serviceName);
        bool StopService(string serviceName);
        /// <summary>
        /// Status and start-mode reads return success as a bool and the value through an out
        /// parameter, so check the bool before using the value.
        /// </summary>
        bool GetServiceStatus(string serviceName, out ServiceControllerStatus serviceStatus);
        bool SetServiceStartMode(string serviceName, ServiceStartMode startMode);
        bool GetServiceStartMode(string serviceName, out ServiceStartMode startMode);
        bool DelayService(string serviceName, bool delayed);
        bool InstallService(string serviceName, ServiceStartMode startMode);
        bool UninstallService(string serviceName);
        string ShadowSuffix { get; set; }
    }
}
