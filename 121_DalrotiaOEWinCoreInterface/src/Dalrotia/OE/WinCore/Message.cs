using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore
{
    #region Message<T>

    /// <summary>
    /// Defines a single message to be sent over the wire.
    /// </summary>
    /// <typeparam name="T">Type where the message parameters are contained.</typeparam>
    [DataContract]
    public class Message<T> : Dalrotia.OE.WinCore.Interface.Message
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Message{T}"/> class with the specified command and property.
        /// </summary>
        /// <param name="command">The wire message command.</param>
        /// <param name="parameters">A generic object containing the parameters of the message.</param>
        public Message(MessageCommand command, T parameters)
            : base(command)
        {
            // Parameters is serialized under the short name "p", so renaming the property leaves
            // the wire format unchanged but changing the DataMember name breaks compatibility.
            this.Parameters = parameters;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Message{T}"/> class with the specified response and property.
        /// </summary>
        /// <param name="response">The wire message response.</param>
        /// <param name="parameters">A generic object containing the parameters of the message.</param>
        public Message(MessageResponse response, T parameters)
            : base(response)
        {
            // Same as the command constructor; a message carries either a command or a response,
            // chosen by which base constructor runs.
            this.Parameters = parameters;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Parameters of the message.
        /// </summary>
        [DataMember(Name = "p")]
        public T Parameters { get; set; }
        #endregion
    }

    #endregion
}
