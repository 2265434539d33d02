 /*
  * Adds a level and a category to the inherited user name.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class PrivacyProfileGetArgs : PrivacyProfileCheckArgs
    {
        /// <summary>
        /// Level is a field, unlike the properties around it.
        /// </summary>
        public PrivacyLevel Level;
        public PrivacyProfileCategory Category { get; set; }
    }
}
