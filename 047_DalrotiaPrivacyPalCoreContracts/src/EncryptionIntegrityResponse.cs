using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    // Response for the integrity request
    [System.Serializable()]
    public class EncryptionIntegrityResponse
            : DefaultResponse
    {
        /// <summary>
        /// Result of the last integrity check.
        /// </summary>
        public bool Integrity { get; set; }
    }
}
