using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Do not use in new ACP messages.  Error details are already provided in ACP messages.
    /// </summary>
    [DataContract]
    public class SendBackendErrorMessage
    {
        /// <summary>
        /// Free-text error sent under the key "errorMessage".
        /// </summary>
        [DataMember(Name = "errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
