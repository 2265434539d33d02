/*
 * Mirrors the status, refresh, wait, start, close and dispose members of ServiceController for the
 * service named by ServiceName. GetServiceController returns a concrete ServiceController for any
 * service name.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    using System;
    using System.ServiceProcess;

    public interface IServiceController
    {        
        string ServiceName { get; set; }

        ServiceControllerStatus Status { get; }

        void Refresh();

        void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout);

        void Start();

        void Close();

        void Dispose();

        ServiceController GetServiceController(string serviceName);
    }
}
