/*
 * Describes one package to install: download location, license and email, installer path and
 * arguments, process start behavior, public keys, return-code actions, and optional custom
 * installer, monitor, browser data and prerequisite data.
 */
using Dalrotia.OE.WinCore;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IPackageItem
    {
        /// <summary>
        /// Prerequisites cannot change the ui status and maybe they cannot be removed.
        /// </summary>
        bool IsPrerequisite { get; }

        /// <summary>
        /// Every member except IsPrerequisite is settable, so callers can fill an item in after
        /// creating it.
        /// </summary>
        System.Uri DownloadUri { get; set; }
        string LicenseKey { get; set; }
        string Email { get; set; }
        string InstallerPath { get; set; }
        string CommandLineParameters { get; set; }
        string RelatedServiceIdentifier { get; set; }
        ProcessStartBehavior ProcessStartBehavior { get; set; }
        List<string> PublicKeys { get; set; }
        ICustomInstaller CustomInstaller { get; set; }
        List<ReturnCodeAction> ReturnCodeActions { get; set; }
        IServiceInstallerMonitor ServiceInstallerMonitor { get; set; }
        List<BrowserDeploymentInfo> Data { get; set; }
        PrerequisiteData PrerequisiteData { get; set; }
    }
}
