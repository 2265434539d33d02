/*
 * Wraps a complete DiskOptimizerProfile for a request to apply it.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class DiskOptimizerSetProfileArgs : DefaultArgs
    {
        public DiskOptimizerProfile Profile { get; set; }
    }
}
