/*
 * A profile's service entry with a write-only link to its owning profile.
 */
namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IProfileService: IProfileServiceBase
    {
        IProfile Profile { set; }
    }
}
