/*
 * Data contracts for a Dropbox status record: DropboxStatusData nests a DropboxGeneralStatusData
 * under the serialized name "about", which carries a version string and a signed-in value.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class DropboxGeneralStatusData 
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }

        public DropboxGeneralStatusData(string version, int userIsSignedIn)
        {
            this.Version = version; 
            this.UserIsSignedIn = userIsSignedIn;
        }

        /// <summary>
        /// The signed-in state is an int rather than a bool, so it serializes as a number under
        /// "signedIn".
        /// </summary>
        [DataMember(Name = "signedIn")]
        public int UserIsSignedIn { get; set; }
    }

    [DataContract]
    public class DropboxStatusData
    {
        public DropboxStatusData(DropboxGeneralStatusData generalStatus)
        {
            this.GeneralStatus = generalStatus;
        }

        [DataMember(Name = "about")]
        public DropboxGeneralStatusData GeneralStatus { get; set; }
    }
}
