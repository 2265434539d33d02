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
}
