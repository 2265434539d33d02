using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
  [ExportEx(typeof (IBackendConfig))]
  internal class BackendConfig : IBackendConfig
  {
    private readonly IProgramOptions _programOptions;
    private readonly IBackendUrlSetting _backendUrlSetting;

    public BackendConfig(IProgramOptions programOptions, IBackendUrlSetting backendUrlSetting)
    {
      this._programOptions = programOptions;
      this._backendUrlSetting = backendUrlSetting;
    }

    /// <summary>
    /// A relative URL is resolved against the host root, so "v2/ping" becomes the base URL followed
    /// by /v2/ping.
    /// </summary>
    public Uri GetResourceUrl(string relativeUrl) => new Uri(this.BaseUrl, relativeUrl);

    /// <summary>
    /// Rebuilt on every call; the backend_url setting, when set, points at another backend (this machine's
    /// replacement); else the Acc environment selects the staging host, every other value the production host.
    /// </summary>
    private Uri BaseUrl => this._backendUrlSetting.BackendUrl ?? new Uri(this._programOptions.Environment == BackendEnvironment.Acc ? "https://api.staging.example" : "https://api.example");
  }
}
