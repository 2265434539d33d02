/*
 * Looks up an app resource by prototype and license type, and a prototype by app id.
 */
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectServices;

namespace Dalrotia.OE.ServiceHost
{
    public interface IAppResolver
    {
        Resource<App> GetApp(string prototype, LicenseType licenseType);

        string GetPrototypeByAppId(string appId);
    }
}
