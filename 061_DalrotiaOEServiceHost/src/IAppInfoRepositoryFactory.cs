/*
 * Creates an app info repository over a registry hive, path and view; userSid and keySubpath are
 * optional and default to null.
 */
using Dalrotia.OE.WinCore.Interface;
using Microsoft.Win32;

namespace Dalrotia.OE.ServiceHost
{
    public interface IAppInfoRepositoryFactory
    {
        IAppInfoRepository CreateRegistryAppInfoRepository(RegistryHive registryHive, string registryPath,
            Dalrotia.OE.WinCore.Interface.RegistryView registryView, string userSid = null, string keySubpath = null);
    }
}
