 /*
  * Arguments for ValidateLicense with one OnlyUserData flag, false by default.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class ValidateLicenseArgs : DefaultArgs
    {
        public bool OnlyUserData { get; set; }
    }
}
