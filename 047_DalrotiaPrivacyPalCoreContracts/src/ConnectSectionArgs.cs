 /*
  * Argument for OpenConnect, naming which ConnectSection to open.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class ConnectSectionArgs : DefaultArgs
    {
        public ConnectSection Section { get; set; }
    }
}
