/*
 * Describes one package to install: where to fetch it, how to run it, and how to read its return
 * codes. BatchInstaller copies these fields into the deployment install package.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class PackageItem : IPackageItem
    {
        /// <summary>
        /// Derived, not stored: any non-null PrerequisiteData makes the item a prerequisite, and
        /// BatchInstaller then installs it ahead of the others.
        /// </summary>
        public bool IsPrerequisite
        {
            get { return PrerequisiteData != null; }
        }

        public System.Uri DownloadUri { get; set; }
        public string LicenseKey { get; set; }
        public string Email { get; set; }
        public string InstallerPath { get; set; }
        public string CommandLineParameters { get; set; }
        public string RelatedServiceIdentifier { get; set; }
        public ProcessStartBehavior ProcessStartBehavior { get; set; }
        public List<string> PublicKeys { get; set; }
        public ICustomInstaller CustomInstaller { get; set; }
        public List<ReturnCodeAction> ReturnCodeActions { get; set; }
        public IServiceInstallerMonitor ServiceInstallerMonitor { get; set; }
        public List<BrowserDeploymentInfo> Data { get; set; }
        public PrerequisiteData PrerequisiteData { get; set; }
    }
}
