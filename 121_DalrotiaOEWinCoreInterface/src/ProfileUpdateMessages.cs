/*
 * Holds the message ids for profile and administrator-avatar operations and exposes descriptors
 * that pair each id with its payload message type. Each descriptor property builds a new
 * MessageDescriptor on every read, so callers never share an instance. The two DescriptorId
 * properties return the matching constants.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public static class ProfileUpdateMessages
    {
        public const string ProfileInfoUpdate = "PROFILEINFO.UPDATE";
        public const string ProfileInfoGet = "PROFILEINFO.GET";
		public const string ProfileEvUpdate = "PROFILE.EV_UPDATE";

		public const string AvatarAdministratorUpdateInfo = "AVATAR.UPDATE_ADMINISTRATORIMAGE";
		public const string AvatarGetAdministratorInfo = "AVATAR.GET_ADMINISTRATORINFO";

        public static string UpdateMessageDescriptorId
         {
             get { return ProfileInfoUpdate; }
         }

        public static MessageDescriptor UpdateProfileInfoMessageDescriptor
        {
            get
            {
                return new MessageDescriptor(UpdateMessageDescriptorId, typeof(Message<UpdateProfileInfoCommand>));
            }
        }
		
		public static MessageDescriptor ProfileEvUpdateMessageDescriptor
		{
			get { return new MessageDescriptor(ProfileEvUpdate, typeof(Message<ProfileEvUpdateCommand>)); }
		}

		public static MessageDescriptor GetProfileInfoMessageDescriptor
		{
			get {
				// The profile-get id is paired with a GetAvatarImageCommand payload.
				return new MessageDescriptor(ProfileInfoGet, typeof(Message<GetAvatarImageCommand>));		
			}
		}

		public static string UpdateAdministratorInfoMessageDescriptorId
		{
			get { return AvatarAdministratorUpdateInfo; }
		}

		public static MessageDescriptor UpdateAdministratorInfoMessageDescriptor
		{
			get
			{
				return new MessageDescriptor(UpdateAdministratorInfoMessageDescriptorId, typeof(Message<UpdateAdministratorAvatarInfoCommand>));
			}
		}

		public static MessageDescriptor GetAdministratorInfoMessageDescriptor
		{
			get
			{
				// This shares UpdateAdministratorAvatarInfoCommand as its payload type with the
				// update descriptor above; the two differ only in their id.
				return new MessageDescriptor(AvatarGetAdministratorInfo, typeof(Message<UpdateAdministratorAvatarInfoCommand>));
			}
		}
    }
}
