 /*
  * Arguments for CreateReport: an identifier and free-text details.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class ErrorReportCreateArgs : DefaultArgs
    {
        public string Identifier { get; set; }
        public string Details { get; set; }
    }
}
