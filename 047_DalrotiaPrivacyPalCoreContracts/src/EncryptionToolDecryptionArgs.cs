 /*
  * Decryption request: a list of input items, an output file name and destination, and the
  * password, all as strings.
  */
 using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    // Args to decrypt items
    [System.Serializable()]
    public class EncryptionToolDecryptionArgs
        : DefaultArgs
    {
        public List<String> InputItems { get; set; }
        public String OutputFileName { get; set; }
        public String OutputDestination { get; set; }
        public String Password { get; set; }
    }
    
}
