/*
 * Error payload for SVC.LICENSE.CHANGE.ERROR, holding the error code string under the JSON key
 * errorCode.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class LicenseChangeErrorMessage
    {
        public LicenseChangeErrorMessage(string errorCode)
        {
            ErrorCode = errorCode;
        }

        [DataMember(Name = "errorCode")]
        public string ErrorCode { get; set; }
    }
}
