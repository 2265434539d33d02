/*
 * Cleaner item naming a registry key and an item under it.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ICleanerRegistryItem : ICleanerItem
    {
        string              Key { get; set; }
        string              Item { get; set; }
    }
}
