using System;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface
{
    /// <summary>
    /// Subclasses must also be marked Serializable to be binary serialized with this base.
    /// </summary>
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public abstract class Message
    {
        // This type of message is abstract meaning you can't use new on it. So it will always exist from inheritance
        // ReSharper disable once NotNullMemberIsNotInitialized
        protected Message()
        {}

        public string Method { get; set; }

        public string Interface { get; set; }

        public string ExceptionMessage { get; set; }

        /// <summary>
        /// This will always be the name of the actual implementing message type.
        /// </summary>
        public string MessageType
        {
            get { return this.GetType().Name; }
            // The setter discards its value so a serializer can write this property back, while
            // the getter keeps reporting the runtime type name.
            set { return; }
        }

        public string Token { get; set; }
    }
}
