 /*
  * Shredder GetStatus reply bundling a progress payload and a finished payload; either may be
  * null.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class ShredderResponse
        : DefaultResponse
    {
        public DeletionProgressEventArgs ProgressArgs { get; set; }
        public DeletionFinishedEventArgs FinishedArgs { get; set; }
    }
}
