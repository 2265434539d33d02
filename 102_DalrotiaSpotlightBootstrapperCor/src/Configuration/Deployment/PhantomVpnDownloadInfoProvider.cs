/*
 * Builds the VPN installer URI from the environment's package domain and a fixed file name. The
 * file name gains a suffix when SHA-2 is unavailable. Unlike the antivirus URI, no language enters
 * the path, and the last DownloadInfo argument is false.
 */
#region

using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IPhantomVpnDownloadInfoProvider), IfAlreadyExported.AppendNotKeyed)]
    public class PhantomVpnDownloadInfoProvider : IPhantomVpnDownloadInfoProvider
    {
        private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;

        public PhantomVpnDownloadInfoProvider(ISha2AvailabilityProvider sha2AvailabilityProvider)
        {
            _sha2AvailabilityProvider = sha2AvailabilityProvider;
        }

        public DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            var domain = DalrotiaHostedPackageSettings.GetPackageDomain(environment);
            var sha2Suffix = _sha2AvailabilityProvider.IsAvailable() ? string.Empty : "_no_sha2_support";
            // Without SHA-2 this gives VpnInstaller_no_sha2_support.exe, and otherwise
            // VpnInstaller.exe.
            string fileName = "VpnInstaller" + sha2Suffix + ".exe";
            var uri =
                $"{domain}/download/vpn-win/package/{fileName}";
            return new DownloadInfo(new Uri("https://" + uri), 7543928L, null, false);
        }
    }
}
