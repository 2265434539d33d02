 /*
  * Encryption request: input items, output file name and destination, password and hint, the
  * chosen method, and two bool flags.
  */
 using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class EncryptionToolEncryptionArgs
        : DefaultArgs
    {
        public List<String> InputItems { get; set; }
        public String OutputFileName { get; set; }
        public String OutputDestination { get; set; }
        public String Password { get; set; }
        public String Hint { get; set; }
        /// <summary>
        /// Left unset, this is ZipCrypto, the zero member.
        /// </summary>
        public EncryptionMethod EncryptionType { get; set; }
        /// <summary>
        /// Both flags default to false.
        /// </summary>
        public bool DeleteSource { get; set; }
        public bool CheckIntegrity { get; set; }        
    }
}
