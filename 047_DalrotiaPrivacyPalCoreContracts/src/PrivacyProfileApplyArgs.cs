 /*
  * Argument naming the PrivacyLevel to apply.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class PrivacyProfileApplyArgs : DefaultArgs
    {
        public PrivacyLevel Level { get; set; }
    }
}
