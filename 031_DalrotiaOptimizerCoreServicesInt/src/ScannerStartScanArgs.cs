/*
 * Carries a session number, a priority and a scanner mode for a scan start request.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class ScannerStartScanArgs : DefaultArgs
    {
        public int SessionId;
        public ScannerStartPriority Priority;
        public MasterScannerMode Mode;

        /// <summary>
        /// Only Mode gets a default, Advanced. SessionId and Priority keep their type defaults.
        /// </summary>
        public ScannerStartScanArgs()
        {
            Mode = MasterScannerMode.Advanced;
        }
    }
}
