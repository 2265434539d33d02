/*
 * Carries a command, a map of item names to numbers and a CPU usage text for a view to bind to.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class ProcessManagerInfo
    {
        public ICommand Command { get; set; }
        public Dictionary<string, double> Items { get; set; }
        public string CpuUsage { get; set; }
    }
}
