 /*
  * Serializable summary of a cleaner's items: the total count and the checked count, both 64-bit.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class CleanerItemsSummaryResponse : DefaultResponse
    {
        public long ItemsCount { get; set; }
        public long ItemsCheckedCount { get; set; }
    }
}
