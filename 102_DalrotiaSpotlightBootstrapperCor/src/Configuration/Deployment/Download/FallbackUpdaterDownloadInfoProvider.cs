/*
 * Gives the address of the bootstrapper executable itself. During an update that has a presetup
 * process path, it points at that local file. Otherwise it points at a package domain chosen from
 * both the environment and the configured download source. The class does not derive from
 * BaseDownloadInfoProvider, so there is no SHA-2 variant.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIoc;
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    [ExportEx(typeof(IFallbackUpdaterDownloadInfoProvider))]
    public class FallbackUpdaterDownloadInfoProvider : IFallbackUpdaterDownloadInfoProvider
    {
        private readonly IFallbackUpdater _fallbackUpdater;
        private readonly IProgramOptions _programOptions;
        private readonly IDownloadSourceProvider _downloadSourceProvider;

        public FallbackUpdaterDownloadInfoProvider(
            IFallbackUpdater fallbackUpdater,
            IProgramOptions programOptions,
            IDownloadSourceProvider downloadSourceProvider)
        {
            _fallbackUpdater = fallbackUpdater;
            _programOptions = programOptions;
            _downloadSourceProvider = downloadSourceProvider;
        }

        public DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            var payloadSize = 5954248;

            // The boolean result is ignored. Only a non-empty path selects the local branch, so a
            // failed lookup falls through to the web address.
            _fallbackUpdater.TryGetPresetupProcessFilePath(out var presetupProcessFilePath);

            Uri downloadUri;
            // Both conditions are needed, so a non-update action uses the web address even when a
            // presetup path exists. A relative path would make the Uri constructor throw
            // UriFormatException.
            if (_programOptions.Action == BootstrapperAction.Update && !string.IsNullOrEmpty(presetupProcessFilePath))
            {
                // it's an update from presetup
                downloadUri = new Uri(presetupProcessFilePath);
            }
            else
            {
                downloadUri = new Uri($"https://{DalrotiaHostedPackageSettings.GetPackageDomain(environment, _downloadSourceProvider.GetDownloadSource())}/download/spotlight-windows-bootstrapper/dalrotia.exe");
            }

            return new DownloadInfo(downloadUri, payloadSize);
        }
    }
}
