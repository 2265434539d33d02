/*
 * Holds the settings, collaborators and status for installing one service, and picks the service's
 * own package from a list that may also hold prerequisites.
 */
namespace Dalrotia.OE.ServiceHost
{
    #region namespaces

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    #endregion
    #region class

    public class ServiceInstallTask
    {
        #region properties

        public ServiceModel ServiceModel { get; set; }

        public String UserServiceId { get; set; }

        public TimeSpan DownloadProgressUpdateInterval { get; set; }

        public InstallStatus Status { get; set; }

        public DeploySource DeploySource { get; set; }

        public Action<ServiceDeploymentStateChangeEventArgs> FinishedAction { get; set; }

        public IServiceInstaller ServiceInstaller { get; set; }

        public List<IPackageItem> Package { get; set; }

        public IPackageItem GetServicePackage()
        {
            // Returns the first non-prerequisite item, so list order decides which wins; a null
            // list or one holding only prerequisites gives null.
            return Package == null ? null : Package.FirstOrDefault(p => !(p is IPrerequisitePackageItem));
        }

        #endregion
    }
    #endregion
}
