/*
 * Declares control of Windows services by name with System.ServiceProcess status and start-mode
 * types: start, stop, status and start-mode queries, delayed start, install, uninstall and a
 * listing with startup details.
 */
using System.Collections.Generic;
using System.ServiceProcess;

namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    public interface IServicesBackend
    {
        bool StartService(string serviceName);

        bool StopService(string serviceName);

        /// <summary>
        /// The status comes back through the out parameter, apart from the bool result.
        /// </summary>
        bool GetServiceStatus(string serviceName,
                              out ServiceControllerStatus serviceStatus);

        bool SetServiceStartMode(string serviceName,
                                 ServiceStartMode startMode);

        bool GetServiceStartMode(string serviceName,
                                 out ServiceStartMode startMode);

        bool DelayService(string serviceName, bool delayed);

        bool InstallService(string serviceName,
                            ServiceStartMode startMode);

        bool UninstallService(string serviceName);

        string ShadowSuffix { get; set; }

        /// <summary>
        /// Returns a list of services with their startup details
        /// </summary>
        /// <returns></returns>
        List<ServiceInfo> GetServices();
    }
}
