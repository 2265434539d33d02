/*
 * Treats a package as installed when its uninstaller file exists, and returns that file's path as
 * the uninstall string.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    public class UninstallerFilePackageDetector : IPackageDetector
    {
        private readonly UninstallerFileDetectionInfo _detectionInfo;
        private readonly IFileSystemUtils _fileSystemUtils;

        public UninstallerFilePackageDetector(
            UninstallerFileDetectionInfo detectionInfo,
            IFileSystemUtils fileSystemUtils)
        {
            _detectionInfo = detectionInfo;
            _fileSystemUtils = fileSystemUtils;
        }

        public PackageState Detect()
        {
            if (!_fileSystemUtils.FileExists(_detectionInfo.UninstallerFilePath))
            {
                return PackageState.NotInstalled();
            }

            // The path checked for existence is also returned as the uninstall string, so callers
            // receive the same path they configured.
            return PackageState.Installed(_detectionInfo.UninstallerFilePath);
        }
    }
}
