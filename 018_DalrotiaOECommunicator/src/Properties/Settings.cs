// The communicator's backend addresses (first commit lacks the generated settings class).
// The defaults point at this machine; a program's .config file sets the real backend.
using System.Configuration;

namespace Dalrotia.OE.Communicator.Properties
{
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://127.0.0.1:8443/api/")]
        public string HttpsURI => (string)this[nameof(HttpsURI)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("wss://127.0.0.1:8443/socket")]
        public string BackendURISecure => (string)this[nameof(BackendURISecure)];
    }
}
