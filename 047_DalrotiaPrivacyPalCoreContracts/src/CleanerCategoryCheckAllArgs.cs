 /*
  * Arguments for CheckAllResultCategories: a cleaner and a single bool Value.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class CleanerCategoryCheckAllArgs : DefaultArgs
    {
        public MasterScannerScanner Cleaner { get; set; }
        public bool Value { get; set; }
    }
}
