/*
 * Message names for the user-ID exchange, plus a descriptor that pairs the send name with a
 * Message<UserIdCommand> payload type; UserIdCommand serializes its user ID under the short member
 * name "u".
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    public static class UserMessages
    {
        public const string SendUserId = "USER.SEND_USER_ID";
        public const string RequestUserId = "USER.REQUEST_USER_ID";

        public static MessageDescriptor SendUserIdMessageDescriptor
        {
            get
            {
                // A new descriptor is built on every access of the property.
                return new MessageDescriptor(UserMessages.SendUserId, typeof(Message<UserIdCommand>));
            }
        }
    }

    [DataContract]
    public class UserIdCommand
    {
        public UserIdCommand(string userId)
        {
            this.UserId = userId;
        }

        [DataMember(Name = "u")]
        public string UserId { get; set; }
    }

}
