 /*
  * Argument holding the process name to look for.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class UtilsGetProcessRunningArgs : DefaultArgs
    {
        public string Name { get; set; }
    }
}
