/*
 * Reads the legacy bundle id and returns it as a string.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.BundleIdImport
{
    public interface ILegacyBundleIdLoader
    {
        string GetLegacyBundleId();
    }
}
