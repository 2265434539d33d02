/*
 * Describes where to download the shared migration tool used by the settings, enable-features and
 * health-check packages. The file name is chosen once at construction from the OS bitness. The
 * domain is resolved on each call from the backend environment and the current download source.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    [ExportEx(typeof(ISettingsMigrationToolInfo))]
    internal class SettingsMigrationToolInfo : ISettingsMigrationToolInfo
    {
        private readonly IDownloadSourceProvider _downloadSourceProvider;

        public SettingsMigrationToolInfo(IEnvironment environment, IDownloadSourceProvider downloadSourceProvider)
        {
            _downloadSourceProvider = downloadSourceProvider;
            // A 64-bit operating system gets the _x64 suffix and any other gets _x86. The choice
            // stays fixed for the lifetime of this instance.
            FileName = "AvirastMigrationTools.Actions.Packed_" + (environment.Is64BitOperatingSystem ? "x64" : "x86") + ".exe";
        }

        public string FileName { get; }

        public DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            var downloadSource = _downloadSourceProvider.GetDownloadSource();
            var backendDomain = DalrotiaHostedPackageSettings.GetPackageDomain(environment, downloadSource);
            var downloadUrl = $"https://{backendDomain}/download/spotlight-windows-bootstrapper/{FileName}";

            return new DownloadInfo(new Uri(downloadUrl), 7113264L, null, null, true);
        }
    }
}
