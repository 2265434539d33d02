 /*
  * Names one cleaner; passed to both GetResultItems and QueryItemsSummary.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class CleanerGetResultItemsArgs : DefaultArgs
    {
        public MasterScannerScanner Cleaner { get; set; }
    }
}
