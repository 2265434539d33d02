 /*
  * Reply carrying a version as plain text.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class UtilsVersionResponse : DefaultResponse
    {
        public string Version { get; set; }
    }
}
