 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    // Response for a hint request
    [System.Serializable()]
    public class EncryptionHintResponse
            : DefaultResponse
    {
        /// <summary>
        /// Password hint stored with the encrypted item.
        /// </summary>
        public String Hint { get; set; }
    }
}
