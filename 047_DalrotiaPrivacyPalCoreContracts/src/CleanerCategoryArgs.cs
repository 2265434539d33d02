 /*
  * Arguments for QueryResultItems: a cleaner plus the name of one of its categories.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class CleanerCategoryArgs : DefaultArgs
    {
        public MasterScannerScanner Cleaner { get; set; }
        public string Category { get; set; }
    }
}
