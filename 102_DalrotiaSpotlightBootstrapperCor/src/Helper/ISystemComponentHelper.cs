namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using System.Collections.Generic;
    using Engine.Configuration;

    /// <summary>
    /// Registers packages as system components, either many at once from package infos or a single
    /// one from uninstall key detection info.
    /// </summary>
    public interface ISystemComponentHelper
    {
        void RegisterSystemComponents(IEnumerable<PackageInfo> packageInfos);

        void RegisterSystemComponent(UninstallKeyDetectionInfo info);
    }
}
