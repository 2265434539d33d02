 /*
  * Analytics arguments holding one Section string, with no validation.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class MixpanelEventSectionArgs : DefaultArgs
    {
        public String Section
        {
            get;
            set;
        }
    }
}
