/*
 * Imports legacy Connect client settings by running the OAuth token importer and then the bundle
 * id importer, one after the other. There is no error handling here, so an exception from the
 * token import stops the bundle id import.
 */
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.BundleIdImport;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.OAuthTokenImport;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils
{
    [ExportEx(typeof(IConnectClientSettingsImporter))]
    public class ConnectClientSettingsImporter : IConnectClientSettingsImporter
    {

        private readonly ILegacyTokenImporter _legacyTokenImporter;
        private readonly ILegacyBundleIdImporter _legacyBundleIdImporter;

        public ConnectClientSettingsImporter(ILegacyTokenImporter legacyTokenImporter, ILegacyBundleIdImporter legacyBundleIdImporter)
        {
            _legacyTokenImporter = legacyTokenImporter;
            _legacyBundleIdImporter = legacyBundleIdImporter;
        }

        public void RunImport()
        {
            _legacyTokenImporter.RunImport();
            _legacyBundleIdImporter.RunImport();
        }
    }
}
