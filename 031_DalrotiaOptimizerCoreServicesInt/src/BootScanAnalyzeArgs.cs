/*
 * Carries the session number and two flags for a boot scan-and-analyze request.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootScanAnalyzeArgs : DefaultArgs
    {
        public int SessionId;

        public bool FromBootWatch;

        public bool ForceProtection;
    }
}
