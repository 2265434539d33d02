/*
 * Enumerates startup entries of three kinds for a given session id, each returned as a list of its
 * matching startup item interface.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IBootScanBackend
    {
        List<IFileStartupItem>                          GetFileStartup( int sessionId );
        List<IRegistryStartupItem>                      GetRegistryStartup( int sessionId );
        List<IServiceStartupItem>                       GetServiceStartup( int sessionId );
    }
}
