/*
 * Finds a settings.avdata file under the machine-wide application data folder, in
 * Dalrotia\Launcher, and lets callers load it as XML or delete it. Both operations get the path
 * from one private builder, so they always act on the same file. The base folder comes from the
 * injected environment abstraction rather than from System.Environment directly. Reading is handed
 * to the injected XML loader and deletion to the file-system utility.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using System;
using System.Linq;
using System.Xml.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils
{
    public interface IConnectClientSettingsHelper
    {
        void DeleteAvDataSettings();
        XDocument LoadAvDataSettings();
    }

    [ExportEx(typeof (IConnectClientSettingsHelper))]
    public class ConnectClientSettingsHelper : IConnectClientSettingsHelper
    {
        private const string AvDataSettingsFileName = "settings.avdata";

        private readonly IEnvironment _environment;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly ILogger<ConnectClientSettingsHelper> _logger;
        private readonly IXmlLoader _xmlLoader;

        public ConnectClientSettingsHelper(IEnvironment environment, IXmlLoader xmlLoader,
            IFileSystemUtils fileSystemUtils, ILogger<ConnectClientSettingsHelper> logger)
        {
            _environment = environment;
            _xmlLoader = xmlLoader;
            _fileSystemUtils = fileSystemUtils;
            _logger = logger;
        }

        /// <summary>
        /// Any exception from the delete is caught and logged, so callers cannot tell whether the
        /// file was removed.
        /// </summary>
        public void DeleteAvDataSettings()
        {
            try
            {
                _fileSystemUtils.DeleteFile(GetAvDataSettingsPath());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to delete AV data settings file");
            }
        }

        /// <summary>
        /// Returns whatever the loader's TryLoad gives for the path and adds no handling of its
        /// own.
        /// </summary>
        public XDocument LoadAvDataSettings()
        {
            return _xmlLoader.TryLoad(GetAvDataSettingsPath());
        }

        private string GetAvDataSettingsPath()
        {
            var programDataPath = _environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var paths = new[] {programDataPath, "Dalrotia", "Launcher", AvDataSettingsFileName};
            // Aggregate folds Path.Combine pairwise, e.g. "C:\ProgramData" gives
            // "C:\ProgramData\Dalrotia\Launcher\settings.avdata".
            return paths.Aggregate(System.IO.Path.Combine);
        }
    }
}
