/*
 * Analytics arguments holding one key and value string pair; both start null.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]

    public class MixpanelProfilePropertyArgs : DefaultArgs
    {
        public String Key
        {
            get;
            set;
        }

        public String Value
        {
            get;
            set;
        }
    }
}
