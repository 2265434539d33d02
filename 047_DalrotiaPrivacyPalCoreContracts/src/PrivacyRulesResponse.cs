 /*
  * Rules reply: a list of PrivacyProfileRule entries and the sub-category names.
  */
 using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class PrivacyRulesResponse : DefaultResponse
    {
        public List<PrivacyProfileRule> Rules { get; set; }
        public List<String> SubCategories { get; set; }
    }
}
