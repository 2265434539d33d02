/*
 * Builds the VPN installer address under the environment's package domain, paired with a fixed
 * payload size.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIoc;
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    [ExportEx(typeof(IPhantomVpnDownloadInfoProvider))]
    public class PhantomVpnDownloadInfoProvider : BaseDownloadInfoProvider, IPhantomVpnDownloadInfoProvider
    {
        public PhantomVpnDownloadInfoProvider(ISha2AvailabilityProvider sha2AvailabilityProvider) : base(sha2AvailabilityProvider)
        {
        }

        public override DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            var payloadSize = 7543928;
            var packageDomain = DalrotiaHostedPackageSettings.GetPackageDomain(environment);
            // Without SHA-2 this is VpnInstaller_no_sha2_support.exe, and with it
            // VpnInstaller.exe. The suffix is read fresh on each call.
            var installerName = $"VpnInstaller{NoSha2Suffix}.exe";
            return new DownloadInfo(new Uri($"https://{packageDomain}/download/vpn-win/package/{installerName}"), payloadSize);
        }
    }
}
