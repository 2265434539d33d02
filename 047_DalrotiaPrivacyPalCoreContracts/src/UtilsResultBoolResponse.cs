 /*
  * Generic reply carrying one bool result beside the status.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class UtilsResultBoolResponse : DefaultResponse
    {
        public bool Value { get; set; }
    }
}
