using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Base of every request and event payload; [Serializable] means every field of a subclass must
    /// itself be serializable.
    /// </summary>
    [Serializable]
    public abstract class Message
    {
        // FQN of the target method
        public string Method { get; set; }

        // FQN of the target caller interface
        public string Interface { get; set; }

        /// <summary>
        /// Carried with each message alongside the routing names above.
        /// </summary>
        public string Token { get; set; }

        public string GenericType { get; set; }
    }
}
