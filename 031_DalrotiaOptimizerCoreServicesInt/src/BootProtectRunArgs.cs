/*
 * Carries a single Force flag for a boot protection run request.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootProtectRunArgs : DefaultArgs
    {
        public bool Force;
    }
}
