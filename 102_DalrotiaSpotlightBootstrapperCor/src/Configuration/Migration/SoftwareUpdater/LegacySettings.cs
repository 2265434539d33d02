/*
 * Reads the legacy SoftwareUpdater auto-update mode from SwuConfig.json under the common
 * application data folder. GetLegacySettings deserializes the JSON into ProductSettingsEntity, and
 * GetAutoUpdateMode returns its AutoUpdate.Mode or null. A missing file, empty text or any
 * exception while reading or deserializing yields null, and the exception is logged.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.SoftwareUpdater
{
    [ExportEx(typeof(ILegacySettings))]
    internal class LegacySettings : ILegacySettings
    {
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly IEnvironment _environment;
        private readonly IJsonSerializer _serializer;

        private readonly ILogger _logger = LoggerFactory.GetLogger<LegacySettings>();

        public LegacySettings(
            IFileSystemUtils fileSystemUtils,
            IEnvironment environment,
            IJsonSerializer serializer
        )
        {
            _fileSystemUtils = fileSystemUtils;
            _environment = environment;
            _serializer = serializer;
        }

        /// <summary>
        /// Recomputed on each access from the environment's common application data folder.
        /// </summary>
        private string SettingsPath =>
            Path.Combine(_environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Dalrotia\SoftwareUpdater\SwuConfig.json");

        public ProductAutoUpdateMode? GetAutoUpdateMode()
        {
            return GetLegacySettings()?.AutoUpdate?.Mode;
        }

        private ProductSettingsEntity GetLegacySettings()
        {
            try
            {
                if (!_fileSystemUtils.FileExists(SettingsPath))
                {
                    _logger.Debug($@"Legacy SoftwareUpdater settings file does not exist: {SettingsPath}");
                    return null;
                }

                var settingsRaw = _fileSystemUtils.ReadAllText(SettingsPath);
                // Null or empty text is treated like a missing file instead of being passed to the
                // deserializer.
                return string.IsNullOrEmpty(settingsRaw) ? null : _serializer.DeserializeObject<ProductSettingsEntity>(settingsRaw);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to load legacy SoftwareUpdater settings");
                return null;
            }
        }
    }

    [DataContract]
    internal class ProductSettingsEntity
    {
        [DataContract]
        public class AutoUpdateSettings
        {
            [DataMember(IsRequired = true, Order = 0)]
            public ProductAutoUpdateMode Mode { get; set; }
        }

        /// <summary>
        /// A missing AutoUpdate object leaves this property null, which GetAutoUpdateMode turns
        /// into a null mode.
        /// </summary>
        [DataMember]
        public AutoUpdateSettings AutoUpdate { get; set; }
    }
}
