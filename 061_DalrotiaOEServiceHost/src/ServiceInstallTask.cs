/*
 * Holds what one queued installation needs: the service model, its installer and package items,
 * the callback run when it finishes, and the install status the queue reads and sets to Installing
 * when it starts the task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class ServiceInstallTask
    {
        public ServiceModel ServiceModel { get; set; }
        public string UniqueServiceId { get; set; }
        public string BundleId { get; set; }
        public TimeSpan DownloadProgressUpdateInterval { get; set; }
        public InstallStatus Status { get; set; }
        public DeploySource DeploySource { get; set; }
        public Action<ServiceDeploymentStateChangeEventArgs> FinishedAction { get; set; }
        public IServiceInstaller ServiceInstaller { get; set; }
        public List<IPackageItem> Package { get; set; }
        public string UserSid { get; set; }
        public bool ForceDeployment { get; set; }
        public string DeployMessageId { get; set; }
        public string ProductAcronym { get; set; }

        /// <summary>
        /// Returns the first package item that is not a prerequisite; null when Package is null,
        /// empty or holds only prerequisites.
        /// </summary>
        public IPackageItem GetServicePackage()
        {
            var package = Package;
            return package == null ? null : package.FirstOrDefault(p => !p.IsPrerequisite);
        }
    }
}
