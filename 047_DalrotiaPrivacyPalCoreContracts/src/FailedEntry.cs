 /*
  * One failed deletion: the DeletionErrors reason and the path.
  */
 using System;


namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable]
    public class FailedEntry
    {
        public DeletionErrors Reason { get; set; }
        public string path { get; set; }
    }
}
