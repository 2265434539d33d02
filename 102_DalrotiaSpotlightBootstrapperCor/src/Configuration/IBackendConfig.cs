using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    /// <summary>
    /// Resolves a relative URL against the backend.
    /// </summary>
    internal interface IBackendConfig
    {
        Uri GetResourceUrl( string relativeUrl );
    }

    /// <summary>
    /// The backend this machine uses in place of the vendor's hosts ("backend_url" in settings.json); null when not set.
    /// </summary>
    internal interface IBackendUrlSetting
    {
        Uri BackendUrl { get; }
    }
}
