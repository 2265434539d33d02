 /*
  * Argument for CheckIntegrity: one input item and the password to check it with.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class EncryptionToolIntegrityArgs
        : DefaultArgs
    {
        public String InputItem { get; set; }
        public String Password { get; set; }
    }
}
