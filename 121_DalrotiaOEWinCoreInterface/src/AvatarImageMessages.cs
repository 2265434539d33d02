using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Messages send to / from the avatar.
    /// </summary>
    public static class AvatarImageMessages 
    {
        /// <summary>
        /// To update the avatar image.
        /// </summary>
        public const string AvatarUpdateImage = "AVATAR.UPDATE_IMAGE";

        /// <summary>
        /// To update the administrator avatar image.
        /// </summary>
        public const string AvatarAdministratorUpdateInfo = "AVATAR.UPDATE_ADMINISTRATORIMAGE";

        /// <summary>
        /// To request the administrator avatar image.
        /// </summary>
        public const string AvatarGetAdministratorInfo = "AVATAR.GET_ADMINISTRATORINFO";

        /// <summary>
        /// To request the avatar image.
        /// </summary>
        public const string AvatarGetImage = "AVATAR.GET_IMAGE";

        /// <summary>
        /// Gets the message descriptor identifier for the update avatar image message.
        /// </summary>
        /// <value>The message descriptor identifier.</value>
        public static string UpdateImageMessageDescriptorId
        {
            // Returns the same string as AvatarUpdateImage, so the descriptor id and the raw
            // constant always match.
            get
            {
                return AvatarUpdateImage;
            }
        }

        /// <summary>
        /// Gets the message descriptor for the update avatar image message.
        /// </summary>
        /// <value>The message descriptor.</value>
        public static MessageDescriptor UpdateImageMessageDescriptor
        {
            get
            {
                // A new descriptor is built on every read; callers comparing descriptors by
                // reference get a different instance each time.
                return new MessageDescriptor(UpdateImageMessageDescriptorId, typeof(Message<UpdateAvatarImageCommand>));
            }
        }

        /// <summary>
        /// Gets the message descriptor for the get avatar image message.
        /// </summary>
        /// <value>The message descriptor.</value>
        public static MessageDescriptor GetImageMessageDescriptor
        {
            get
            {
                // Pairs the get-image id with the GetAvatarImageCommand payload type, so a
                // GET_IMAGE message is read as that type.
                return new MessageDescriptor(AvatarImageMessages.AvatarGetImage, typeof(Message<GetAvatarImageCommand>));
            }
        }

        /// <summary>
        /// Gets the message descriptor identifier for the update administrator info message.
        /// </summary>
        /// <value>The message descriptor identifier.</value>
        public static string UpdateAdministratorInfoMessageDescriptorId
        {
            get
            {
                return AvatarAdministratorUpdateInfo;
            }
        }

        /// <summary>
        /// Gets the message descriptor for the update administrator info message.
        /// </summary>
        /// <value>The message descriptor.</value>
        public static MessageDescriptor UpdateAdministratorInfoMessageDescriptor
        {
            get
            {
                // Binds the administrator update id to UpdateAdministratorAvatarInfoCommand;
                // changing the type here changes how received messages are deserialized.
                return new MessageDescriptor(UpdateAdministratorInfoMessageDescriptorId, typeof(Message<UpdateAdministratorAvatarInfoCommand>));
            }
        }

        /// <summary>
        /// Gets the message descriptor for the get administrator info message.
        /// </summary>
        /// <value>The message descriptor.</value>
        public static MessageDescriptor GetAdministratorInfoMessageDescriptor
        {
            get
            {
                // The get-administrator-info request carries the same payload type as the
                // administrator update, UpdateAdministratorAvatarInfoCommand, not a separate get
                // command.
                return new MessageDescriptor(AvatarGetAdministratorInfo, typeof(Message<UpdateAdministratorAvatarInfoCommand>));
            }
        }
    }
}
