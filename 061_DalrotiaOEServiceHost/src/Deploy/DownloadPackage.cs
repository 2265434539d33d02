/*
 * Describes one file to fetch: source URI, target folder, service, and the InstallId that pairs it
 * with an install.
 */
using System;

namespace Dalrotia.OE.ServiceHost.Deploy
{
  public class DownloadPackage
  {
    public string DownloadPath { get; set; }

    public Guid InstallId { get; set; }

    public string ServiceIdentifier { get; set; }

    public Uri DownloadUri { get; set; }
  }
}
