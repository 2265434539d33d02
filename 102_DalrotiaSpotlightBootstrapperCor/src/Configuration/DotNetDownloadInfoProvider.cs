/*
 * Chooses which .NET Framework download to offer by comparing the operating system version from
 * the injected helper against a fixed list of builds.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification.Verifier;
using DryIocAttributes;
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    [ExportEx(typeof(IDotNetDownloadInfoProvider), IfAlreadyExported.AppendNotKeyed)]
    public class DotNetDownloadInfoProvider : IDotNetDownloadInfoProvider
    {
        private readonly IVersionHelper _versionHelper;
        private readonly Uri _net462DownloadUri = new Uri("https://go.microsoft.com/fwlink/?linkId=780596");
        private readonly Uri _net48DownloadUri = new Uri("https://go.microsoft.com/fwlink/?linkId=2085155");

        public DotNetDownloadInfoProvider(IVersionHelper versionHelper)
        {
            _versionHelper = versionHelper;
        }


        public DownloadInfo GetDownloadInfo()
        {
            // ToString(3) keeps only major.minor.build, so a version such as 10.0.10586.0 becomes
            // "10.0.10586" and can match the exact string comparisons below.
            var osVersion = _versionHelper.GetOsVersion().ToString(3);

            // Only these four exact builds get the _net462DownloadUri package.
            if (osVersion == "6.2.9200" || osVersion == "10.0.10240" || osVersion == "10.0.10586" || osVersion == "10.0.10176")
            {
                return new DownloadInfo(_net462DownloadUri, 1429344L);
            }

            // Every other version falls through to here, whether it is older or newer than the
            // listed builds.
            return new DownloadInfo(_net48DownloadUri, 1479400L);
        }
    }
}
