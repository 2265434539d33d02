using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ScannerStartScanArgs : DefaultArgs
    {
        public int SessionId;
        public ScannerStartPriority Priority;
        public MasterScannerMode Mode;
        // used by the scheduled tasks (095), declared nowhere
        public ScannerStartType Type;
        public bool Force;

        /// <summary>
        /// Same Advanced default as MasterServiceStartCleanArgs, so both start paths scan the same
        /// way unless told otherwise.
        /// </summary>
        public ScannerStartScanArgs() : base()
        {
            Mode = MasterScannerMode.Advanced;
        }
    }
}
