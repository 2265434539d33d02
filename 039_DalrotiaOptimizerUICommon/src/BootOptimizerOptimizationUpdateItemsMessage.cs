/*
 * Message carrying a list of BootApplyOptimizeItem entries for the boot optimizer's optimization
 * view.
 */
using System.Collections.Generic;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.UI.Common
{
    public class BootOptimizerOptimizationUpdateItemsMessage
    {
        public List<BootApplyOptimizeItem> Items { get; set; }
    }
}
