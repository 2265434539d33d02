/*
 * Startup item from a scheduled task: task path, target file and arguments, description and a
 * system restore string.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ISchedulerStartupItem: IStartupItemBase
    {
        string TargetFileName { get; set; }
        string Path { get; set; }
        string TargetArgs { get; set; }
        string SystemRestore { get; set; }
        string Description { get; set; }
    }
}
