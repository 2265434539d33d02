 /*
  * Profile reply: a PrivacyLevel plus total, broken, standard and enabled-standard rule counts,
  * none range-checked.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class PrivacyProfileResponse : DefaultResponse
    {
        public PrivacyLevel Profile { get; set; }
        public Int32 TotalRulesCount { get; set; }
        public Int32 BrokenRulesCount { get; set; }
        public Int32 StandardRulesCount { get; set; }
        public Int32 EnabledStandardRulesCount { get; set; }
    }
}
