 /*
  * Argument naming the user whose scores are requested.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class WaveScoresArgs : DefaultArgs
    {
        public string UserName { get; set; }
    }
}
