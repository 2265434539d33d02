/*
 * Adds a scanner mode to the master service start arguments, for a clean request.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class MasterServiceStartCleanArgs : MasterServiceStartArgs
    {
        public MasterScannerMode Mode { get; set; }

        /// <summary>
        /// Mode starts as Advanced unless the caller sets it.
        /// </summary>
        public MasterServiceStartCleanArgs()
        {
            Mode = MasterScannerMode.Advanced;
        }
    }
}
