/*
 * Message carrying a single BootOptimizationStage value for resuming boot optimization.
 */
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.UI.Common
{
    public class BootOptimizerOptimizationResumeMessage
    {
        public BootOptimizationStage Stage { get; set; }
    }
}
