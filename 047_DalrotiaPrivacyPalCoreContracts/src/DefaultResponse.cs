/*
 * Base reply carrying an EResponse; left unset it reads Error, the enum's zero value.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class DefaultResponse : Message
    {
        public EResponse Response { get; set; }
    }
}
