/*
 * The settings migration tool's file name, and its download info, which depends on the
 * BackendEnvironment passed in.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    using Engine.Configuration;

    internal interface ISettingsMigrationToolInfo
    {
        string FileName { get; }

        DownloadInfo GetDownloadInfo(BackendEnvironment environment);
    }
}
