/*
 * Builds product info from a prototype string and a license type, reporting success through its
 * bool result.
 */
namespace Dalrotia.Connect.Installer.Deployment.App
{
    /// <summary>
    /// Creates AppInfo objects.
    /// </summary>
    public interface IAppInfoCreator
    {
        bool TryCreateFromPrototype(string prototype, LicenseType licenseType, out IProductInfo productInfo);
    }
}
