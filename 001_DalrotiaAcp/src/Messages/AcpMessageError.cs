/*
 * Error body for ACP messages, made of a code and a human-readable message.
 */
namespace Dalrotia.Acp.Messages
{
    #region

    using global::ServiceStack.Text;
    using System.Runtime.Serialization;

    #endregion

    /// <summary>
    /// DataMember names fix the serialized keys to lowercase code and message, whatever the
    /// property names are.
    /// </summary>
    [DataContract]
    public class AcpMessageError
    {
        /// <summary>
        /// Gets or sets code.
        /// </summary>
        [DataMember(Name = "code")]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets message.
        /// </summary>
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
