 /*
  * Arguments for CheckResultCategory: a cleaner, one category name and the bool Value for that
  * category.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class CleanerCategoryCheckArgs : DefaultArgs
    {
        public MasterScannerScanner Cleaner { get; set; }
        public string Category { get; set; }
        public bool Value { get; set; }
    }
}
