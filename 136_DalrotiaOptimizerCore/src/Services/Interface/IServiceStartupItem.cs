/*
 * Service-based startup item: a service name plus a shadow copy protection flag.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IServiceStartupItem : IStartupItemBase
    {
        string ItemName { get; set; }
        bool IsShadowCopyProtected { get; set; }
    }
}
