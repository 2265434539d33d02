/*
 * Plain holder for a command, a name-to-value map and a CPU usage string; it raises no change
 * notifications.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class ProcessManagerInfo
    {
        public ICommand Command { get; set; }
        public Dictionary<string, double> Items { get; set; }
        public string CpuUsage { get; set; }
    }
}
