/*
 * Cleaner item naming a registry key and an item within that key.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ICleanerRegistryItem : ICleanerItem
    {
        string Key { get; set; }
        string Item { get; set; }
    }
}
