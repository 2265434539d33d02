 /*
  * Names the cleaner that HasCategories is asked about; nothing else travels with it.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class CleanerHasCategoriesArgs : DefaultArgs
    {
        public MasterScannerScanner Cleaner { get; set; }
    }
}
