/*
 * Turns a service identifier and install action data into a list of extension install options.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IBrowserInstallActionResolver
    {
        List<ExtensionInstallOption> GetInstallationOptions(string serviceIdentifier,
            InstallActionData installActionData);
    }
}
