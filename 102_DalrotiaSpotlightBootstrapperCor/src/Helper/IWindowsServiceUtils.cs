namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using System;
    using System.ServiceProcess;

    /// <summary>
    /// Helpers for Windows services, each identified by its service name. They can start or stop a
    /// service within a timeout, query its status, install, delete or disable it, and set its start
    /// mode or failure actions. The bool methods report success, and TryGetStatus passes the status
    /// back through an out parameter.
    /// </summary>
    public interface IWindowsServiceUtils
    {
        bool EnsureStarted(string serviceName, TimeSpan timeout);

        bool EnsureStopped(string serviceName, TimeSpan timeout);

        bool TryGetStatus(string serviceName, out ServiceControllerStatus status);

        void Delete(string serviceName);

        bool Exists(string serviceName);

        bool Install(string servicePath, string serviceParameters, string serviceName, string serviceDisplayName, ServiceStartMode mode);

        /// <summary>
        /// The actions are a params array, so a caller can pass any number of them, including none.
        /// </summary>
        void SetFailureActions(string serviceName, string command, params WindowsServiceUtils.ScAction[] actions);

        void SetServiceToStartAutomatically(string serviceName);

        void SetServiceToStartDelayed(string serviceName);

        void Disable(string serviceName);
    }
}
