/*
 * Builds the speedup package address under the environment's package domain, with a fixed payload
 * size. The file is quaneto.exe, or quaneto_no_sha2_support.exe when the base class reports no
 * SHA-2 support, checked on each call.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIoc;
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    [ExportEx(typeof(ISpeedupDownloadInfoProvider))]
    public class SpeedupDownloadInfoProvider : BaseDownloadInfoProvider, ISpeedupDownloadInfoProvider
    {
        public SpeedupDownloadInfoProvider(ISha2AvailabilityProvider sha2AvailabilityProvider) : base(sha2AvailabilityProvider)
        {
        }

        public override DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            var payloadSize = 27801088;
            return new DownloadInfo(new Uri($"https://{DalrotiaHostedPackageSettings.GetPackageDomain(environment)}/download/speedup-windows/quaneto{NoSha2Suffix}.exe"), payloadSize);
        }
    }
}
