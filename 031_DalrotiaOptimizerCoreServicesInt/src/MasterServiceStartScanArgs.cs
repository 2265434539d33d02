/*
 * Adds a scanner mode for a scan request. Unlike the clean variant, it sets no default in a
 * constructor.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class MasterServiceStartScanArgs : MasterServiceStartArgs
    {
        public MasterScannerMode Mode { get; set; }
    }
}
