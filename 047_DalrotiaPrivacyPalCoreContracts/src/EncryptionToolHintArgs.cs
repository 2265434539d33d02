 /*
  * Argument for GetPasswordHint, naming one input item.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class EncryptionToolHintArgs
        : DefaultArgs
    {
        public String InputItem { get; set; }
    }
}
