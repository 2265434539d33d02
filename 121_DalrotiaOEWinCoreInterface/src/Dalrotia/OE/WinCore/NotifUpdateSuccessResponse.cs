using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Only members marked DataMember are serialized; Version goes over the wire as "v", so keep
    /// that name when renaming.
    /// </summary>
    [DataContract]
    public class NotifUpdateSuccessResponse
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public NotifUpdateSuccessResponse(string version)
        {
            this.Version = version;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the info about version update.
        /// </summary>
        [DataMember(Name = "v")]
        public string Version { get; set; }
        #endregion

    }
}
