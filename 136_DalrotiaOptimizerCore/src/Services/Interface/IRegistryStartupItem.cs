/*
 * Registry-based startup item: key and value, user name, and a wow64 flag.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IRegistryStartupItem : IStartupItemBase
    {
        string Key { get; set; }
        string Value { get; set; }
        string UserName { get; set; }
        bool IsWow64 { get; set; }
    }
}
