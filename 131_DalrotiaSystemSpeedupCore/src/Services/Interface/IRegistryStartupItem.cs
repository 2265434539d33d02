/*
 * Startup item stored in the registry: key, value, owning user and a WOW64 flag.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IRegistryStartupItem : IStartupItemBase
    {
        string Key { get; set; }
        string Value { get; set; }
        string UserName { get; set; }
        bool IsWow64 { get; set; }
    }
}
