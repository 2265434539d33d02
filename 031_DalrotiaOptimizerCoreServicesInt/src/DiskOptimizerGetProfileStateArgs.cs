/*
 * Names the disk optimizer profile type whose state is requested.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class DiskOptimizerGetProfileStateArgs : DefaultArgs
    {
        public DiskOptimizerProfileType ProfileType { get; set; }
    }
}
