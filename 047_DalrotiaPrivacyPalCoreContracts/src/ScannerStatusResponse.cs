/*
 * Scan status from GetStatus: scanner total, active scanner and overall progress as Int32,
 * unchecked.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class ScannerStatusResponse : DefaultResponse
    {
        public Int32 TotalScanners { get; set; }
        public Int32 ActiveScanner { get; set; }
        public Int32 TotalProgress { get; set; }
    }
}
