/*
 * Reads settings.json once, on first use, and exposes three values from it: the download-disabled
 * flag, the backend URL and the setup variant. The loaded DTO is cached with a double-checked
 * lock. A missing, empty or unparsable file yields a default DTO, so the properties return false,
 * null and Regular instead of throwing.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using global::DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core;

[ExportEx(typeof(IEngineSettings))]
[ExportEx(typeof(ISetupVariantProvider))]
[ExportEx(typeof(Configuration.IBackendUrlSetting))]
internal class Settings : IEngineSettings, ISetupVariantProvider, Configuration.IBackendUrlSetting
{
    private readonly IJsonSerializer _serializer;
    private readonly IFileSystemUtils _fileSystemUtils;
    private readonly ILogger _logger;
    private readonly object _locker = new();

    private SettingsDto _settingsDto;

    public Settings(IJsonSerializer serializer, IFileSystemUtils fileSystemUtils, ILogger<Settings> logger)
    {
        _serializer = serializer;
        _fileSystemUtils = fileSystemUtils;
        _logger = logger;
    }

    public bool IsDownloadDisabled => GetOrLoadSettings().IsDownloadDisabled;

    /// <summary>
    /// Only absolute URIs pass; a relative string such as "/api", or a null string, gives null.
    /// </summary>
    public Uri BackendUrl => Uri.TryCreate(GetOrLoadSettings().BackendUrl, UriKind.Absolute, out var url) ? url : null;

    /// <summary>
    /// "windows_store" in any letter case selects WindowsStore; a null variant becomes false
    /// through ??, and any other value selects Regular.
    /// </summary>
    public SetupVariant SetupVariant => GetOrLoadSettings().Variant?.Equals("windows_store", StringComparison.OrdinalIgnoreCase) ?? false ? SetupVariant.WindowsStore : SetupVariant.Regular;

    private SettingsDto GetOrLoadSettings()
    {
        // Fast path without the lock once a DTO is stored; the lock is taken only while the field
        // is still null.
        if (_settingsDto != null)
        {
            return _settingsDto;
        }

        lock (_locker)
        {
            // The ??= rechecks inside the lock, so a thread that waited does not load the file a
            // second time.
            return _settingsDto ??= LoadSettings();
        }
    }

    private SettingsDto LoadSettings()
    {
        // The directory is read at first access only; because the result is cached, later
        // directory changes have no effect.
        var settingsPath = Path.Combine(_fileSystemUtils.GetCurrentDirectory(), "settings.json");
        var settingsJson = _fileSystemUtils.ReadAllText(settingsPath);

        if (string.IsNullOrEmpty(settingsJson))
        {
            _logger.Error("Failed to read settings from " + settingsPath);
            // A default DTO is returned instead of null, so the failure is cached as well and the
            // file is not read again.
            return new SettingsDto();
        }

        try
        {
            return _serializer.DeserializeObject<SettingsDto>(settingsJson);
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Failed to deserialized settings");
            return new SettingsDto();
        }
    }

    [DataContract]
    internal class SettingsDto
    {
        [DataMember(Name = "is_download_disabled")]
        public bool IsDownloadDisabled { get; set; }

        [DataMember(Name = "variant")]
        public string Variant { get; set; }

        [DataMember(Name = "backend_url")]
        public string BackendUrl { get; set; }
    }
}
