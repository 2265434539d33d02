/*
 * Startup item for a service: its name and a shadow copy protection flag.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IServiceStartupItem : IStartupItemBase
    {
        string ItemName { get; set; }
        bool IsShadowCopyProtected { get; set; }
    }
}
