/*
 * Serializable request carrying a single ToggleOn flag for the real-time optimizer.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class RealTimeOptimizerOnOffArgs : DefaultArgs
    {
        public bool ToggleOn { get; set; }
    }
}
