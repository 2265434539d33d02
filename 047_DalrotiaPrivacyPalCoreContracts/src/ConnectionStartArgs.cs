 /*
  * Argument for IConnectionServiceHost.Start: the pipe name to serve on.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class ConnectionStartArgs : DefaultArgs
    {
        public string PipeName { get; set; }
    }
}
