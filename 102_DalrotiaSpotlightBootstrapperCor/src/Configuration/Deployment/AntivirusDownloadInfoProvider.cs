/*
 * Builds where the antivirus installer is downloaded from. The URI combines the package domain for
 * the given backend environment with the current four-letter language, which is used as both the
 * folder and the file-name suffix. A file-name infix is added when SHA-2 is not available. The
 * result is wrapped in a DownloadInfo with literal numeric and flag arguments.
 */
#region

using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IAntivirusDownloadInfoProvider), IfAlreadyExported.AppendNotKeyed)]
    public class AntivirusDownloadInfoProvider : IAntivirusDownloadInfoProvider
    {
        private readonly ICurrentCultureProvider _currentCultureProvider;
        private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;

        public AntivirusDownloadInfoProvider(ICurrentCultureProvider currentCultureProvider,
            ISha2AvailabilityProvider sha2AvailabilityProvider)
        {
            _sha2AvailabilityProvider = sha2AvailabilityProvider;
            _currentCultureProvider = currentCultureProvider;
        }

        public DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            var domain = DalrotiaHostedPackageSettings.GetPackageDomain(environment);
            var lang = _currentCultureProvider.FourLetterLanguage;
            // Without SHA-2 support the file name gets an extra infix, e.g.
            // dalrotia_antivirus_no_sha2_support_xxxx.exe instead of dalrotia_antivirus_xxxx.exe.
            var sha2Flag = _sha2AvailabilityProvider.IsAvailable() ? string.Empty : "no_sha2_support_";
            // For domain D and language L with SHA-2 available, this gives
            // D/package/antivirus/win/L/dalrotia_antivirus_L.exe.
            var uri = $"{domain}/package/antivirus/win/{lang}/dalrotia_antivirus_{sha2Flag}{lang}.exe";

            // The scheme is prefixed here, so the domain and path above are built without one.
            return new DownloadInfo(new Uri("https://" + uri), 207466104L, null, true);
        }
    }
}
