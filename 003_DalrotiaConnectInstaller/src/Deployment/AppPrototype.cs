/*
 * Product kinds a bundle can deploy, each with an explicit numeric code.
 */
namespace Dalrotia.Connect.Installer.Deployment
{
    public enum AppPrototype
    {
        Antivirus = 0,
        Vpn = 1,
        SafeSearch = 2,
        Abs = 3,
        Pas = 4,
    }
}
