/*
 * Message naming a disk optimizer profile type, with a flag for whether to apply it.
 */
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.UI.Common
{
    public class DiskOptimizerSelectProfileMessage
    {
        public DiskOptimizerProfileType Profile { get; set; }
        public bool Apply { get; set; }
    }
}
