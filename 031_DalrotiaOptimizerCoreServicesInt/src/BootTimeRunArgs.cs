/*
 * Carries the session number for a boot time measurement run request.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootTimeRunArgs : DefaultArgs
    {
        public int SessionId { get; set; }
    }
}
