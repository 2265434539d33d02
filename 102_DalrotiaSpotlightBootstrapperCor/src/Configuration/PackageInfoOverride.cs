/*
 * Carries replacement download URLs and command-line parameters for one package; both stay
 * settable after construction and neither is checked for null.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
  public class PackageInfoOverride
  {
    public PackageInfoOverride(
      ICollection<Uri> downloadUrls,
      string commandLineParameters)
    {
      this.DownloadUrls = downloadUrls;
      this.CommandLineParameters = commandLineParameters;
    }

    public ICollection<Uri> DownloadUrls { get; set; }

    public string CommandLineParameters { get; set; }
  }
}
