 /*
  * Arguments for syncing one rule change by id, option id, category and enabled state.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class PrivacyProfileSynchArgs : DefaultArgs
    {
        /// <summary>
        /// Level starts as CurrentChanged instead of the enum's zero value.
        /// </summary>
        public PrivacyProfileSynchArgs()
        {
            this.Level = PrivacyLevel.CurrentChanged;
        }
        public Int32 Id { get; set; }
        public String CommonOptionId { get; set; }
        public PrivacyLevel Level { get; set; }
        public PrivacyProfileCategory Category { get; set; }
        public Boolean IsEnabled { get; set; }
    }
}
