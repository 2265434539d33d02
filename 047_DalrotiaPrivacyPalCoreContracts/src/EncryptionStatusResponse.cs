 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// Progress is a byte, so it holds 0 to 255.
    /// </summary>
    [System.Serializable()]
    public class EncryptionStatusResponse
            : DefaultResponse
    {
        public byte Progress { get; set; }
    }
}
