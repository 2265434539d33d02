/*
 * Holds one deployment: the service, its working folder, and the matched lists of packages to
 * download and install.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.ServiceHost.Deploy
{
  public class DeployCommand
  {
    public string ServiceIdentifier { get; set; }
    public string DeployPath { get; set; }
    public List<InstallPackage> InstallPackages { get; set; }
    public List<DownloadPackage> DownloadPackages { get; set; }
  }
}
