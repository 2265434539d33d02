/*
 * StartScan arguments: a session id and the list of MasterScannerScanner entries to run.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class MasterScannerStartScanArgs : DefaultArgs
    {
        public Int32 SessionId { get; set; }
        public List<MasterScannerScanner> Scanners { get; set; }
    }
}
