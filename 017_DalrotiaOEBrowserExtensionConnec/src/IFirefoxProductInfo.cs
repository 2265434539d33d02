/*
 * Extends the shared browser product contract with Firefox path lookups for the Mozilla folder,
 * the profiles and their config file, and an extension. It adds an active check that takes an
 * extension id and an extensions JSON string.
 */
namespace Dalrotia.OE.BrowserExtensionConnector
{
    public interface IFirefoxProductInfo : IBrowserProductInfo
    {
        string GetMozillaPath();
        string GetFirefoxPath();
        string GetProfilesRootPath();
        string GetDefaultProfilePath();
        string GetProfilesConfigFilePath();
        string GetAbsExtensionPath(string extensionId);
        ExtensionActiveState IsExtensionActive(string extensionId, string extensionsJson);
    }
}
