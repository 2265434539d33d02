using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Service command to get the current avatar image from Webshell
    /// </summary>
    [DataContract]
    public class GetAvatarImageCommand
    {
        /// <summary>
        /// Initializes a new instance of the GetAvatarImageCommand class.
        /// </summary>
        public GetAvatarImageCommand()
        {
        }
    }
}
