 /*
  * Names the cleaner for QueryResultCategories; it carries no other data.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class CleanerQueryCategoriesArgs : DefaultArgs
    {
        public MasterScannerScanner Cleaner { get; set; }
    }
}
