/*
 * Holds a scheduled-task startup entry: its path, target and arguments, a restore value and a
 * description. Unlike the other item kinds, it keeps the reference equality it inherits from
 * StartupItemBase.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Backends
{
    public class SchedulerStartupItem : StartupItemBase, ISchedulerStartupItem
    {
        public string Path { get; set; }
        public string TargetFileName { get; set; }
        public string TargetArgs { get; set; }
        public string SystemRestore { get; set; }
        public string Description { get; set; }
    }
}
