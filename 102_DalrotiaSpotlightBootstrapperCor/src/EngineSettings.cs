/*
 * Reads engine settings lazily from settings.json in the current directory. The first access to
 * IsDownloadDisabled loads the file and caches the result under a lock. A missing, empty or
 * unparsable file is logged and yields default settings, so downloads then count as not disabled.
 */
using System.IO;
using System.Runtime.Serialization;
using DryIocAttributes;
using EngineSettingsInterface = Dalrotia.Spotlight.Bootstrapper.Engine.IEngineSettings;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;


namespace Dalrotia.Spotlight.Bootstrapper.Core
{
    [ExportEx(typeof(EngineSettingsInterface))]
    public class EngineSettings : EngineSettingsInterface
    {
        public EngineSettings(IJsonSerializer serializer, IFileSystemUtils fileSystemUtils, ILogger<EngineSettings> logger)
        {
            _serializer = serializer;
            _fileSystemUtils = fileSystemUtils;
            _logger = logger;
        }

        public bool IsDownloadDisabled => GetOrLoadSettings().IsDownloadDisabled;

        /// <summary>
        /// The unlocked check serves cached reads cheaply. The second check inside the lock stops
        /// two threads that both found null from loading twice.
        /// </summary>
        private Settings GetOrLoadSettings()
        {
            if (_settings != null)
                return _settings;

            lock (_locker)
            {
                return _settings ?? (_settings = LoadSettings());
            }
        }

        private Settings LoadSettings()
        {
            var fullPath = Path.Combine(_fileSystemUtils.GetCurrentDirectory(), "settings.json");
            var content = _fileSystemUtils.ReadAllText(fullPath);
            // This fallback, like the deserialization fallback below, is cached by
            // GetOrLoadSettings, so a failed read is not retried.
            if (string.IsNullOrEmpty(content))
            {
                _logger.Error("Failed to read settings from " + fullPath);
                return new Settings();
            }

            try
            {
                return _serializer.DeserializeObject<Settings>(content);
            }
            catch (System.Exception exception)
            {
                _logger.Error(exception, "Failed to deserialized settings");
                return new Settings();
            }
        }

        [DataContract]
        internal class Settings
        {
            /// <summary>
            /// Binds the JSON key is_download_disabled, and an absent key leaves the default false.
            /// </summary>
            [DataMember(Name = "is_download_disabled")]
            public bool IsDownloadDisabled { get; set; }
        }

        private readonly IJsonSerializer _serializer;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly ILogger<EngineSettings> _logger;
        private readonly object _locker = new object();
        private Settings _settings;
    }
}
