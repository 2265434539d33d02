using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Ties an application service identifier to a user, along with extra upgrade and command line
    /// parameters.
    /// </summary>
    [DataContract]
    public class ApplicationUserRelationInformation
    {
        /// <summary>
        /// Identifies the application (service identifier)
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Identifies the user
        /// </summary>
        [DataMember(Name = "usersid")]
        public string UserSid { get; set; }

        /// <summary>
        /// Additional parameters to upgrade a certain product.
        /// </summary>
        [DataMember(Name = "additionalParameters")]
        public Dictionary<string, string> AdditionalParameters { get; set; }

        /// <summary>
        /// Additional command line parameters to execute program with.
        /// </summary>
        [DataMember(Name = "additionalCommandLineParameters")]
        public string AdditionalCommandLineParameters { get; set; }
    }
}
