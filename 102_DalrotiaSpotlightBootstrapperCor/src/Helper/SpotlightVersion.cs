/*
 * Reports the installed Spotlight version as the lowest file version among a fixed list of
 * executables and libraries in the product folder. Each file is checked on its own, and missing or
 * unreadable files are logged and skipped. The lookup fails only when no file yields a version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DryIocAttributes;
using System.Linq;
using System.ServiceProcess;
using Dalrotia.Functional;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(ISpotlightVersion), IfAlreadyExported.AppendNotKeyed)]
    public class SpotlightVersion : ISpotlightVersion
    {
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly string _spotlightProgramFilesPath;
        private readonly ILogger _logger = LoggerFactory.GetLogger<SpotlightVersion>();
        /// <summary>
        /// Order does not matter here, since the versions found are sorted before one is picked.
        /// </summary>
        private readonly List<string> _versionAssemblies =
            new List<string>()
            {
                ProductDefinitions.ServiceFileName,
                ProductDefinitions.ServiceWorkerFileName,
                ProductDefinitions.UpdaterFileName,
                ProductDefinitions.MainUiFileName,
                ProductDefinitions.SystrayFileName,
                "Common.Interface.dll",
                "Service.Core.Interface.dll",
                "Service.Core.dll",
                "UI.Common.Interface.dll",
                "UI.ViewModels.dll"
            };

        public SpotlightVersion(IEnvironment environment, IFileSystemUtils fileSystemUtils)
        {
            _fileSystemUtils = fileSystemUtils;
            _spotlightProgramFilesPath = Path.Combine(environment.ProgramFilesPath, $"{ProductDefinitions.CompanyName}\\{ProductDefinitions.ProductName}");
        }

        public bool TryGetVersion(out Version version)
        {
            version = new Version(0, 0, 0, 0);

            // Sorting in ascending order and taking the first entry picks the oldest component, so
            // a partly updated install reports its lowest version. With the service at 2.1 and
            // UI.ViewModels at 2.0, the result is 2.0.
            var versions = _versionAssemblies
                .Select(GetAssemblyVersion)
                .GetItemsWithValue()
                .OrderBy(v => v)
                .ToList();

            if (!versions.Any())
            {
                _logger.Info("Failed to get installed Spotlight version, Spotlight may not be installed");
                return false;
            }

            version = versions.First();
            _logger.Info($"Installed Spotlight version: {version}");

            return true;
        }

        /// <summary>
        /// Returns None rather than throwing, so one bad file cannot stop the other files from
        /// being read.
        /// </summary>
        private Maybe<Version> GetAssemblyVersion(string assemblyName)
        {
            var fullPath = Path.Combine(_spotlightProgramFilesPath, assemblyName);
            if (!_fileSystemUtils.FileExists(fullPath))
            {
                _logger.Debug($"Assembly not found: {fullPath}");
                return Maybe.None;
            }

            try
            {
                // The Version read from the file is wrapped into a Maybe on return.
                return _fileSystemUtils.GetFileVersion(fullPath);
            }
            catch (Exception e)
            {
                _logger.Error($"Can't get assembly version for {fullPath}, error: {e.Message}");
                return Maybe.None;
            }
        }
    }
}
