 /*
  * Arguments with one Wait flag, false unless set.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class UpdateAmeStatusArgs : DefaultArgs
    {
        public bool Wait { get; set; }
    }
}
