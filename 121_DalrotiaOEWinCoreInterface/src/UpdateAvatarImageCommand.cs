using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    ///  Update avatar image command.
    /// </summary>
    [DataContract]
    public class UpdateAvatarImageCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateAvatarImageCommand" /> class.
        /// </summary>
        /// <param name="avatarFile">The avatar file.</param>
        public UpdateAvatarImageCommand(string avatarFile)
        {
            // Only the file reference travels in the message, not the image bytes.
            AvatarFile = avatarFile;
        }

        /// <summary>
        /// Gets or sets the avatar file.
        /// </summary>
        /// <value>
        /// The avatar file.
        /// </value>
        [DataMember]
        public string AvatarFile { get; set; }
    }
}
