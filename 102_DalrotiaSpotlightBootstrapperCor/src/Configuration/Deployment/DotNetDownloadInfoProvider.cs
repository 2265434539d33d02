/*
 * Picks a .NET Framework web installer from the OS version. Four listed builds get the NDP462
 * installer, and any other version gets the ndp48 one. Each choice yields two URIs: a
 * go.microsoft.com fwlink first, then a copy on the environment's package domain. These are passed
 * to DownloadInfo with literal numeric and flag arguments.
 */
#region

using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;
using System;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IDotNetDownloadInfoProvider), IfAlreadyExported.AppendNotKeyed)]
    public class DotNetDownloadInfoProvider : IDotNetDownloadInfoProvider
    {
        private readonly IVersionHelper _versionHelper;

        public DotNetDownloadInfoProvider(IVersionHelper versionHelper)
        {
            _versionHelper = versionHelper;
        }

        public DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            // ToString(3) keeps only major.minor.build, so 10.0.10240.16384 becomes "10.0.10240"
            // and matches a case below. A Version with fewer than three components makes
            // ToString(3) throw ArgumentException.
            var osVersion = _versionHelper.GetOsVersion().ToString(3);
            // The match is on exact strings. Any build not listed, including later Windows 10
            // builds, falls to the default branch.
            switch (osVersion)
            {
                case "6.2.9200":
                case "10.0.10240":
                case "10.0.10586":
                case "10.0.10176":
                    return new DownloadInfo(CreateFramework462Uris(environment), 1429344L, null, true);
                default:
                    return new DownloadInfo(CreateFramework480Uris(environment), 1479400L, null, true);
            }
        }

        private static IEnumerable<Uri> CreateFramework462Uris(BackendEnvironment environment)
        {
            var downloadUrl1 = new Uri("https://go.microsoft.com/fwlink/?linkId=780596");

            var domain = DalrotiaHostedPackageSettings.GetPackageDomain(environment);
            var downloadUrl2 = new Uri($"https://{domain}/download/dotnet-installers/NDP462-KB3151802-Web.exe");

            // The fwlink URI comes first and the package-domain copy second.
            return new[]
            {
                downloadUrl1,
                downloadUrl2,
            };
        }

        private static IEnumerable<Uri> CreateFramework480Uris(BackendEnvironment environment)
        {
            var downloadUrl1 = new Uri("https://go.microsoft.com/fwlink/?linkId=2085155");

            var domain = DalrotiaHostedPackageSettings.GetPackageDomain(environment);
            var downloadUrl2 = new Uri($"https://{domain}/download/dotnet-installers/ndp48-web.exe");

            return new[]
            {
                downloadUrl1,
                downloadUrl2,
            };
        }
    }
}
