/*
 * Message with two flags telling whether boot optimization ended optimized or cancelled.
 */
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.UI.Common
{
    public class BootOptimizerOptimizationFinishedMessage
    {
        public bool Optimized { get; set; }
        public bool Cancelled { get; set; }
    }
}
