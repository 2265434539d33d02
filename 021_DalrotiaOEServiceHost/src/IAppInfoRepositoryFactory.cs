/*
 * Builds an AppInfo repository from a registry hive, path and view; the view type is fully
 * qualified because Microsoft.Win32 also defines a RegistryView.
 */
using Dalrotia.OE.WinCore.Interface;
using Microsoft.Win32;

namespace Dalrotia.OE.ServiceHost
{
    public interface IAppInfoRepositoryFactory
    {
        IAppInfoRepository CreateRegistryAppInfoRepository(RegistryHive registryHive, string registryPath, Dalrotia.OE.WinCore.Interface.RegistryView registryView);
    }
}
