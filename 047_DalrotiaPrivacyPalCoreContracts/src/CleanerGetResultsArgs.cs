 /*
  * Names one cleaner; passed to GetResultCategories and GetItemsSummary.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class CleanerGetResultsArgs : DefaultArgs
    {
        public MasterScannerScanner Cleaner { get; set; }
    }
}
