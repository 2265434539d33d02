/*
 * Produces an IBannerLogic from a repository of BannerInformation resources.
 */
using Dalrotia.Acp;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IBannerLogicFactory
    {
        IBannerLogic GetBannerLogic(IResourceRepository<BannerInformation> bannerRepository);
    }
}
