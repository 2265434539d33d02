/*
 * Carries a flag saying whether an earlier scan was canceled, for a repair request.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class RepairStartRepairArgs : DefaultArgs
    {
        public bool ScanWasCanceledBefore { get; set; }
        /// <summary>
        /// A public event-handler field typed for RepairedEventArgs.
        /// </summary>
        public EventHandler<RepairedEventArgs> OnRepairFinish;
    }
}
