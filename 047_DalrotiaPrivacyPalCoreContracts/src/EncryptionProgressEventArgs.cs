 /*
  * Encryption method choices and the payload sent with Progress events.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public enum EncryptionMethod
    {
        /// <summary>
        /// Values are pinned 0 to 3.
        /// </summary>
        ZipCrypto = 0,
        Aes128 = 1,
        Aes192 = 2,
        Aes256 = 3
    };

    [System.Serializable()]
    public class EncryptionProgressEventArgs
        : DefaultArgs
    {
        public Int32 Progress { get; set; }
    };
}
