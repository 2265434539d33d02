/*
 * Inherits HostConnectionService's pipe-based create, start and stop behaviour without change.
 */
namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class TrayConnectionService : HostConnectionService
    {
    }
}
