/*
 * Abstract root of every request and reply, carrying method, interface and token strings.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable]
    public abstract class Message
    {
        public string Method { get; set; }
        public string Interface { get; set; }
        public string Token { get; set; }
    }
}
