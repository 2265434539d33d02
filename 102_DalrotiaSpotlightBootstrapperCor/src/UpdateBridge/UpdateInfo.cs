using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge;

/// <summary>
///     Info about a specific update
/// </summary>
public class UpdateInfo
{
    public UpdateInfo()
    {
    }

    /// <summary>
    /// No argument is checked, so an instance may hold null values; IsValid is the check callers
    /// rely on.
    /// </summary>
    public UpdateInfo(string componentId, string filename, Uri downloadUrl)
    {
        ComponentId = componentId;
        FileName = filename;
        DownloadUrl = downloadUrl;
    }

    /// <summary>
    /// The null-forgiving operators only silence warnings; null file names or URLs still pass
    /// through.
    /// </summary>
    public UpdateInfo(string componentId, string? filename, Uri? downloadUrl, string? version)
        : this(componentId, filename!, downloadUrl!)
    {
        Version = version;
    }

    /// <summary>
    ///     Can be null
    /// </summary>
    public string FileName { get; }

    /// <summary>
    ///     Can be null
    /// </summary>
    public Uri DownloadUrl { get; }

    /// <summary>
    ///     Can be null
    /// </summary>
    public string ComponentId { get; }

    /// <summary>
    /// An empty instance, as returned for every failed reply, is never valid.
    /// </summary>
    public bool IsValid => !string.IsNullOrEmpty(FileName) && DownloadUrl is not null;

    public string? Version { get; }
}
