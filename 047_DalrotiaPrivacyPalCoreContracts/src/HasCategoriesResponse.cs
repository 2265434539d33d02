 /*
  * Reply to HasCategories: a single bool for the named cleaner.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class HasCategoriesResponse : DefaultResponse
    {
        public bool HasCategories { get; set; }
    }
}
