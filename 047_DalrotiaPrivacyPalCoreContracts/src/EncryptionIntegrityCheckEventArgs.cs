 /*
  * Event payload reporting whether an integrity check passed.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class EncryptionIntegrityCheckEventArgs
        : DefaultArgs
    {
        public bool Integrity { get; set; }
    }
}
