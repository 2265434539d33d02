/*
 * Admits a client to the host pipe only when NamedPipeHelper.IsDalrotiaSignedClient returns true
 * for the connecting server stream.
 */
using System.IO.Pipes;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class HostPipeService : HostPipeServiceBase
    {
        protected override bool ClientIsAllowedToConnect(NamedPipeServerStream serverStream)
        {
            return NamedPipeHelper.IsDalrotiaSignedClient(serverStream);
        }
    }
}
