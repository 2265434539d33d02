/*
 * Extends the Ipm resource repository contract with a parameterless Refresh operation.
 */
using Dalrotia.Acp;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IIpmRepository : IResourceRepository<Ipm>
    {
        void Refresh();
    }
}
