using Dalrotia.Optimizer.Core.Common.Library;
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Event args of repairing.
    /// </summary>
    [Serializable]
    public class RepairedEventArgs : EventArgs
    {
        /// <summary>
        /// Identifies which cleaner performed the repair.
        /// </summary>
        public CleanerName Cleaner { get; set; }
    }
}
