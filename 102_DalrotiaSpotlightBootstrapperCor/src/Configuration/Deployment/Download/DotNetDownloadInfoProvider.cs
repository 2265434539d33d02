/*
 * Chooses a .NET Framework web installer by OS version: the four listed builds get 4.6.2 and every
 * other version gets 4.8. GetDownloadInfo returns an ordered list of sources with a fixed size per
 * version. GetManualDownloadUri gives a single page address for the same split but ignores SHA-2
 * availability.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIoc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    [ExportEx(typeof(IDotNetDownloadInfoProvider))]
    public class DotNetDownloadInfoProvider : BaseDownloadInfoProvider, IDotNetDownloadInfoProvider
    {
        private readonly IVersionHelper _versionHelper;

        public DotNetDownloadInfoProvider(
            IVersionHelper versionHelper,
            ISha2AvailabilityProvider sha2AvailabilityProvider) : base(sha2AvailabilityProvider)
        {
            _versionHelper = versionHelper;
        }

        /// <summary>
        /// Recomputed on each read: it queries the OS version and compares only its first three
        /// components. For example, 10.0.10586.0 becomes "10.0.10586" and counts as old, while
        /// 10.0.17763.0 does not.
        /// </summary>
        private bool IsOldOperatingSystem
        {
            get
            {
                var os = _versionHelper.GetOsVersion();
                var oldVersions = new[]
                {
                    "6.2.9200", //  Windows 8
                    "10.0.10240", // Windows 10 RTM
                    "10.0.10586", // Windows 10 1511
                    "10.0.10176", // Windows 10 Insider
                };
                return oldVersions.Contains(os.ToString(3));
            }
        }

        public Uri GetManualDownloadUri()
        {
            var downloadUri = IsOldOperatingSystem
                ? "https://dotnet.microsoft.com/download/dotnet-framework/thank-you/net462-web-installer"
                : "https://dotnet.microsoft.com/download/dotnet-framework/thank-you/net48-web-installer";
            return new Uri(downloadUri);
        }
        
        public override DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            if (!IsOldOperatingSystem)
            {
                return new DownloadInfo(CreateFramework480Uris(environment), 1479400);
            }
            else
            {
                return new DownloadInfo(CreateFramework462Uris(environment), 1429344);
            }
        }

        /// <summary>
        /// This is a lazy iterator, so the SHA-2 check and the domain lookup run when the sequence
        /// is enumerated, not when GetDownloadInfo builds it. With SHA-2 the external link comes
        /// first and the package-domain copy second. Without SHA-2 the package-domain copy is the
        /// only entry.
        /// </summary>
        private IEnumerable<Uri> CreateFramework462Uris(BackendEnvironment environment)
        {
            if (IsSha2Available)
            {
                yield return new Uri("https://go.microsoft.com/fwlink/?linkId=780596");
            }

            yield return new Uri($"https://{DalrotiaHostedPackageSettings.GetPackageDomain(environment)}/download/dotnet-installers/NDP462-KB3151802-Web.exe");
        }

        /// <summary>
        /// Same order and SHA-2 rule as CreateFramework462Uris, applied to the 4.8 installer.
        /// </summary>
        private IEnumerable<Uri> CreateFramework480Uris(BackendEnvironment environment)
        {
            if (IsSha2Available)
            {
                yield return new Uri("https://go.microsoft.com/fwlink/?linkId=2085155");
            }

            yield return new Uri($"https://{DalrotiaHostedPackageSettings.GetPackageDomain(environment)}/download/dotnet-installers/ndp48-web.exe");
        }
    }
}
