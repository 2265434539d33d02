using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public abstract class Message
    {
        public string Method { get; set; }

        public string Interface { get; set; }

        public string Token { get; set; }
        public string GenericType { get; set; }

        protected Message()
        {
        }
    }
}
