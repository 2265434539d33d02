/*
 * A Message subtype that carries a method name and two boolean flags.
 */
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Interface
{
    public class NotImplementedResponse : Message
    {
        public string MethodName { get; set; }

        public bool IsNull { get; set; }

        public bool IsPublic { get; set; }
    }
}
