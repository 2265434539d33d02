/*
 * Builds the paths of two launcher settings files and reads each as XML, or deletes the AV data
 * file. Each path joins an environment folder with the fixed segments Dalrotia and Launcher and a
 * file name. Reading goes through the XML loader and deletion through the file system utilities.
 * The class holds no mutable state, so its methods can be called in any order.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(IConnectClientSettingsHelper))]
    public class ConnectClientSettingsHelper : IConnectClientSettingsHelper
    {
        private const string AvDataSettingsFileName = "settings.avdata";
        private const string OeSettingsFileName = "OESettings.config";

        private readonly IEnvironment _environment;
        private readonly IXmlLoader _xmlLoader;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly ILogger _logger;

        public ConnectClientSettingsHelper(IEnvironment environment, IXmlLoader xmlLoader, IFileSystemUtils fileSystemUtils, ILogger<ConnectClientSettingsHelper> logger)
        {
            _environment = environment;
            _xmlLoader = xmlLoader;
            _fileSystemUtils = fileSystemUtils;
            _logger = logger;
        }

        public void DeleteAvDataSettings()
        {
            // The path lookup runs inside the try as well, so a failure there or in the deletion
            // is only logged, and the caller never sees an exception.
            try
            {
                _fileSystemUtils.DeleteFile(GetAvDataSettingsPath());
            }
            catch (Exception e)
            {
                _logger.Error(e, "Unable to delete AV data settings file");
            }
        }

        public XDocument LoadAvDataSettings()
        {
            // There is no catch here, so an exception thrown while building the path reaches the
            // caller.
            return _xmlLoader.TryLoad(GetAvDataSettingsPath());
        }

        public XDocument LoadOeSettings()
        {
            return _xmlLoader.TryLoad(GetOeSettingsPath());
        }

        private string GetAvDataSettingsPath()
        {
            var commonAppDataProductPath = _environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // Aggregate folds left, so the segments join in order: a base of C:\ProgramData gives
            // C:\ProgramData\Dalrotia\Launcher\settings.avdata. The array is never empty, so
            // Aggregate without a seed cannot throw here.
            return new[]
            {
                commonAppDataProductPath,
                "Dalrotia", "Launcher",
                AvDataSettingsFileName
            }.Aggregate(Path.Combine);
        }

        private string GetOeSettingsPath()
        {
            // The base is the environment's Program Files path, not common application data: a
            // base of C:\Program Files gives C:\Program Files\Dalrotia\Launcher\OESettings.config.
            string programFilesPath = _environment.ProgramFilesPath;

            return new[]
            {
                programFilesPath,
                "Dalrotia", "Launcher",
                OeSettingsFileName
            }.Aggregate(Path.Combine);
        }
    }
}
