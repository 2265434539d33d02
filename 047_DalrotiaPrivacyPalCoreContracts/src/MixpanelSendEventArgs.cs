 /*
  * Analytics event arguments whose parameters are kept as two parallel lists with matching
  * indexes; constructors fill them from strings, enums or a dictionary, and GetParameters rebuilds
  * the dictionary.
  */
 using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class MixpanelSendEventArgs : DefaultArgs
    {
        public MixpanelEventName Name
        {
            get;
            set;
        }

        public List<MixpanelEventKey> Keys
        {
            get;
            set;
        }

        public List<String> Values
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves Name at its zero value and both lists null.
        /// </summary>
        public MixpanelSendEventArgs() { }

        /// <summary>
        /// Unknown or null names fall back to General and None, so a misspelt name is not an error.
        /// </summary>
        public MixpanelSendEventArgs(String name, String key, String value)
        {
            Name = ToMixpanelEventName(name);
            Keys = new List<MixpanelEventKey>() { ToMixpanelEventKey(key) };
            Values = new List<String>() { value };
        }

        public MixpanelSendEventArgs(MixpanelEventName name, MixpanelEventKey key, String value)
        {
            Name = name;
            Keys = new List<MixpanelEventKey>() { key };
            Values = new List<String>() { value };
        }

        public MixpanelSendEventArgs(MixpanelEventName name, Dictionary<MixpanelEventKey, String> parameters)
        {
            Name = name;
            // Both lists come from the same dictionary enumerated twice without changes, so
            // Keys[i] pairs with Values[i]; a null dictionary throws ArgumentNullException.
            Keys = parameters.Select(item => item.Key).ToList();
            Values = parameters.Select(item => item.Value).ToList();
        }

        public Dictionary<MixpanelEventKey, String> GetParameters()
        {
            Dictionary<MixpanelEventKey, String> parameters = new Dictionary<MixpanelEventKey, String>();
            // Missing lists or unequal counts yield an empty dictionary; a repeated key makes Add
            // throw ArgumentException.
            if ((Keys != null) && (Values != null) && (Keys.Count == Values.Count))
            {
                for (int i = 0; i < Keys.Count; ++i)
                {
                    parameters.Add(Keys[i], Values[i]);
                }
            }
            return parameters;
        }

        private MixpanelEventName ToMixpanelEventName(String value)
        {
            // Ordinal, case-sensitive match against member names; a null input matches nothing and
            // falls through.
            foreach (MixpanelEventName type in (MixpanelEventName[])Enum.GetValues(typeof(MixpanelEventName)))
            {
                if (type.ToString().Equals(value))
                {
                    return type;
                }
            }

            return MixpanelEventName.General;
        }

        private MixpanelEventKey ToMixpanelEventKey(String value)
        {
            foreach (MixpanelEventKey type in (MixpanelEventKey[])Enum.GetValues(typeof(MixpanelEventKey)))
            {
                if (type.ToString().Equals(value))
                {
                    return type;
                }
            }

            return MixpanelEventKey.None;
        }
    }
}
