// Windows host stand-in: the service configuration the profile classes read and change, declared
// nowhere in the first commit (used by 079, 085, 095). Reads the service's registry entry
// (HKLM\SYSTEM\CurrentControlSet\Services\<name>) and writes its Start value.
using System.ServiceProcess;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    public class ServiceConfigurator : IServiceConfigurator
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";

        public ServiceInfo GetServiceInfo(string ServiceName)
        {
            var info = new ServiceInfo();
            using (var key = Registry.LocalMachine.OpenSubKey(ServicesKey + ServiceName))
            {
                // A missing service key returns a ServiceInfo with every field left at its
                // default.
                if (key == null)
                    return info;
                info.serviceType = (int)key.GetValue("Type", 0);
                info.startType = (ServiceStartupType)(int)key.GetValue("Start", (int)ServiceStartupType.Manual);
                // Windows stores delayed start as Start set to Auto plus DelayedAutostart set to
                // 1, and this pair is mapped back to Delayed.
                if (info.startType == ServiceStartupType.Auto && (int)key.GetValue("DelayedAutostart", 0) == 1)
                    info.startType = ServiceStartupType.Delayed;
                info.errorControl = (int)key.GetValue("ErrorControl", 0);
                info.binaryPathName = key.GetValue("ImagePath") as string;
                info.loadOrderGroup = key.GetValue("Group") as string;
                info.tagID = (int)key.GetValue("Tag", 0);
                // The multi-string list is joined with slashes, so RpcSs and Tcpip become
                // RpcSs/Tcpip; a missing value becomes an empty string.
                info.dependencies = string.Join("/", key.GetValue("DependOnService") as string[] ?? new string[0]);
                info.startName = key.GetValue("ObjectName") as string;
                info.displayName = key.GetValue("DisplayName") as string;
                info.description = key.GetValue("Description") as string;
            }
            return info;
        }

        public void ChangeServiceStartType(string serviceName, ServiceStartupType startType)
        {
            // Writing under HKLM normally requires elevation. Without it, OpenSubKey with write
            // access throws. An unknown service is ignored.
            using (var key = Registry.LocalMachine.OpenSubKey(ServicesKey + serviceName, true))
            {
                if (key == null)
                    return;
                bool delayed = startType == ServiceStartupType.Delayed;
                // Delayed is written as Auto plus a DelayedAutostart flag of 1. Every other type
                // clears the flag to 0, so any earlier delayed setting is removed.
                key.SetValue("Start", (int)(delayed ? ServiceStartupType.Auto : startType), RegistryValueKind.DWord);
                key.SetValue("DelayedAutostart", delayed ? 1 : 0, RegistryValueKind.DWord);
            }
        }
    }
}
