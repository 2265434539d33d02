using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
  [ExportEx(typeof (IBackendConfig))]
  internal class BackendConfig : IBackendConfig
  {
    private readonly IProgramOptions _programOptions;

    public BackendConfig(IProgramOptions programOptions) => this._programOptions = programOptions;

    /// <summary>
    /// A relative URL is resolved against the host root, so "v2/ping" becomes the base URL followed
    /// by /v2/ping.
    /// </summary>
    public Uri GetResourceUrl(string relativeUrl) => new Uri(this.BaseUrl, relativeUrl);

    /// <summary>
    /// Rebuilt on every call; the Acc environment selects the staging host, every other value the
    /// production host.
    /// </summary>
    private Uri BaseUrl => new Uri(this._programOptions.Environment == BackendEnvironment.Acc ? "https://api.staging.example" : "https://api.example");
  }
}
