/*
 * Builds the antivirus installer's download address and pairs it with a fixed payload size. The
 * address uses the environment's package domain, the current four-letter language code and the
 * SHA-2 suffix inherited from BaseDownloadInfoProvider.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIoc;
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    [ExportEx(typeof(IAntivirusDownloadInfoProvider))]
    public class AntivirusDownloadInfoProvider : BaseDownloadInfoProvider, IAntivirusDownloadInfoProvider
    {
        private readonly ICurrentCultureProvider _currentCultureProvider;

        public AntivirusDownloadInfoProvider(
            ICurrentCultureProvider currentCultureProvider,
            ISha2AvailabilityProvider sha2AvailabilityProvider) : base(sha2AvailabilityProvider)
        {
            _currentCultureProvider = currentCultureProvider;
        }

        public override DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            // This size is passed with every address and does not change with the language or the
            // SHA-2 variant.
            const long payloadSize = 207466104;
            var packageDomain = DalrotiaHostedPackageSettings.GetPackageDomain(environment);
            // The lowercased language code appears twice, as the folder and in the file name, e.g.
            // a code "enus" gives .../win/enus/dalrotia_antivirus_enus.exe.
            var hardcodedInstallerName = _currentCultureProvider.FourLetterLanguage.ToLowerInvariant();
            // Without SHA-2 support the suffix sits before the language, e.g. code "enus" gives
            // dalrotia_antivirus_no_sha2_support_enus.exe. With support the name is
            // dalrotia_antivirus_enus.exe.
            var languageLocalisedInstallerName = $"dalrotia_antivirus{NoSha2Suffix}_{hardcodedInstallerName}.exe";
            return new DownloadInfo(
                new Uri($"https://{packageDomain}/package/antivirus/win/{hardcodedInstallerName}/{languageLocalisedInstallerName}"), 
                payloadSize);
        }
    }
}
