/*
 * Imports the legacy bundle id, and RunImport gives no result back to the caller.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.BundleIdImport
{
    public interface ILegacyBundleIdImporter
    {
        void RunImport();
    }
}
