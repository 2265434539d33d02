 /*
  * Scores reply with privacy settings and digital traces scores as doubles.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class WaveScoresResponse : DefaultResponse
    {
        public double PrivacySettingsScore { get; set; }
        public double DigitalTracesScore { get; set; }
    }
}
