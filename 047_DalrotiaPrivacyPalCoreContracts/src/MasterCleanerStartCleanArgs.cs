/*
 * StartClean arguments: a session id and the list of cleaners, typed as MasterScannerScanner.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class MasterCleanerStartCleanArgs : DefaultArgs
    {
        public Int32 SessionId { get; set; }
        public List<MasterScannerScanner> Cleaners { get; set; }
    }
}
