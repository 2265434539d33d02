/*
 * Describes one installer run, matched to its download by InstallId. Prerequisite installs set
 * IsPrerequisite and PrerequisiteData, while the service's own install carries the license,
 * process start behavior and monitor.
 */
using Dalrotia.OE.WinCore;
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
  public class InstallPackage
  {
    public Guid InstallId { get; set; }

    public bool IsPrerequisite { get; set; }

    public string ServiceIdentifier { get; set; }

    /// <summary>
    /// Not filled in by DeployCommandConverter; the Mixpanel notifier reads only its file name.
    /// </summary>
    public string InstallerPath { get; set; }

    public List<string> PublicKeys { get; set; }

    public ProcessStartBehavior ProcessStartBehavior { get; set; }

    public IServiceInstallerMonitor ServiceInstallerMonitor { get; set; }

    public ICustomInstaller CustomInstaller { get; set; }

    public List<ReturnCodeAction> ReturnCodeActions { get; set; }

    public string LicenseKey { get; set; }

    public string CommandLineParameters { get; set; }

    public PrerequisiteData PrerequisiteData { get; set; }
  }
}
